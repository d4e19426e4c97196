/*
 * Rejects autocomplete requests that the index cannot answer. These are a result limit outside 1
 * to 1000, selectors that are not string properties or string computed fields, properties marked
 * searchable or left out of queryable indexing, and _metadata paths outside a fixed allow list.
 * PropertyIsSupportedType runs its checks in a fixed order and stops at the first failure, and
 * each failure throws an exception naming the property and its declaring type. An optional field
 * mapping can stand in for missing attributes: when it registers the same member or dotted path as
 * Queryable, the disabled and non-queryable rejections are skipped. Every public check returns the
 * same instance so calls can be chained.
 */
using System.Linq.Expressions;
using System.Reflection;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using Dalnonix.Graph.Cms.Query.Configuration;
using Dalnonix.Graph.Cms.Query.Linq.Mapping;

namespace Dalnonix.Graph.Cms.Query.Utilities.Validators;

/// <summary>
/// Holds no state, so one instance can run any sequence of checks; a failed check throws rather
/// than returning false.
/// </summary>
internal sealed class AutocompleteValidator
{
    /// <summary>
    /// Validates that the limit is within the allowed range
    /// </summary>
    /// <param name="limit"> The limit to validate </param>
    /// <returns> The validator for chaining </returns>
    public AutocompleteValidator LimitWithinRange(int? limit)
    {
        // A null limit means none was given and passes; the bounds are inclusive, so 1 and 1000
        // pass while 0 or 1001 throw.
        if (limit.HasValue && (limit.Value < Defaults.AutocompleteLimitMin || limit.Value > Defaults.AutocompleteLimitMax))
        {
            throw new ArgumentOutOfRangeException(
                nameof(limit),
                limit.Value,
                "Limit must be greater than or equal to 1 and not exceed 1000");
        }
        return this;
    }

    /// <summary>
    /// Validates that the property is a supported type for autocomplete
    /// </summary>
    /// <typeparam name="T"> The entity type </typeparam>
    /// <typeparam name="TProperty"> The property type </typeparam>
    /// <param name="expression"> The property selector expression </param>
    /// <param name="fieldMapping"> Optional field mapping for indexing type checks </param>
    /// <param name="paramName"> The parameter name for exception </param>
    /// <returns> The validator for chaining </returns>
    public AutocompleteValidator PropertyIsSupportedType<T, TProperty>(System.Linq.Expressions.Expression<Func<T, TProperty>> expression, IFieldMapping? fieldMapping = null, string paramName = "selector")
    {
        // Check if this is a ComputedField expression: x => x.ComputedField("FieldName")
        var fieldPath = ComputedFieldPathBuilder.TryGetComputedFieldPath(expression.Body);
        // A non-null path means the body is a computed-field call, which has no PropertyInfo to
        // inspect, so only its return type is checked here and the attribute and mapping checks
        // below never run for it.
        if (fieldPath != null)
        {
            // Determine the raw return type of the computed field, unwrapping Task<T> if needed
            var returnType = typeof(TProperty);
            // Example: a computed field typed Task<string> is checked as string, so asynchronous
            // and synchronous computed fields follow the same rule.
            if (ComputedFieldPathBuilder.IsTaskType(returnType))
            {
                returnType = returnType.GetGenericArguments()[0];
            }

            if (!AutocompleteTypeRegistry.IsSimpleStringType(returnType))
            {
                // The message reports the unwrapped type, so a Task<int> computed field is
                // reported as Int32.
                throw new ArgumentException(
                    $"Autocomplete is only supported for string fields, but the computed field returns type '{returnType.Name}'.", paramName);
            }

            return this;
        }

        var unwrappedExpression = expression.Body;
        MemberExpression memberExpression;

        // The body is either a direct member access or one wrapped in a single unary node, as when
        // the selector converts the value (x => (object)x.Title); anything else, such as a method
        // call, is rejected.
        if (unwrappedExpression is MemberExpression memberExpr)
        {
            memberExpression = memberExpr;
        }
        else if (unwrappedExpression is UnaryExpression unaryExpr && unaryExpr.Operand is MemberExpression unaryMemberExpr)
        {
            memberExpression = unaryMemberExpr;
        }
        else
        {
            throw new ArgumentException("Expression must be a member access", paramName);
        }

        // A member access can also reach a field, but only properties carry the indexing
        // attributes read below.
        if (memberExpression.Member is not PropertyInfo propertyInfo)
        {
            throw new ArgumentException($"Expression must reference a property, not a {memberExpression.Member.MemberType}", paramName);
        }

        var propertyType = propertyInfo.PropertyType;
        // Used only in error messages; it names the class that declares the property, which may be
        // a base class of T, and falls back to T.
        var effectiveParentType = propertyInfo.DeclaringType ?? typeof(T);
        // The type check runs before any attribute check, so a wrong type gets a type error rather
        // than an indexing error.
        if (!IsCompatibleType(propertyType))
        {
            throw new ArgumentException($"Autocomplete is only supported for string fields, but '{propertyInfo.Name}' is of type '{propertyType.Name}'.", paramName);
        }

        // Check if the property is Searchable or Searchable - these cannot be used with Autocomplete
        if (IsSearchableProperty(propertyInfo))
        {
            // Searchable properties are rejected before any field mapping is consulted, so a
            // mapping cannot re-enable autocomplete for them.
            throw new InvalidAutocompleteFieldException(propertyInfo.Name, effectiveParentType);
        }

        // Step 1a: Catch complex-expandable properties decorated with [IndexingType(Disabled)] early.
        // These are excluded from the Graph index, so we cannot inspect their schema to produce a
        // precise autocomplete error — throw a clear error here instead of silently producing 0 suggestions.
        if (AutocompleteTypeRegistry.IsComplexExpandableType(propertyType) && IsDisabledProperty(propertyInfo) && !HasQueryableFieldMapping(typeof(T), memberExpression, fieldMapping))
        {
            // A disabled complex-expandable property still passes when the field mapping registers
            // its name or dotted path as Queryable.
            throw new InvalidAutocompleteFieldException(
                $"Property '{propertyInfo.Name}' on type '{effectiveParentType.Name}' cannot be used with Autocomplete(). " +
                $"The property is decorated with [IndexingType(IndexingType.Disabled)], so it is excluded from the Graph index and does not appear in the autocomplete schema.",
                propertyInfo.Name, effectiveParentType);
        }

        // Step 1b: For simple string type properties, verify they are decorated with
        // QueryableAttribute ([IndexingType(Queryable)]). The schema processor only includes
        // properties with IndexingType.Queryable in the generated autocomplete schema.
        // The only exception is a DX.FieldMapping that registers this field with Queryable indexing.
        if (AutocompleteTypeRegistry.IsSimpleStringType(propertyType) && !IsQueryableProperty(propertyInfo) && !HasQueryableFieldMapping(typeof(T), memberExpression, fieldMapping))
        {
            // The attribute is read again, inherited ones included, only to word the message; a
            // missing attribute and a non-queryable value get different explanations.
            var indexingTypeAttr = propertyInfo.GetCustomAttribute<IndexingTypeAttribute>(true);
            var indexingTypeMessage = indexingTypeAttr == null
                ? "The property does not declare an [IndexingType] attribute, so it uses the default indexing behavior and is excluded from autocomplete."
                : $"The property is decorated with [IndexingType(IndexingType.{indexingTypeAttr.IndexingType})], which is not queryable and excludes it from autocomplete.";
            // A field mapping can still rescue the property, but only by registering it as
            // Queryable; a mapping with any other indexing type leaves it rejected.
            throw new InvalidAutocompleteFieldException(
                $"Property '{propertyInfo.Name}' on type '{effectiveParentType.Name}' cannot be used with Autocomplete(). " +
                $"String properties require [IndexingType(IndexingType.Queryable)] to appear in the autocomplete schema. " +
                $"{indexingTypeMessage}",
                propertyInfo.Name, effectiveParentType);
        }

        // Reached by a compatible property that passed every applicable step; a type that is
        // neither a simple string nor complex-expandable skips steps 1a and 1b entirely.
        return this;
    }

    /// <summary>
    /// Validates that a non-computed-field path like "_metadata" or "_metadata.types" is not used with Autocomplete.
    /// The _metadata pseudo-field generates a complex schema whose members don't support {startsWith, term} arguments.
    /// </summary>
    /// <param name="fieldPath">The resolved field path</param>
    /// <param name="fieldMapping">Optional field mapping to check for explicit Queryable mappings</param>
    /// <param name="paramName">The parameter name for exception</param>
    /// <returns>The validator for chaining</returns>
    public AutocompleteValidator IsNotNonQueryableMetadataProperty(string? fieldPath, IFieldMapping? fieldMapping, string paramName)
    {
        // With no resolved path there is nothing to check.
        if (fieldPath == null)
        {
            return this;
        }

        // Strip _metadata. prefix for sub-path checks
        var isPrefixed = fieldPath.Equals("_metadata", StringComparison.OrdinalIgnoreCase)
                         || fieldPath.StartsWith("_metadata.", StringComparison.OrdinalIgnoreCase);

        // Matching ignores case and requires the exact word or a dot after it, so a path such as
        // _metadataExtra is not treated as metadata and passes.
        if (!isPrefixed)
        {
            return this;
        }

        // Extract the sub-path for more specific validation
        string? subPath = null;
        // A bare "_metadata" leaves subPath null and falls through to the general error at the
        // end.
        if (fieldPath.StartsWith("_metadata.", StringComparison.OrdinalIgnoreCase))
        {
            subPath = fieldPath["_metadata.".Length..];
        }

        // These _metadata members are known to support {term, startsWith} arguments
        var queryablePaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "key", "locale", "fallbackForLocale", "locales", "version", "types", "status",
            "changeset", "container", "owner", "mimeType", "routeSegment",
            "lastModifiedBy", "createdBy", "categories", "path", "variation"
        };

        // These _metadata members would generate a type mismatch error
        var nonQueryablePaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "displayName", "published", "expired", "lastModified", "created",
            "url", "sortOrder"
        };

        // Only the whole remainder is compared, so a nested path such as "_metadata.types.x"
        // matches neither set and gets the general error.
        if (subPath != null)
        {
            if (queryablePaths.Contains(subPath))
            {
                // This specific _metadata path is known to work with autocomplete
                return this;
            }
            // Known non-queryable members get a message naming the kind of field, while unknown
            // members fall to the general error.
            if (nonQueryablePaths.Contains(subPath))
            {
                throw new ArgumentException(
                    $"Autocomplete is not supported for the metadata field '{fieldPath}'. " +
                    $"Only queryable string metadata fields support autocomplete. " +
                    $"The field '{subPath}' is either a DateTime, integer, complex type, or searchable field. " +
                    $"Use Where() with Contains/StartsWith for searchable fields, or filtering operators for other types.",
                    paramName);
            }
        }

        // Reached for the bare _metadata path and for every member listed in neither set, so any
        // metadata member not on the allow list is refused.
        throw new ArgumentException(
            $"Autocomplete is not supported for the metadata field '{fieldPath}'. " +
            $"Only queryable string metadata fields support autocomplete. " +
            $"Use a direct string property with [IndexingType(IndexingType.Queryable)] instead, " +
            $"or use Where() with Contains/StartsWith.",
            paramName);
    }

    /// <summary>
    /// Checks if the property type is compatible with autocomplete type using the centralized AutocompleteTypeRegistry.
    /// </summary>
    private bool IsCompatibleType(Type type)
    {
        return AutocompleteTypeRegistry.IsCompatibleType(type);
    }

    /// <summary>
    /// Checks if the property is decorated with [IndexingType(IndexingType.Disabled)],
    /// which excludes it from the Graph index and from the autocomplete schema.
    /// </summary>
    private static bool IsDisabledProperty(PropertyInfo propertyInfo)
    {
        // Inherited attributes are searched too; a property with no attribute is not treated as
        // disabled.
        var indexingTypeAttr = propertyInfo.GetCustomAttribute<IndexingTypeAttribute>(true);
        return indexingTypeAttr?.IndexingType == IndexingType.Disabled;
    }

    /// <summary>
    /// Checks if the property is decorated with [IndexingType(IndexingType.Queryable)],
    /// which is required for it to appear in the autocomplete schema.
    /// </summary>
    private static bool IsQueryableProperty(PropertyInfo propertyInfo)
    {
        // Check the property itself
        var indexingTypeAttr = propertyInfo.GetCustomAttribute<IndexingTypeAttribute>(true);
        // A Queryable attribute on the property decides the result at once; any other attribute
        // value, or none, still goes on to the declaring-type checks below.
        if (indexingTypeAttr?.IndexingType == IndexingType.Queryable)
        {
            return true;
        }

        // If the property is declared on a class, also check the declaring class.
        // This handles the fallback path where we inspect C# properties directly
        // without resolving the full property hierarchy.
        var declaringType = propertyInfo.DeclaringType;
        // A property with no declaring type has nothing more to inspect.
        if (declaringType == null)
        {
            return false;
        }

        // IContentData is excluded from indexing by IndexingCommandProvider,
        // so properties declared directly on it are never queryable.
        if (typeof(EPiServer.Core.IContentData).IsAssignableFrom(declaringType))
        {
            return false;
        }

        // Only inherit queryable status from [ContentType] element-type classes
        // (e.g. PageData, MediaData, BlockData subclasses).
        // The schema processor copies queryable status from the element type definition,
        // which is the [ContentType] class. Non-[ContentType] classes (e.g. BasePageData)
        // define their own schema and do not contribute queryable properties.
        var contentTypeAttr = declaringType.GetCustomAttribute<ContentTypeAttribute>(true);
        if (contentTypeAttr != null)
        {
            // Declaring type is a [ContentType] subclass — the parent class's queryable
            // properties are inherited by the schema processor, so treat them as queryable.
            return true;
        }

        // Covers declaring classes that are neither content data nor marked with
        // ContentTypeAttribute.
        return false;
    }

    /// <summary>
    /// Checks if the property has SearchableAttribute, is Name, or is Searchable - none of which are supported for autocomplete
    /// </summary>
    private bool IsSearchableProperty(PropertyInfo propertyInfo)
    {
        // Check for SearchableAttribute
        if (propertyInfo.GetCustomAttribute<SearchableAttribute>(true) != null)
        {
            // Any SearchableAttribute counts, whatever its settings, because only its presence is
            // tested.
            return true;
        }

        // Check for IndexingType.Searchable explicitly
        var indexingTypeAttr = propertyInfo.GetCustomAttribute<IndexingTypeAttribute>(true);
        if (indexingTypeAttr?.IndexingType == IndexingType.Searchable)
        {
            return true;
        }

        // Check if this is the Name property on content types
        // Name is always Searchable in Dalnonix Graph, even without explicit attributes
        if (propertyInfo.Name == "Name")
        {
            // The name match is exact and case-sensitive, and a Name property on a type unrelated
            // to the three content types below is not rejected by this rule.
            var declaringType = propertyInfo.DeclaringType;
            if (declaringType != null)
            {
                // Check if declaring type is or inherits from IContent, PageData, or MediaData
                if (typeof(EPiServer.Core.IContent).IsAssignableFrom(declaringType) ||
                    typeof(EPiServer.Core.PageData).IsAssignableFrom(declaringType) ||
                    typeof(EPiServer.Core.MediaData).IsAssignableFrom(declaringType))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Validates that the computed field's explicit FieldMapping IndexingType is Queryable.
    /// Autocomplete only supports queryable fields, so computed fields registered as Searchable
    /// (or any other non-queryable type) must be rejected at query-construction time.
    /// </summary>
    /// <param name="computedFieldPath">The C# property name of the computed field</param>
    /// <param name="sourceType">The source type containing the computed field</param>
    /// <param name="fieldMapping">Field mapping to look up configuration</param>
    /// <returns>The validator for chaining</returns>
    internal AutocompleteValidator ValidateComputedFieldIndexingType(string computedFieldPath, Type sourceType, IFieldMapping fieldMapping)
    {
        var fieldConfig = fieldMapping.FindConfigurationForType(sourceType);
        // A missing configuration for the type, or a missing entry for the path, lets the computed
        // field pass unchecked.
        if (fieldConfig == null)
        {
            return this;
        }

        if (!fieldConfig.FieldMappingsByProperty.TryGetValue(computedFieldPath, out var computedFieldMapping))
        {
            return this;
        }

        // An unset IndexingType becomes the enum's default value, so a mapping that omits it is
        // rejected unless that default is Queryable.
        var effectiveIndexingType = computedFieldMapping.IndexingType.GetValueOrDefault();
        if (effectiveIndexingType != IndexingType.Queryable)
        {
            throw new InvalidAutocompleteFieldException(
                $"Computed field '{computedFieldPath}' on type '{sourceType.Name}' cannot be used with Autocomplete(). " +
                $"Autocomplete requires IndexingType.Queryable, but this field is registered with IndexingType.{effectiveIndexingType}.",
                computedFieldPath, sourceType);
        }

        return this;
    }

    /// <summary>
    /// Checks whether a queryable field mapping already covers this member expression.
    /// If the DX.FieldMapping declares the property (or a nested path) as Queryable,
    /// the graph client will register it as Queryable and autocomplete will work.
    /// </summary>
    private static bool HasQueryableFieldMapping(Type sourceType, MemberExpression memberExpression, IFieldMapping? fieldMapping)
    {
        // Without a mapping, the attribute checks in the caller decide alone.
        if (fieldMapping == null)
        {
            return false;
        }

        var fieldConfig = fieldMapping.FindConfigurationForType(sourceType);
        if (fieldConfig == null)
        {
            return false;
        }

        var propertyName = memberExpression.Member.Name;
        // The bare member name is tried first and wins if present, even when its mapping is not
        // Queryable, so the dotted path is only consulted when the name has no entry.
        if (fieldConfig.FieldMappingsByProperty.TryGetValue(propertyName, out var mapping))
        {
            return mapping.IndexingType == IndexingType.Queryable;
        }

        // Also check the full dotted path for nested members
        var fullPath = BuildMemberPath(memberExpression);
        // Example: for x => x.Hero.Title the lookup above uses "Title" and this one uses
        // "Hero.Title".
        if (fieldConfig.FieldMappingsByProperty.TryGetValue(fullPath, out var pathMapping))
        {
            return pathMapping.IndexingType == IndexingType.Queryable;
        }

        return false;
    }

    /// <summary>
    /// Walks from the outermost member back toward the parameter, collecting names in reverse: for
    /// x.Hero.Title it collects Title and Hero, stops at x, and the reversal gives "Hero.Title". A
    /// chain rooted in something other than a member, such as a method call, stops there and keeps
    /// only the members after it.
    /// </summary>
    private static string BuildMemberPath(MemberExpression memberExpression)
    {
        var parts = new List<string>();
        var current = (Expression?)memberExpression;
        while (current is MemberExpression me)
        {
            parts.Add(me.Member.Name);
            current = me.Expression;
        }
        parts.Reverse();
        return string.Join(".", parts);
    }
}
