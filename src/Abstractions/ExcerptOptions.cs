/*
 * Carries the excerpt size for query results, which is 200 unless set at initialization.
 */
namespace Dalnonix.Graph.Cms.Query.Abstractions
{
    /// <summary>
    /// Options for excerpt generation
    /// </summary>
    public record ExcerptOptions
    {
        private readonly int _size = 200;

        /// <summary>
        /// int value that represents the character length of the excerpt.
        /// Character length is counted from the first occurrence in the text result.
        /// </summary>
        public int Size
        {
            get => _size;
            init
            {
                // Zero is accepted and negative sizes throw ArgumentOutOfRangeException; the check
                // runs only when Size is initialized.
                ArgumentOutOfRangeException.ThrowIfNegative(value);
                _size = value;
            }
        }
    }
}
