namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Specifies optional mathematical transformations that can be applied to the factor value.
/// </summary>
public enum FactorModifier
{
    /// <summary>No transformation applied to factor value.</summary>
    None,
    /// <summary>Square the factor value.</summary>
    Square,
    /// <summary>Calculate square root of factor value.</summary>
    Sqrt,
    /// <summary>Calculate logarithm of factor value.</summary>
    Log,
    /// <summary>Calculate reciprocal (1/x) of factor value.</summary>
    Reciprocal
}
