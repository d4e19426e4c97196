namespace Dalnonix.Graph.Cms.Query.Implementation;

/// <summary>
/// Represents the input parameters for a range filter operation, specifying optional
/// lower and upper bounds for filtering data based on a value type.
/// </summary>
/// <typeparam name="T">
/// The value type used in the range filter.
/// </typeparam>
public class RangeFacetInput<T> where T : struct
{
    /// <summary>
    /// Gets or sets the lower bound of the range filter. If specified, this value determines
    /// the minimum threshold for filtering.
    /// </summary>
    public T? From { get; set; }

    /// <summary>
    /// Gets or sets the upper bound for a range filter operation. This property specifies
    /// the maximum value to include in the range.
    /// </summary>
    public T? To { get; set; }
}
