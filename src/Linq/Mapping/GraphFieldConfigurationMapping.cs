/*
 * Maps member expressions and types from strongly typed queries to the field and object names of
 * the search service, using a list of resolved field configurations. Each lookup first finds the
 * root parameter type of the expression and the configuration for that type, then tries an exact
 * dotted path match, then a leaf member name match, then the longest mapped parent path, and
 * finally falls back to ExpressionHelper. Configurations found per type are cached in a
 * thread-safe dictionary that every method shares. GetMapping reuses GetFieldName for its
 * fallback, so both always agree on the resolved field name.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq.Expressions;
using EPiServer.DataAbstraction;
using Dalnonix.Graph.Cms.Query.Configuration;
using Dalnonix.Graph.Core.Configuration;

namespace Dalnonix.Graph.Cms.Query.Linq.Mapping;

/// <summary>
/// IFieldMapping implementation that uses resolved field configurations.
/// Uses ConfigurationResolver first and falls back to ConfigurationLookup.
/// </summary>
internal class GraphFieldConfigurationMapping : IFieldMapping
{
    private readonly IReadOnlyList<ResolvedFieldConfiguration> _configurations;
    /// <summary>
    /// Holds one entry per queried type. A null result is cached as well, so a type without a
    /// configuration is resolved only once.
    /// </summary>
    private readonly ConcurrentDictionary<Type, ResolvedFieldConfiguration> _cache;
    private readonly IContentTypeRepository _contentTypeRepository;
    private readonly IGraphConventionsProvider _conventionInfoProvider;

    /// <summary>
    /// The content type repository and conventions provider may be null; they are only handed on to
    /// ConfigurationResolver.
    /// </summary>
    public GraphFieldConfigurationMapping(
        IReadOnlyList<ResolvedFieldConfiguration> configurations,
        IContentTypeRepository contentTypeRepository = null,
        IGraphConventionsProvider conventionInfoProvider = null)
    {
        _configurations = configurations ?? throw new ArgumentNullException(nameof(configurations));
        _cache = new ConcurrentDictionary<Type, ResolvedFieldConfiguration>();
        _contentTypeRepository = contentTypeRepository;
        _conventionInfoProvider = conventionInfoProvider;
    }

    public string GetFieldName(Type type, MemberExpression memberExpression)
    {
        // Build the full member path for the expression
        var memberPath = BuildMemberPath(memberExpression);

        if (_configurations.Count == 0)
        {
            // Without configurations, resolve the member path through ExpressionHelper.
            return ExpressionHelper.GetMemberPath(type, memberExpression);
        }

        // Find configuration for this type
        var rootType = FindRootType(memberExpression) ?? type;
        var config = FindConfigurationForType(rootType);

        if (config == null)
        {
            return ExpressionHelper.GetMemberPath(type, memberExpression);
        }

        // Check configuration mappings
        // First check the full member path (for nested member access)
        if (config.FieldMappingsByProperty.TryGetValue(memberPath, out var fieldMapping))
        {
            return fieldMapping.GraphFieldName;
        }

        // Then check just the member name (for simple member access)
        if (config.FieldMappingsByProperty.TryGetValue(memberExpression.Member.Name, out fieldMapping))
        {
            return fieldMapping.GraphFieldName;
        }

        // Longest-prefix fallback: the configuration may map a parent property, so the
        // remaining child path is resolved under that parent's mapped field name.
        var prefixMapped = GetMappedPathWithParentFallback(config, memberPath);
        if (prefixMapped != null)
        {
            return prefixMapped;
        }

        // Fallback to type-based name only
        return ExpressionHelper.GetMemberPath(type, memberExpression);
    }

    public GraphFieldMapping GetMapping(Type type, MemberExpression memberExpression)
    {
        var memberPath = BuildMemberPath(memberExpression);
        var rootType = FindRootType(memberExpression) ?? type;
        var config = _configurations.Count == 0 ? null : FindConfigurationForType(rootType);

        if (config != null)
        {
            // First check the full member path (for nested member access)
            if (config.FieldMappingsByProperty.TryGetValue(memberPath, out var fieldMapping))
            {
                return fieldMapping;
            }

            // Then check just the member name (for simple member access)
            if (config.FieldMappingsByProperty.TryGetValue(memberExpression.Member.Name, out fieldMapping))
            {
                return fieldMapping;
            }
        }

        // Fallback: synthesize a mapping from the string resolution.
        return new GraphFieldMapping(memberPath, GetFieldName(type, memberExpression), null, null);
    }

    public string GetComputedFieldName(Type type, string computedFieldPath)
    {
        if (_configurations.Count == 0)
        {
            return computedFieldPath;
        }

        var config = FindConfigurationForType(type);

        if (config == null)
        {
            return computedFieldPath;
        }

        // Full-path mapping (exact match), then longest-prefix (nested member access).
        if (config.FieldMappingsByProperty.TryGetValue(computedFieldPath, out var fieldMapping))
        {
            return fieldMapping.GraphFieldName;
        }

        return GetMappedPathWithParentFallback(config, computedFieldPath) ?? computedFieldPath;
    }

    /// <summary>
    /// Resolves <paramref name="memberPath"/> through the longest matching parent property
    /// mapping. For path "Reference.Values.Value" with only "Reference" mapped to "SlotStructure"
    /// the result is "SlotStructure.Values.Value". Returns null when nothing maps.
    /// </summary>
    private static string GetMappedPathWithParentFallback(ResolvedFieldConfiguration config, string memberPath)
    {
        string bestParent = null;
        GraphFieldMapping bestMapping = null;

        foreach (var (propertyPath, mapping) in config.FieldMappingsByProperty)
        {
            // Must be a strict prefix at a '.' boundary (so "Reference" matches
            // "Reference.Values"; "Reference" alone is handled by exact match above).
            if (propertyPath.Length + 1 >= memberPath.Length ||
                memberPath[propertyPath.Length] != '.' ||
                !memberPath.StartsWith(propertyPath, StringComparison.Ordinal))
            {
                continue;
            }

            // The longest prefix wins. With "Reference" mapped to "A" and "Reference.Values"
            // mapped to "B", the path "Reference.Values.Value" becomes "B.Value".
            if (bestParent == null || propertyPath.Length > bestParent.Length)
            {
                bestParent = propertyPath;
                bestMapping = mapping;
            }
        }

        return bestMapping == null
            ? null
            : bestMapping.GraphFieldName + "." + memberPath.Substring(bestParent.Length + 1);
    }

    /// <summary>
    /// Walks from the outermost member inward, prepending names, and stops at the first node that
    /// is not a member access. For x =&gt; x.A.B the result is "A.B", without the parameter name.
    /// </summary>
    private string BuildMemberPath(MemberExpression memberExpression)
    {
        var parts = new List<string>();
        Expression current = memberExpression;

        while (current is MemberExpression member)
        {
            parts.Insert(0, member.Member.Name);
            current = member.Expression;
        }

        return string.Join(".", parts);
    }

    /// <summary>
    /// Returns the type of the lambda parameter only if it is reached purely through member
    /// accesses. Otherwise it returns null.
    /// </summary>
    private Type FindRootType(MemberExpression memberExpression)
    {
        Expression current = memberExpression;

        while (current != null)
        {
            if (current is ParameterExpression param)
            {
                return param.Type;
            }

            if (current is MemberExpression mem)
            {
                current = mem.Expression;
            }
            else
            {
                break;
            }
        }

        return null;
    }

    public string GetFieldName(Type type)
    {
        var config = FindConfigurationForType(type);

        // The configuration may have been found for a related type. Its ObjectGraphName is used
        // only when ApplicableTypes lists this exact type; otherwise the CLR type name is
        // returned.
        if (config != null && config.ApplicableTypes.Contains(type) && !string.IsNullOrEmpty(config.ObjectGraphName))
        {
            return config.ObjectGraphName;
        }

        return type.Name;
    }

    public ResolvedFieldConfiguration FindConfigurationForType(Type type)
    {
        // The static lambda takes its dependencies through the state tuple instead of capturing
        // them. Under concurrent first calls the factory may run more than once, but only one
        // result is stored. ConfigurationResolver is tried first, and ConfigurationLookup is used
        // only when it returns null.
        return _cache.GetOrAdd(type, static (t, state) =>
        {
            return ConfigurationResolver.ResolveForType(t, state.Item1, state.Item2, state.Item3)
                ?? ConfigurationLookup.FindMostSpecificConfiguration(t, state.Item1);
        }, (_configurations, _contentTypeRepository, _conventionInfoProvider));
    }
}
