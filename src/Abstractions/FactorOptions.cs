/*
 * Holds a non-negative, finite boost value with a modifier; the parameterless constructor gives 1
 * and FactorModifier's default.
 */
namespace Dalnonix.Graph.Cms.Query.Abstractions
{
    public class FactorOptions
    {
        public FactorModifier Modifier { get; }
        public float Value { get; } = 1f;

        public FactorOptions()
        {

        }

        public FactorOptions(float value, FactorModifier modifier = FactorModifier.None)
        {
            // NaN and infinities are rejected first, because NaN would pass the negative check
            // below.
            if (float.IsNaN(value) || float.IsInfinity(value))
                throw new ArgumentOutOfRangeException(nameof(value), "Value must be a finite number.");

            if (value < 0)
                throw new ArgumentOutOfRangeException(nameof(value), "Value cannot be negative.");

            Value = value;
            Modifier = modifier;
        }
    }
}
