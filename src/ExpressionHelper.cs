/*
 * Turns typed selector lambdas into the field names and dotted paths that search queries use,
 * wraps combined criteria as query expressions, escapes string values, and checks which string
 * operations a property's indexing setting allows. Every selector entry point first asks
 * ComputedFieldPathBuilder for a computed path, and walks member expressions only when that
 * returns null. Names are resolved in the same order everywhere: a JsonPropertyName attribute wins
 * over a GraphName attribute, which wins over the CLR member name. Validation works out an
 * effective indexing type from attributes, then from a field-mapping configuration, then from a
 * default for content types, and throws InvalidSearchFieldException when the requested operation
 * does not fit it. The class holds no fields, so its methods share no state and need no call
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json.Serialization;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Attributes;
using Dalnonix.Graph.Cms.Query.Configuration;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;
using Dalnonix.Graph.Cms.Query.Linq.Mapping;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;

namespace Dalnonix.Graph.Cms.Query
{
    internal static class ExpressionHelper
    {
        /// <summary>
        /// Returns only the last member's name, not a path: for x =&gt; x.Author.Name it gives the
        /// name resolved for Name. The UnaryExpression branch handles the Convert node that appears
        /// when a value-type property is boxed to TProperty, such as int to object.
        /// </summary>
        public static string GetMemberName<T, TProperty>(Expression<Func<T, TProperty>> expression)
        {
            // A non-null computed path skips every attribute lookup and is returned exactly as
            // given.
            string? computedFieldPath = ComputedFieldPathBuilder.TryGetComputedFieldPath(expression.Body);
            if (computedFieldPath != null)
            {
                return computedFieldPath;
            }

            MemberExpression memberExpression;
            if (expression.Body is MemberExpression bodyMemberExpression)
            {
                memberExpression = bodyMemberExpression;
            }
            else if (expression.Body is UnaryExpression { Operand: MemberExpression operandMemberExpression })
            {
                memberExpression = operandMemberExpression;
            }
            else
            {
                throw new ArgumentException("Expression must be a member access", "expression");
            }

            // The property is looked up on the member's declaring type rather than on T, so a
            // property declared on a base class or interface is found together with its
            // attributes. A member that is not a property gives null here and falls through to the
            // raw member name.
            PropertyInfo? propertyInfo = (memberExpression.Member.DeclaringType ?? typeof(T)).GetProperty(memberExpression.Member.Name);
            // JsonPropertyName is checked before GraphName, so a property that carries both is
            // named by the JSON attribute.
            if (propertyInfo != null && propertyInfo.IsDefined(typeof(JsonPropertyNameAttribute), inherit: true))
            {
                return ((JsonPropertyNameAttribute)propertyInfo.GetCustomAttributes(typeof(JsonPropertyNameAttribute), inherit: true).First()).Name!;
            }

            if (propertyInfo != null && propertyInfo.IsDefined(typeof(GraphNameAttribute), inherit: true))
            {
                return ((GraphNameAttribute)propertyInfo.GetCustomAttributes(typeof(GraphNameAttribute), inherit: true).First()).Name!;
            }

            return memberExpression.Member.Name;
        }

        /// <summary>
        /// Only the top level is unpacked. Each child of an AndCriteria or OrCriteria is rendered
        /// to filter text through its own ToGraphQlFilter and wrapped verbatim, so nested groups
        /// keep whatever form that method gives them. Any other criteria becomes a single verbatim
        /// expression.
        /// </summary>
        public static IQueryExpression ConvertLinqExpressionToGraphQlExpression(IGraphQlCriteria graphQlCriteria)
        {
            if (graphQlCriteria is AndCriteria andCriteria)
            {
                // Cast turns the VerbatimExpression sequence into the list of IQueryExpression
                // that AndExpression receives. The Or branch below passes its Select sequence
                // without building a list here.
                return new AndExpression((from o in andCriteria.Criteria select new VerbatimExpression(o.ToGraphQlFilter())).Cast<IQueryExpression>().ToList());
            }

            if (graphQlCriteria is OrCriteria orCriteria)
            {
                return new OrExpression(orCriteria.Criteria.Select((IGraphQlCriteria o) => new VerbatimExpression(o.ToGraphQlFilter())));
            }

            return new VerbatimExpression(graphQlCriteria.ToGraphQlFilter());
        }

        /// <summary>
        /// Unlike GetMemberName, this builds the full dotted path from the parameter outwards, and
        /// each segment is renamed by its own attributes. For example, x =&gt; x.Author.Name gives
        /// "Author.Name".
        /// </summary>
        public static string GetMemberPath<T, TProperty>(Expression<Func<T, TProperty>> expression)
        {
            string? computedFieldPath = ComputedFieldPathBuilder.TryGetComputedFieldPath(expression.Body);
            if (computedFieldPath != null)
            {
                return computedFieldPath;
            }

            string memberPath;
            if (expression.Body is MemberExpression memberExpression)
            {
                memberPath = GetMemberPath(typeof(T), memberExpression);
            }
            else if (expression.Body is UnaryExpression { Operand: MemberExpression operandExpression })
            {
                memberPath = GetMemberPath(typeof(T), operandExpression);
            }
            else
            {
                throw new ArgumentException("Expression must be a member access", "expression");
            }

            return memberPath;
        }

        /// <summary>
        /// Walks the expression from the outermost node inward and pushes each segment onto a
        /// stack, so that Join emits the segments root-first. Trace for x.Author.Name: Name is
        /// pushed, then Author, then the parameter ends the loop, and the stack enumerates Author,
        /// Name. Any node type not listed, such as a constant or an indexer call, also ends the
        /// walk, so the path holds only the segments collected up to that point.
        /// </summary>
        internal static string GetMemberPath(Type type, Expression expression)
        {
            var parts = new Stack<string>();
            var current = expression;

            while (current is not null)
            {
                switch (current)
                {
                    // Convert nodes from boxing are passed through and add no segment.
                    case UnaryExpression { NodeType: ExpressionType.Convert } unary:
                        current = unary.Operand;
                        break;
                    case MemberExpression member:
                    {
                        // When the receiver's type is reported as a task type, accessing Result
                        // adds nothing. A selector such as x.GetAuthor().Result therefore gives
                        // only the method's segment, not "Result".
                        if (member.Member.Name == "Result" && ComputedFieldPathBuilder.IsTaskType(member.Expression?.Type))
                        {
                            current = member.Expression;
                            break;
                        }

                        var memberName = ResolveMemberName(type, member);
                        parts.Push(memberName);
                        current = member.Expression;
                        break;
                    }
                    // A method call adds its CLR method name with no attribute renaming. The walk
                    // then continues from the receiver that
                    // ComputedFieldPathBuilder.GetMethodReceiver returns.
                    case MethodCallExpression method:
                        parts.Push(method.Method.Name);
                        current = ComputedFieldPathBuilder.GetMethodReceiver(method);
                        break;
                    case ParameterExpression:
                        current = null;
                        break;
                    default:
                        current = null;
                        break;
                }
            }

            return string.Join(".", parts);
        }

        /// <summary>
        /// Uses the same precedence as GetMemberName: JsonPropertyName, then GraphName, then the
        /// member name. The type argument is used only when the member has no declaring type.
        /// </summary>
        private static string ResolveMemberName(Type type, MemberExpression memberExpression)
        {
            var memberName = memberExpression.Member.Name;
            var propertyInfo = (memberExpression.Member.DeclaringType ?? type).GetProperty(memberName);

            if (propertyInfo is not null && propertyInfo.IsDefined(typeof(JsonPropertyNameAttribute), inherit: true))
            {
                return ((JsonPropertyNameAttribute)propertyInfo.GetCustomAttributes(typeof(JsonPropertyNameAttribute), inherit: true).First()).Name!;
            }

            if (propertyInfo is not null && propertyInfo.IsDefined(typeof(GraphNameAttribute), inherit: true))
            {
                return ((GraphNameAttribute)propertyInfo.GetCustomAttributes(typeof(GraphNameAttribute), inherit: true).First()).Name!;
            }

            return memberName;
        }

        /// <summary>
        /// Overload for object-typed selectors that behaves like the two-parameter GetMemberName.
        /// The unary branch lets value-type selectors such as x =&gt; x.Count through despite
        /// boxing.
        /// </summary>
        public static string GetMemberName<T>(Expression<Func<T, object>> expression)
        {
            string? computedFieldPath = ComputedFieldPathBuilder.TryGetComputedFieldPath(expression.Body);
            if (computedFieldPath != null)
            {
                return computedFieldPath;
            }

            MemberExpression memberExpression;
            if (expression.Body is MemberExpression bodyMemberExpression)
            {
                memberExpression = bodyMemberExpression;
            }
            else if (expression.Body is UnaryExpression { Operand: MemberExpression operandMemberExpression })
            {
                memberExpression = operandMemberExpression;
            }
            else
            {
                throw new ArgumentException("Expression must be a member access", "expression");
            }

            PropertyInfo? propertyInfo = (memberExpression.Member.DeclaringType ?? typeof(T)).GetProperty(memberExpression.Member.Name);
            if (propertyInfo != null && propertyInfo.IsDefined(typeof(JsonPropertyNameAttribute), inherit: true))
            {
                return ((JsonPropertyNameAttribute)propertyInfo.GetCustomAttributes(typeof(JsonPropertyNameAttribute), inherit: true).First()).Name!;
            }

            if (propertyInfo != null && propertyInfo.IsDefined(typeof(GraphNameAttribute), inherit: true))
            {
                return ((GraphNameAttribute)propertyInfo.GetCustomAttributes(typeof(GraphNameAttribute), inherit: true).First()).Name!;
            }

            return memberExpression.Member.Name;
        }

        /// <summary>
        /// Lowers only the first character, using invariant culture, and leaves the rest unchanged,
        /// so "URLPath" becomes "uRLPath", not "urlPath". Null and empty input are returned as they
        /// are.
        /// </summary>
        public static string ToCamelCase(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return propertyName;
            }

            if (propertyName.Length == 1)
            {
                return propertyName.ToLowerInvariant();
            }

            char ch = char.ToLowerInvariant(propertyName[0]);
            return ch + propertyName.Substring(1);
        }

        /// <summary>
        /// Appends a subfield suffix when AutocompleteTypeRegistry returns one for the selected
        /// member's type and the given operator; otherwise the field name is returned unchanged. No
        /// separator is inserted, so any dot must come from the registry's string.
        /// </summary>
        internal static string ExpandComplexFieldName(this string fieldName, Expression expressionBody, string? operatorName = null)
        {
            // The type comes from the member, from the member under a Convert, or from a method's
            // return type with Task<T> unwrapped to T. Any other body shape skips expansion.
            Type? complexType = expressionBody switch
            {
                MemberExpression { Type: var t } => t,
                UnaryExpression { Operand: MemberExpression { Type: var t } } => t,
                MethodCallExpression { Method.ReturnType: var rt } => UnwrapTaskType(rt),
                _ => null
            };

            if (complexType is null)
                return fieldName;

            var subfieldPath = AutocompleteTypeRegistry.GetSubfieldPath(complexType, operatorName);
            if (subfieldPath is null)
                return fieldName;

            return fieldName + subfieldPath;
        }

        /// <summary>
        /// Only the generic Task&lt;T&gt; is unwrapped. A non-generic Task or any other type is
        /// returned as given, so the result is never null despite the nullable signature.
        /// </summary>
        private static Type? UnwrapTaskType(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Threading.Tasks.Task<>))
                return type.GetGenericArguments()[0];

            return type;
        }

        /// <summary>
        /// Accepts the same two shapes as the other selector methods but does not consult computed
        /// paths, so a method-call selector throws here instead of resolving.
        /// </summary>
        public static MemberExpression ResolveMember<T, TProperty>(this Expression<Func<T, TProperty>> selector)
        {
            if (selector.Body is MemberExpression bodyMemberExpression)
            {
                return bodyMemberExpression;
            }

            if (selector.Body is UnaryExpression { Operand: MemberExpression memberExpression })
            {
                return memberExpression;
            }

            throw new ArgumentException("Expression must be a member access", "selector");
        }

        /// <summary>
        /// Form of ResolveMember that does not throw and works on raw expression bodies: any other
        /// shape gives null.
        /// </summary>
        internal static MemberExpression? GetMemberExpression(Expression expression)
        {
            if (expression is MemberExpression memberExpression)
            {
                return memberExpression;
            }

            if (expression is UnaryExpression { Operand: MemberExpression operandExpression })
            {
                return operandExpression;
            }

            return null;
        }

        /// <summary>
        /// Backslashes are escaped first, because escaping them later would double the backslashes
        /// added for quotes and control characters. For example, the text a"b becomes a\"b. Control
        /// characters other than newline, carriage return and tab pass through unchanged.
        /// </summary>
        public static string EscapeGraphQLString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
        }

        /// <summary>
        /// Throws InvalidSearchFieldException unless the selected property resolves to
        /// IndexingType.Searchable; computed paths and the content Name metadata property pass
        /// without checks. The configuration lookup uses T rather than the declaring type, so
        /// mappings registered for the queried type also apply to inherited properties.
        /// </summary>
        public static void ValidateSearchableProperty<T>(
            Expression<Func<T, object>> expression,
            IFieldMapping? fieldMapping = null)
        {
            if (ComputedFieldPathBuilder.TryGetComputedFieldPath(expression.Body) is not null)
            {
                return;
            }

            MemberExpression memberExpression;
            if (expression.Body is MemberExpression bodyMemberExpression)
            {
                memberExpression = bodyMemberExpression;
            }
            else if (expression.Body is UnaryExpression { Operand: MemberExpression operandMemberExpression })
            {
                memberExpression = operandMemberExpression;
            }
            else
            {
                throw new ArgumentException("Expression must be a member access", nameof(expression));
            }

            // Fields and other non-property members are rejected because indexing attributes are
            // read only from PropertyInfo.
            if (memberExpression.Member is not PropertyInfo propertyInfo)
            {
                throw new ArgumentException($"Expression must reference a property, not a {memberExpression.Member.MemberType}", nameof(expression));
            }

            var declaringType = propertyInfo.DeclaringType ?? typeof(T);

            if (IsSearchableMetadataProperty(propertyInfo))
                return;

            // Without a fieldMapping the lookup gives null, and only attributes and the
            // content-type default decide. For example, an unattributed property on a content type
            // resolves to Default and throws here.
            var configIndexingType = LookupConfiguredIndexingType(typeof(T), propertyInfo.Name, fieldMapping);
            if (!IsSearchableProperty(propertyInfo, configIndexingType))
            {
                throw new InvalidSearchFieldException(propertyInfo.Name, declaringType);
            }
        }

        /// <summary>
        /// Name counts as searchable only when it is declared on a type assignable to IContent,
        /// PageData or MediaData. A Name property on any other class follows the normal indexing
        /// rules.
        /// </summary>
        private static bool IsSearchableMetadataProperty(PropertyInfo propertyInfo)
        {
            if (propertyInfo.Name == nameof(IContent.Name))
            {
                var declaringType = propertyInfo.DeclaringType;
                if (declaringType is not null && typeof(IContent).IsAssignableFrom(declaringType))
                    return true;
                if (declaringType is not null && typeof(PageData).IsAssignableFrom(declaringType))
                    return true;
                if (declaringType is not null && typeof(MediaData).IsAssignableFrom(declaringType))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Checks that Contains, StartsWith or EndsWith fits the property's effective indexing
        /// type, and throws InvalidSearchFieldException with guidance when it does not.
        /// Non-property members and properties with no resolvable indexing type pass silently, and
        /// an unrecognised operationName throws nothing.
        /// </summary>
        internal static void ValidatePatternMatchingOperation(
            Type sourceType,
            MemberExpression memberExpression,
            string operationName,
            IndexingType? configIndexingType = null)
        {
            if (memberExpression.Member is not PropertyInfo propertyInfo)
                return;

            var declaringType = propertyInfo.DeclaringType ?? sourceType;
            var name = propertyInfo.Name;

            // The Name metadata property allows Contains and StartsWith but never EndsWith. For
            // any other operation name, control falls through to the normal indexing check below.
            if (IsSearchableMetadataProperty(propertyInfo))
            {
                switch (operationName)
                {
                    case "Contains":
                    case "StartsWith":
                        return;
                    case "EndsWith":
                        throw new InvalidSearchFieldException(
                            $"Property '{name}' on type '{declaringType.Name}' cannot be used with EndsWith(). " +
                            "This property maps to a SearchableStringFilterInput in Graph. " +
                            "SearchableStringFilterInput supports Contains() and StartsWith(), but not EndsWith(). " +
                            "To use EndsWith(), query a property with [IndexingType(IndexingType.Queryable)] instead.",
                            name,
                            declaringType);
                }
            }

            // Null means the property has no indexing attribute and is declared on neither a
            // ContentType-attributed type nor an IContentData type, so no rule is enforced.
            var effectiveIndexingType = ResolveEffectiveIndexingType(propertyInfo, configIndexingType);
            if (!effectiveIndexingType.HasValue)
            {
                return;
            }

            // The resulting rules are: Contains needs Searchable; StartsWith accepts everything
            // except Disabled; EndsWith accepts Default and Queryable but not Searchable or
            // Disabled.
            switch (operationName)
            {
                case "Contains":
                    // Default, Queryable and Disabled all fail here, and
                    // GetIndexingTypeDescription adds a sentence to the message saying which one
                    // applied.
                    if (effectiveIndexingType.Value != IndexingType.Searchable)
                    {
                        throw new InvalidSearchFieldException(
                            $"Property '{name}' on type '{declaringType.Name}' cannot be used with Contains(). " +
                            $"The Contains() operation requires a searchable field (SearchableStringFilterInput). " +
                            GetIndexingTypeDescription(effectiveIndexingType.Value) +
                            " To make this property searchable, add [Searchable] or [IndexingType(IndexingType.Searchable)].",
                            name,
                            declaringType);
                    }
                    break;

                case "StartsWith":
                    // Both Default/Queryable (StringFilterInput) and Searchable (SearchableStringFilterInput) support startsWith
                    if (effectiveIndexingType.Value == IndexingType.Disabled)
                    {
                        throw new InvalidSearchFieldException(
                            $"Property '{name}' on type '{declaringType.Name}' cannot be used with StartsWith(). " +
                            "The StartsWith() operation cannot be used on disabled fields. " +
                            "To enable this property, change to [IndexingType(IndexingType.Queryable)] or [IndexingType(IndexingType.Searchable)].",
                            name,
                            declaringType);
                    }
                    break;

                case "EndsWith":
                    // Only Default/Queryable supports endsWith (StringFilterInput)
                    // Searchable uses SearchableStringFilterInput which doesn't support endsWith
                    if (effectiveIndexingType.Value == IndexingType.Searchable)
                    {
                        throw new InvalidSearchFieldException(
                            $"Property '{name}' on type '{declaringType.Name}' cannot be used with EndsWith(). " +
                            $"The EndsWith() operation requires a queryable field (StringFilterInput). " +
                            "Searchable fields use SearchableStringFilterInput which doesn't support endsWith. " +
                            "Remove the [Searchable] attribute or change to [IndexingType(IndexingType.Queryable)] to use EndsWith().",
                            name,
                            declaringType);
                    }
                    else if (effectiveIndexingType.Value == IndexingType.Disabled)
                    {
                        throw new InvalidSearchFieldException(
                            $"Property '{name}' on type '{declaringType.Name}' cannot be used with EndsWith(). " +
                            "The EndsWith() operation cannot be used on disabled fields. " +
                            "To enable this property, change to [IndexingType(IndexingType.Queryable)].",
                            name,
                            declaringType);
                    }
                    break;
            }
        }

        /// <summary>
        /// Resolves from attributes and content-type defaults alone, with no configured override
        /// passed in.
        /// </summary>
        private static IndexingType? GetEffectiveIndexingType(PropertyInfo propertyInfo)
        {
            return ResolveEffectiveIndexingType(propertyInfo, null);
        }

        /// <summary>
        /// Resolution order is a Searchable attribute, then a property-level IndexingType
        /// attribute, then the configured value, then Default. The last two apply only when the
        /// declaring type has a ContentType attribute or implements IContentData; otherwise null is
        /// returned even when a configured value was passed.
        /// </summary>
        internal static IndexingType? ResolveEffectiveIndexingType(PropertyInfo propertyInfo, IndexingType? configIndexingType)
        {
            ArgumentNullException.ThrowIfNull(propertyInfo);

            // [Searchable] takes highest priority
            var searchableAttr = propertyInfo.GetCustomAttribute<SearchableAttribute>(inherit: true);
            if (searchableAttr is not null)
            {
                return IndexingType.Searchable;
            }

            // [IndexingType] on the property takes priority over content type level config
            var indexingTypeAttr = propertyInfo.GetCustomAttribute<IndexingTypeAttribute>(inherit: true);
            if (indexingTypeAttr is not null)
            {
                return indexingTypeAttr.IndexingType;
            }

            var declaringType = propertyInfo.DeclaringType;
            if (declaringType is not null)
            {
                var hasContentTypeAttr = declaringType.GetCustomAttribute<ContentTypeAttribute>(inherit: true) is not null;
                var isContentData = typeof(IContentData).IsAssignableFrom(declaringType);

                if (hasContentTypeAttr || isContentData)
                {
                    if (configIndexingType.HasValue)
                    {
                        return configIndexingType.Value;
                    }

                    // IndexingType.Default (0) == Queryable, which maps to StringFilterInput
                    return IndexingType.Default;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when any input is missing, when no configuration exists for sourceType, or
        /// when the property has no entry in FieldMappingsByProperty. The key is the CLR property
        /// name, not the resolved graph name.
        /// </summary>
        internal static IndexingType? LookupConfiguredIndexingType(Type sourceType, string propertyName, IFieldMapping? fieldMapping)
        {
            if (fieldMapping is null || sourceType is null || string.IsNullOrEmpty(propertyName))
            {
                return null;
            }

            var configuration = fieldMapping.FindConfigurationForType(sourceType);
            if (configuration is null)
            {
                return null;
            }

            if (configuration.FieldMappingsByProperty.TryGetValue(propertyName, out var mapping))
            {
                return mapping.IndexingType;
            }

            return null;
        }

        /// <summary>
        /// Builds the middle sentence of the Contains error message. The last arm covers any value
        /// without an arm of its own.
        /// </summary>
        private static string GetIndexingTypeDescription(IndexingType indexingType)
        {
            return indexingType switch
            {
                IndexingType.Disabled => "This property has [IndexingType(Disabled)] and is not indexed.",
                IndexingType.Default => "This property uses IndexingType.Default (equivalent to Queryable), which uses StringFilterInput (supports only startsWith and endsWith, not contains).",
                IndexingType.Queryable => "This property has [IndexingType(Queryable)] which uses StringFilterInput (supports only startsWith and endsWith, not contains).",
                _ => $"This property has [IndexingType({indexingType})]."
            };
        }

        /// <summary>
        /// True only when the effective type is Searchable; null or any other indexing type gives
        /// false.
        /// </summary>
        internal static bool IsSearchableProperty(PropertyInfo propertyInfo, IndexingType? configIndexingType = null)
        {
            var indexingType = ResolveEffectiveIndexingType(propertyInfo, configIndexingType);
            return indexingType == IndexingType.Searchable;
        }
    }
}
