/*
 * Holds the origin, scale and rate of a recency decay. The parameterless constructor keeps the
 * defaults of the current UTC time, 1000 and 0.5, while the other constructor checks its
 * arguments.
 */
namespace Dalnonix.Graph.Cms.Query.Abstractions
{
    /// <summary>
    /// Decay options for the boost factor used in relevance formula. Can be used with recency factor function.
    /// </summary>
    public class DecayOptions
    {
        /// <summary>
        /// The origin date-time value to use when computing the recency factor.
        /// This value determines when the decay function starts.
        /// By default, this value is the UTC date-time when the options were created.
        /// </summary>
        public DateTime Origin { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// The scale to use when computing recency factor. The scale, together with Rate, determines the degree of decay.
        /// Must be greater than zero and must be expressed in the same units as the field.
        /// </summary>
        public int Scale { get; set; } = 1000;

        /// <summary>
        /// The rate to use when computing recency factor. The scale, together with Rate, determines the degree of decay.
        /// Must be greater than or equal to zero and less than 1.
        /// </summary>
        public float Rate { get; set; } = 0.5f;

        public DecayOptions()
        {
        }

        /// <summary>
        /// Origin's initializer still runs first and is then overwritten with origin. Scale and
        /// rate are checked only here, not in the property setters.
        /// </summary>
        public DecayOptions(DateTime origin, int scale = 1000, float rate = 0.5f)
        {
            // A scale of 1 is the smallest accepted value, and 0 throws.
            if (scale <= 0)
                throw new ArgumentException("Scale must be greater than zero.", nameof(scale));
            // Rate is a half-open range: 0 and 0.99 pass, while 1 or -0.1 throw.
            if (rate < 0 || rate >= 1)
                throw new ArgumentException("Rate must be greater than or equal to 0 and less than 1.", nameof(rate));

            Origin = origin;
            Scale = scale;
            Rate = rate;
        }
    }
}
