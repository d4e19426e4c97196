/*
 * Turns a lambda that builds a filter from a content item into a finished filter object without
 * running it against any item. Each call in the body to a method returning DelegateFilterBuilder
 * is invoked with a null first argument, its target member is resolved to a mapped, validated
 * field name, and the concrete filter it yields replaces the call as a constant. The rewritten
 * body is then compiled and run, so the operators between those calls combine the constants.
 * Without a field mapping and source type, names come from member paths and most checks are
 * skipped.
 */
using EPiServer.DataAbstraction;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Linq.Mapping;
using Dalnonix.Graph.Cms.Query.Linq.Request;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Dalnonix.Graph.Cms.Query.Filtering;

internal class FilterExpressionParser
{
    /// <summary>
    /// Methods that support expressions without non-blocks. Non-blocks are general data elements that can be
    /// re-used in different contexts, such as content areas and XHTML property editors.
    /// "The exception to this rule is the exist operator, which does allow matching against blocks."
    /// </summary>
    private static readonly HashSet<string> NonBlockAllowedMethods = ["Exists"];

    private readonly IFieldMapping? _fieldMapping;
    /// <summary>
    /// When null, field-name mapping, computed field registration checks and pattern validation are
    /// all skipped.
    /// </summary>
    private readonly Type? _sourceType;
    
    public FilterExpressionParser(IFieldMapping? fieldMapping = null, Type? sourceType = null)
    {
        _fieldMapping = fieldMapping;
        _sourceType = sourceType;
    }

    /// <summary>
    /// Validation runs on the untouched body before any call is replaced, and ArgumentNullException
    /// is thrown if the compiled body yields null.
    /// </summary>
    public GraphFilter GetFilter<TSource>(Expression<Func<TSource, GraphFilter>> filterExpression)
    {
        ArgumentNullException.ThrowIfNull(filterExpression);

        // Validate the filter expression doesn't instantiate DelegateFilterBuilder directly
        ValidateFilterExpression(filterExpression);

        var body = filterExpression.Body;

        // After replacement, a body of two extension calls joined by | becomes two constant
        // filters joined by |, and running the compiled parameterless lambda applies GraphFilter's
        // | operator to them.
        var processedExpression = ReplaceMethodCalls(body);
        var lambda = Expression.Lambda<Func<GraphFilter>>(processedExpression).Compile();
        var result = lambda();

        ArgumentNullException.ThrowIfNull(result);

        return result;
    }

    /// <summary>
    /// Rejects a DelegateFilterBuilder created with new, which has no extension method to invoke,
    /// and any non-extension method returning one, since such a method would be invoked statically
    /// with null as its first argument.
    /// </summary>
    private void ValidateFilterExpression<TSource>(Expression<Func<TSource, GraphFilter>> filterExpression)
    {
        // Check for direct instantiation of DelegateFilterBuilder (should not be allowed)
        var instantiations = FindExpressions<NewExpression>(
            filterExpression.Body, 
            x => x.Type == typeof(DelegateFilterBuilder));

        if (instantiations.Count > 0)
        {
            throw new NotSupportedException(
                "Instantiating new DelegateFilterBuilder is not supported. " +
                "The DelegateFilterBuilder class is intended to be used as a return value from extension methods.");
        }

        // Check for non-extension methods that return DelegateFilterBuilder (should not be allowed in filters)
        var nonExtensionDelegateMethods = FindExpressions<MethodCallExpression>(
            filterExpression.Body,
            x => !IsExtensionMethod(x.Method) && x.Method.ReturnType == typeof(DelegateFilterBuilder));

        if (nonExtensionDelegateMethods.Count > 0)
        {
            throw new NotSupportedException(
                $"Method {nonExtensionDelegateMethods[0].Method.Name} returns {nameof(DelegateFilterBuilder)}. " +
                $"Only extension methods should return {nameof(DelegateFilterBuilder)}.");
        }
    }
    
    /// <summary>
    /// Matching calls are collected before any rewrite, and each is then replaced by its evaluated
    /// filter; ExpressionReplacer matches by reference, relying on the visitor to return untouched
    /// subtrees as the same node objects.
    /// </summary>
    private Expression ReplaceMethodCalls(Expression expression)
    {
        List<MethodCallExpression> delegateFilterBuilders = FindExpressions<MethodCallExpression>(
            expression,
            x => x.Method.ReturnType == typeof(DelegateFilterBuilder));

        foreach (var methodExpression in delegateFilterBuilders)
        {
            var filter = GetFilterFromDelegateFilterBuilderMethod(methodExpression);
            expression = ReplaceExpression(expression, methodExpression, Expression.Constant(filter));
        }

        return expression;
    }

    /// <summary>
    /// Invokes the extension method statically with null in place of the filtered member and every
    /// other argument evaluated to a value, so a call M(x.Title, 5) runs as M(null, 5). The member
    /// expression is used only afterwards, to compute the field name passed to the placeholder's
    /// delegate.
    /// </summary>
    private GraphFilter GetFilterFromDelegateFilterBuilderMethod(MethodCallExpression methodExpression)
    {
        ValidateNotBlockProperty(methodExpression);

        // Handle different value types (strings, numbers, etc.)
        object?[] args = new object?[methodExpression.Arguments.Count];
        // The first argument is the member on the lambda parameter, which has no value here, so
        // extension methods must not read it.
        args[0] = null;

        for (var i = 1; i < methodExpression.Arguments.Count; i++)
        {
            args[i] = EvaluateExpression(methodExpression.Arguments[i]);
        }

        var delegateFilterBuilder = (DelegateFilterBuilder)methodExpression.Method.Invoke(null, args)!;
        ArgumentNullException.ThrowIfNull(delegateFilterBuilder);

        var fieldName = GetFieldName(methodExpression.Arguments[0], delegateFilterBuilder.FieldNameMethod);

        // Expand complex (Object) field names BEFORE GetFilter, so that GetFilter resolves
        // the fully-qualified path.
        var methodName = methodExpression.Method.Name;
        fieldName = ExpressionHelper.ExpandComplexFieldName(fieldName, methodExpression.Arguments[0], methodName);

        var filter = delegateFilterBuilder.GetFilter(fieldName);

        ValidateStringPatternFilter(filter, methodExpression.Arguments[0]);

        return filter;
    }

    /// <summary>
    /// Validates that string pattern matching methods (StartsWith, EndsWith, Contains, Match) are compatible
    /// with the IndexingType configured for the field.
    /// Validation happens here, at the dispatch point, because GetFilter() may return SynonymFilter which wraps
    /// the actual StartsWith/EndsWith/Contains filter and would otherwise bypass the expression inspection.
    /// </summary>
    private void ValidateStringPatternFilter(GraphFilter filter, Expression sourceExpression)
    {
        if (_sourceType == null)
        {
            return; // No validation without a source type
        }

        // Only one synonym layer is unwrapped; the switch then maps the inner filter's type to the
        // extension method name used in the rule checks and error messages.
        var innerFilter = filter is SynonymFilter synonymFilter ? synonymFilter.InnerFilter : filter;
        var operationName = innerFilter switch
        {
            Filtering.StringFilters.ContainsFilter => nameof(Filters.Contains),
            Filtering.StringFilters.StartsWithFilter => nameof(Filters.StartsWith),
            Filtering.StringFilters.EndsWithFilter => nameof(Filters.EndsWith),
            // MatchFilter<T> is generic; identify it via its generic type definition
            _ when innerFilter.GetType().IsGenericType
                && innerFilter.GetType().GetGenericTypeDefinition() == typeof(Dalnonix.Graph.Cms.Query.Filtering.FieldFilters.MatchFilter<>)
                => nameof(Filters.Match),
            _ => null
        };

        if (operationName == null)
        {
            return; // Not a pattern matching filter
        }

        // Computed fields are checked by path against their own registration, before any member
        // lookup, because they are not plain member accesses.
        if (ComputedFieldPathBuilder.TryGetComputedFieldPath(sourceExpression) is { } computedPath)
        {
            // Computed field path — validate against registered computed field configuration
            ValidateComputedFieldPatternOperation(computedPath, operationName);
            return;
        }

        // A member wrapped in one unary conversion, such as a boxed value-type property, is
        // unwrapped; any other shape is left unvalidated.
        var memberExpression = ExtractMemberExpression(sourceExpression);
        if (memberExpression == null)
        {
            return; // Cannot validate without MemberExpression
        }

        // Only the last segment's name is passed together with the source type, so for
        // x.Author.Name the lookup receives "Name".
        var fieldName = memberExpression.Member.Name;
        var indexingType = ExpressionHelper.LookupConfiguredIndexingType(_sourceType, fieldName, _fieldMapping);

        ExpressionHelper.ValidatePatternMatchingOperation(_sourceType, memberExpression, operationName, indexingType);
    }

    /// <summary>
    /// Contains and Match require Searchable, EndsWith must not be Searchable, and StartsWith
    /// passes under any indexing type. A missing mapping or an unregistered path skips the check,
    /// and a registration without an indexing type is treated as the enum's default value.
    /// </summary>
    private void ValidateComputedFieldPatternOperation(string computedFieldPath, string operationName)
    {
        if (_fieldMapping == null || _sourceType == null)
        {
            return;
        }

        var config = _fieldMapping.FindConfigurationForType(_sourceType);
        if (config == null || !config.FieldMappingsByProperty.TryGetValue(computedFieldPath, out var fieldMapping))
        {
            return;
        }

        var indexingType = fieldMapping.IndexingType.GetValueOrDefault();

        switch (operationName)
        {
            case nameof(Filters.Contains) or nameof(Filters.Match):
                if (indexingType != IndexingType.Searchable)
                {
                    throw new InvalidSearchFieldException(
                        $"Computed field '{computedFieldPath}' on type '{_sourceType.Name}' cannot be used with {operationName}(). " +
                        $"{operationName}() requires IndexingType.Searchable, but this field is registered with IndexingType.{indexingType}.",
                        computedFieldPath,
                        _sourceType);
                }
                break;

            case nameof(Filters.EndsWith):
                if (indexingType == IndexingType.Searchable)
                {
                    throw new InvalidSearchFieldException(
                        $"Computed field '{computedFieldPath}' on type '{_sourceType.Name}' cannot be used with EndsWith(). " +
                        $"EndsWith() requires IndexingType.Queryable, but this field is registered with IndexingType.Searchable.",
                        computedFieldPath,
                        _sourceType);
                }
                break;
        }
    }

    /// <summary>
    /// Extracts the MemberExpression from an expression, handling unboxing wrappers.
    /// </summary>
    private MemberExpression? ExtractMemberExpression(Expression expression)
    {
        return expression switch
        {
            MemberExpression member => member,
            UnaryExpression { Operand: MemberExpression memberOperand } => memberOperand,
            _ => null
        };
    }

    /// <summary>
    /// Resolves the name in order of preference: a computed field path, then the mapping service
    /// for a direct member access, then the placeholder's FieldNameMethod, then a plain dotted
    /// member path. In the mapping step only NotSupportedException propagates; in the delegate step
    /// InvalidBlockExistsException and NotSupportedException propagate; any other exception falls
    /// through to the next step.
    /// </summary>
    private string GetFieldName(Expression expression, Func<Expression, string> fieldNameMethod)
    {
        // Check for computed field call expression before any member-walk path
        var computedPath = ComputedFieldPathBuilder.TryGetComputedFieldPath(expression);
        if (computedPath != null)
        {
            if (_fieldMapping == null || _sourceType == null)
            {
                // Without a mapping and source type, the computed path is used as the field name
                // with no checks.
                return computedPath;
            }

            GraphQLExpressionVisitor.ThrowIfUnregisteredComputedField(computedPath, _sourceType, _fieldMapping);
            WhereClauseValidator.ValidateSingleField(computedPath, _sourceType, _fieldMapping, allowComplexExpandable: false);

            // The path must be registered and valid as a filter field, not as a search field,
            // before it is replaced by its configured name.
            return _fieldMapping.GetComputedFieldName(_sourceType, computedPath);
        }

        // First, try to get the mapped field name using the field mapping service if available
        if (_fieldMapping != null && _sourceType != null)
        {
            // Only a direct member access is mapped here; a member wrapped in a conversion goes
            // straight to the delegate.
            if (expression is MemberExpression memberExpression)
            {
                try
                {
                    var mappedFieldName = _fieldMapping.GetFieldName(_sourceType, memberExpression);

                    // Validate the field exists and is searchable/queryable
                    if (_fieldMapping != null && _sourceType != null)
                    {
                        WhereClauseValidator.ValidateSingleField(mappedFieldName, _sourceType, _fieldMapping);
                    }

                    return mappedFieldName;
                }
                catch (NotSupportedException)
                {
                    // Re-throw NotSupportedException to preserve validation behavior in tests
                    throw;
                }
                catch
                {
                    // Fallback to delegate method if mapping fails
                }
            }
        }

        // Use the delegate method (either user-defined or default implementation)
        try
        {
            // The default delegate builds a dotted member path; a custom one set on the
            // placeholder may return any name, which is still validated when a mapping is present.
            var fieldName = fieldNameMethod(expression);
            
            // Validate the field name from the delegate as well
            if (_fieldMapping != null && _sourceType != null)
            {
                WhereClauseValidator.ValidateSingleField(fieldName, _sourceType, _fieldMapping);
            }
            
            return fieldName;
        }
        catch (InvalidBlockExistsException)
        {
            // Re-throw InvalidBlockExistsException to preserve validation behavior in tests
            throw;
        }
        catch (NotSupportedException)
        {
            // Re-throw NotSupportedException to preserve validation behavior in tests
            throw;
        }
        catch
        {
            // Final fallback - try to build a simple string path manually
            if (expression is MemberExpression member)
            {
                // Reached when the delegate or its validation throws something other than the two
                // rethrown types; the dotted path returned here is not validated.
                return BuildFieldPath(member);
            }
            
            throw new ArgumentException("Cannot extract field name from expression. Expression must be a property access.", nameof(expression));
        }
    }

    /// <summary>
    /// Builds a simple dot-separated field path from a MemberExpression.
    /// </summary>
    private string BuildFieldPath(MemberExpression memberExpression)
    {
        var parts = new List<string>();
        Expression? current = memberExpression;

        // Walk up the expression tree collecting member names
        while (current is MemberExpression member)
        {
            parts.Insert(0, member.Member.Name);
            current = member.Expression;
        }

        return string.Join(".", parts);
    }

    /// <summary>
    /// Applies only to generic calls named in NonBlockAllowedMethods, such as Exists, and throws
    /// when the targeted member's type is a block type.
    /// </summary>
    private void ValidateNotBlockProperty(MethodCallExpression methodExpression)
    {
        if (!NonBlockAllowedMethods.Contains(methodExpression.Method.Name)
            || !methodExpression.Method.IsGenericMethod
            || methodExpression.Arguments.Count == 0)
        {
            return;
        }

        // When no member expression is found for the first argument, the check is skipped.
        var memberExpression = ExpressionHelper.GetMemberExpression(methodExpression.Arguments[0]);
        if (memberExpression is null) return;

        if (typeof(EPiServer.Core.BlockData).IsAssignableFrom(memberExpression.Type))
        {
            throw new InvalidBlockExistsException(memberExpression.Member.Name, memberExpression.Type);
        }
    }
    
    /// <summary>
    /// Constants are returned without compiling; anything else, such as a captured local or a
    /// method call, is compiled into a parameterless lambda and run. An argument that refers to the
    /// lambda parameter cannot be compiled this way and surfaces as InvalidOperationException
    /// wrapping the original error.
    /// </summary>
    private object? EvaluateExpression(Expression expression)
    {
        // If it's a constant, return its value directly
        if (expression is ConstantExpression constant)
        {
            return constant.Value;
        }

        // Otherwise compile and evaluate
        try
        {
            var lambda = Expression.Lambda(expression).Compile();
            return lambda.DynamicInvoke();
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException($"Failed to evaluate expression: {expression}", ex);
        }
    }    
    
    /// <summary>
    /// Returns a new tree in which every node that is the same object as target is swapped; nodes
    /// that are equal in shape but distinct objects stay as they are.
    /// </summary>
    private Expression ReplaceExpression(Expression original, Expression target, Expression replacement)
    {
        var visitor = new ExpressionReplacer(target, replacement);
        return visitor.Visit(original) ?? throw new InvalidOperationException("Expression replacement resulted in null.");
    }

    /// <summary>
    /// Visits the whole tree with parents before children and returns the matches in that order, so
    /// nested matches are collected too.
    /// </summary>
    private List<T> FindExpressions<T>(Expression expression, Func<T, bool> predicate) where T : Expression
    {
        var finder = new ExpressionFinder<T>(predicate);
        finder.Visit(expression);
        return finder.FoundExpressions;
    }
    
   private static bool IsExtensionMethod(MethodInfo method)
   {
       return method.IsDefined(typeof(ExtensionAttribute), false);
   }

    /// <summary>
    /// Expression visitor that finds expressions matching a predicate.
    /// </summary>
    private class ExpressionFinder<T>(Func<T, bool> predicate) : ExpressionVisitor where T : Expression
    {
        public List<T> FoundExpressions { get; } = [];

        public override Expression? Visit(Expression? node)
        {
            if (node is T expression && predicate(expression))
            {
                FoundExpressions.Add(expression);
            }

            return base.Visit(node);
        }
    }

    /// <summary>
    /// Expression visitor that replaces one expression with another.
    /// </summary>
    private class ExpressionReplacer(Expression target, Expression replacement) : ExpressionVisitor
    {
        public override Expression? Visit(Expression? node)
        {
            // On a reference match, the visitor does not descend into the replaced node, so its
            // original children go with it.
            return node == target ? replacement : base.Visit(node);
        }
    }
}
