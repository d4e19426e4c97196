/*
 * Range checks for page size and offset, each ignoring null inputs and throwing with the caller's
 * parameter name or the method's own. The combined check limits how deep into the results a query
 * may reach, independent of the per-value checks.
 */
namespace Dalnonix.Graph.Cms.Query.Utilities.Validators;

internal sealed class PaginationValidator
{
    /// <summary>
    /// Validates that the limit is within the allowed range (0-100)
    /// </summary>
    /// <param name="limit"> The limit value to validate </param>
    /// <param name="paramName"> The parameter name for exception (defaults to "limit") </param>
    /// <returns> The validator for chaining </returns>
    public PaginationValidator LimitIsValidValue(int? limit, string? paramName = null)
    {
        // The bounds are inclusive, so a limit of 0 is accepted here, unlike the autocomplete
        // limit, which starts at 1.
        if (limit.HasValue && (limit < 0 || limit > 100))
        {
            throw new ArgumentException("Limit must be between 0 and 100", paramName ?? nameof(limit));
        }
        return this;
    }

    /// <summary>
    /// Validates that the skip value is non-negative
    /// </summary>
    /// <param name="skip"> The skip value to validate </param>
    /// <param name="paramName"> The parameter name for exception (defaults to "skip") </param>
    /// <returns> The validator for chaining </returns>
    public PaginationValidator SkipIsValidValue(int? skip, string? paramName = null)
    {
        // Zero is allowed; only negative values throw.
        if (skip.HasValue && skip.Value < 0)
        {
            throw new ArgumentException("Skip count must be non-negative", paramName ?? nameof(skip));
        }
        return this;
    }

    /// <summary>
    /// Validates that the combined limit and skip are within the allowed range (0-10,000)
    /// </summary>
    /// <param name="limit"> The limit value </param>
    /// <param name="skip"> The skip value </param>
    /// <param name="paramName"> The parameter name for exception (defaults to "limit") </param>
    /// <returns> The validator for chaining </returns>
    public PaginationValidator LimitAndSkipWithinRange(int? limit, int? skip, string? paramName = null)
    {
        // Null values count as zero. Example: limit 100 with skip 9900 sums to 10000 and passes,
        // while skip 9901 sums to 10001 and throws.
        var combined = limit.GetValueOrDefault() + skip.GetValueOrDefault();
        if (combined is < 0 or > 10000)
        {
            // Throws ArgumentOutOfRangeException carrying the sum as the actual value, unlike the
            // single-value checks, which throw ArgumentException.
            throw new ArgumentOutOfRangeException(paramName ?? nameof(limit), combined, "Limit + Skip must be greater than or equal to 0 and not exceed 10000");
        }
        return this;
    }
}
