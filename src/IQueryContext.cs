using System.Text.Json;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

namespace Dalnonix.Graph.Cms.Query;

/// <summary>
/// Provides context for query construction, including indentation level and formatting of values for GraphQL query generation.
/// </summary>
internal interface IQueryContext
{
    /// <summary>
    /// Gets the current indentation level for multi-line formatting of queries.
    /// </summary>
    int IndentLevel { get; }

    /// <summary>
    /// Formats a value for inclusion in a GraphQL query based on its type.
    /// </summary>
    /// <param name="value">The value to format.</param>
    /// <returns>A string representation of the value suitable for GraphQL query inclusion.</returns>
    string FormatValue(object? value);

    /// <summary>
    /// Indents the provided text according to the current indentation level.
    /// </summary>
    /// <param name="text">The text to indent.</param>
    /// <returns>The indented text according to current indentation level.</returns>
    string Indent(string text);
}
