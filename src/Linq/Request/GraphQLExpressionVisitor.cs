/*
 * Translates a LINQ filter expression tree into a tree of GraphQL criteria objects by overriding
 * ExpressionVisitor. Each supported node is rewritten into a GraphQLCriteriaExpression wrapping an
 * IGraphQlCriteria. Field references become GraphQlFieldExpression nodes or stay as
 * MemberExpression nodes, and captured values become ConstantExpression nodes. Children are
 * visited before their parents, so handlers such as VisitEquals, VisitRange and VisitAndAlso
 * inspect nodes that have already been rewritten. Field names come from IFieldMapping when a
 * source type is given, otherwise from the raw member name. Criteria built on computed fields are
 * recorded in a shared reference-keyed set that callers read once visiting has finished.
 */
using EPiServer.DataAbstraction;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Configuration;
using Dalnonix.Graph.Cms.Query.Filtering;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;
using Dalnonix.Graph.Cms.Query.Linq.Mapping;
using Dalnonix.Graph.Cms.Query.Linq.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace Dalnonix.Graph.Cms.Query.Linq.Request
{
    /// <summary>
    /// Each instance keeps per-translation state in _computedFieldCriteria, and that set is never
    /// cleared, so reusing a visitor for a second tree keeps the entries tracked from earlier
    /// trees.
    /// </summary>
    internal class GraphQLExpressionVisitor : ExpressionVisitor
    {
        /// <summary>
        /// Can be null. When it is, field names fall back to the member's own name, computed paths
        /// are used without mapping, and computed-field registration checks are skipped.
        /// </summary>
        private readonly Type _sourceType;
        private readonly IFieldMapping _mapping;
        /// <summary>
        /// Uses reference equality, so two criteria that are equal by value are still told apart.
        /// Checks such as _computedFieldCriteria.Contains(leftCriteria.Criteria) ask whether that
        /// exact child instance came from a computed field.
        /// </summary>
        private readonly HashSet<IGraphQlCriteria> _computedFieldCriteria = new(ReferenceEqualityComparer.Instance);

        /// <summary>
        /// Read after Visit returns, so the caller can tell which criteria instances in the result
        /// tree target computed fields.
        /// </summary>
        internal IReadOnlySet<IGraphQlCriteria> ComputedFieldCriteria => _computedFieldCriteria;

        public GraphQLExpressionVisitor(IFieldMapping mapping, Type? sourceType = null)
        {
            _sourceType = sourceType;
            _mapping = mapping;
        }

        /// <summary>
        /// Field descriptors and FullTextSearch values placed directly in the tree arrive as
        /// constants. Rewriting them here lets the comparison and string-extension handlers
        /// recognise them by node type instead of inspecting runtime values.
        /// </summary>
        protected override Expression VisitConstant(ConstantExpression node)
        {
            // Handle GraphQlField instances directly - convert to a special expression that preserves the field name
            if (node.Value != null && GraphQlFieldExpression.IsGraphQlField(node.Value.GetType()))
            {
                var fieldName = GraphQlFieldExpression.GetFieldName(node.Value);
                var fieldType = GraphQlFieldExpression.GetFieldType(node.Value);
                // The field expression created here is not marked as computed, so criteria built
                // from it are never added to the tracking set.
                return new GraphQlFieldExpression(fieldName, fieldType);
            }

            // Handle FullTextSearch instances directly - convert to a special expression
            if (node.Value != null && node.Value.GetType() == typeof(FullTextSearch))
            {
                // The wrapper keeps the search object available until a Convert node or a
                // comparison with true turns it into a criteria.
                return new FullTextSearchExpression((FullTextSearch)node.Value);
            }

            return base.VisitConstant(node);
        }

        /// <summary>
        /// Dispatch order matters. The filter helpers (Boost, Decay, Factor, Synonym, ContainsAny)
        /// are matched by method identity first. Next come matches by declaring type for string,
        /// the string field extensions, Enumerable and the span Contains. Only the remaining calls
        /// are tried as computed-field accessors, and anything left falls back to the Equals and
        /// instance Contains handling.
        /// </summary>
        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            if (GraphQueryFilter.IsBoostMethod(node.Method))
            {
                return VisitFilterBoostMethodCall(node);
            }
            if (GraphQueryFilter.IsDecayMethod(node.Method))
            {
                return VisitDecayMethodCall(node);
            }
            if (GraphQueryFilter.IsFactorMethod(node.Method))
            {
                return VisitFactorMethodCall(node);
            }
            if (GraphQueryFilter.IsSynonymMethod(node.Method))
            {
                return VisitSynonymMethodCall(node);
            }
            if (Filters.IsContainsAnyMethod(node.Method))
            {
                return VisitContainsAnyMethodCall(node);
            }
            if (node.Method.DeclaringType == typeof(string))
            {
                return VisitStringMethodCall(node);
            }
            if (node.Method.DeclaringType == typeof(StringGraphQlFieldExtensions))
            {
                return VisitGraphQlFieldStringMethodCall(node);
            }
            if (node.Method.DeclaringType == typeof(Enumerable))
            {
                return VisitEnumerableMethodCall(node);
            }
            // C# 14 binds array.Contains(value) to MemoryExtensions.Contains(span, value), with the
            // array under an implicit span conversion (and, with nullable annotations, an identity
            // Convert); the array itself is handled as Enumerable.Contains.
            if (node.Method.DeclaringType == typeof(MemoryExtensions) && node.Method.Name == "Contains" && node.Arguments.Count == 2
                && node.Arguments[0] is MethodCallExpression { Method.Name: "op_Implicit" } spanConversion)
            {
                var array = spanConversion.Arguments[0];
                return VisitEnumerableContainsMethodCall(
                    array is UnaryExpression { NodeType: ExpressionType.Convert } convert ? convert.Operand : array, node.Arguments[1]);
            }
            // A non-null path means the call is accepted as a computed-field accessor, and the
            // path is validated against the registered configuration before any field expression
            // is produced.
            string? computedFieldPath = ComputedFieldPathBuilder.TryGetComputedFieldPath(node);
            if (computedFieldPath != null)
            {
                ValidateComputedFieldIfRegistered(computedFieldPath);
                var returnType = node.Method.ReturnType;
                // Task-returning accessors are unwrapped so that comparisons see the result type.
                // For example, a method returning Task<int> yields a field expression typed int.
                if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
                {
                    returnType = returnType.GetGenericArguments()[0];
                }

                // isComputed: true is what later makes the equality, range, decay, factor and
                // string handlers pass their criteria through TrackComputedCriteria.
                return new GraphQlFieldExpression(MapComputedFieldName(computedFieldPath), returnType, isComputed: true);
            }
            return VisitDefaultMethodCall(node);
        }

        /// <summary>
        /// Arguments[0] is the condition and Arguments[1] the boost amount. The condition is
        /// translated first so that only a single boostable criteria can be wrapped. The amount is
        /// then resolved on the client to an int before both are combined into BoostedCriteria.
        /// </summary>
        private Expression VisitFilterBoostMethodCall(MethodCallExpression node)
        {
            Expression filterExpression = node.Arguments[0];
            Expression boostExpression = node.Arguments[1];

            // Visit the filter expression to get the GraphQL criteria
            Expression visitedFilter = Visit(filterExpression);

            if (visitedFilter is not GraphQLCriteriaExpression criteriaExpr)
            {
                throw new NotSupportedException($"GraphQueryFilter.Boost() requires a valid filter condition. Got: {visitedFilter?.GetType().Name ?? "null"}");
            }

            // Validate that the filter can be boosted (field-level comparison, not logical operators)
            if (criteriaExpr.Criteria is not IBoostableGraphQlCriteria boostable)
            {
                // Criteria that do not implement IBoostableGraphQlCriteria are rejected here, so a
                // boost is always attached to one boostable leaf and never to a combined
                // condition.
                throw new NotSupportedException(
                    $"Cannot apply boost to {criteriaExpr.Criteria.GetType().Name}. " +
                    $"Boost can only be applied to field-level comparisons (eq, contains, gt, etc.), not to logical operators (AND, OR, NOT). " +
                    $"Example: GraphQueryFilter.Boost(x.Field == \"value\", 10) && x.OtherField == \"value2\"");
            }

            // Extract the boost value - handle constants and captured variables
            int boostValue;
            // Fast path for an int literal. Anything else, such as a captured local compiled as a
            // closure field access, needs evaluating. Example: Boost(cond, 10) takes this branch
            // with boostValue 10.
            if (boostExpression is ConstantExpression constExpr && constExpr.Value is int intValue)
            {
                boostValue = intValue;
            }
            else
            {
                // Check if expression references parameters before attempting evaluation
                var parameterFinder = new ParameterExpressionFinder();
                // The parameter scan runs before compiling because a parameterless lambda whose
                // body still uses the query parameter cannot compile. Rejecting it first gives a
                // specific message instead of a compile failure.
                parameterFinder.Visit(boostExpression);
                if (parameterFinder.FoundParameter)
                {
                    throw new NotSupportedException(
                        $"Boost value must be a constant or captured variable, not a parameter reference. " +
                        $"Example: Use Boost(x.Field == \"value\", 10) or a captured variable like 'int myBoost = 10; Boost(x.Field == \"value\", myBoost)', " +
                        $"not Boost(x.Field == \"value\", x.SomeProperty)");
                }

                try
                {
                    // Wraps the amount in a parameterless lambda and runs it once, so a captured
                    // variable is read during translation and later changes to it do not affect
                    // this criteria.
                    var lambda = Expression.Lambda<Func<int>>(boostExpression);
                    boostValue = lambda.Compile().Invoke();
                }
                catch (Exception ex)
                {
                    throw new NotSupportedException(
                        $"Failed to evaluate boost value. Boost must be a constant or captured variable: {ex.Message}", ex);
                }
            }

            // Validate boost value is positive
            if (boostValue <= 0)
            {
                // Runs after evaluation, so a captured variable holding 0 or a negative number
                // fails here even though it passed the parameter check.
                throw new InvalidOperationException($"Boost value must be greater than 0, but was {boostValue}");
            }

            // Create a wrapper criteria with boost
            return new GraphQLCriteriaExpression(new BoostedCriteria(boostable, boostValue));
        }

        /// <summary>
        /// The field argument is visited first. A GraphQlFieldExpression supplies the name and its
        /// computed flag; otherwise a plain member access is mapped through IFieldMapping, or uses
        /// the member's own name when there is no source type. The options are evaluated on the
        /// client, and their Origin, Scale and Rate are copied into DecayCriteria.
        /// </summary>
        private Expression VisitDecayMethodCall(MethodCallExpression node)
        {
            Expression fieldExpression = node.Arguments[0];
            Expression optionsExpression = node.Arguments[1];

            // Determine the GraphQL field name from the field expression
            string fieldName;
            bool isComputedField = false;
            var visitedField = Visit(fieldExpression);
            if (visitedField is GraphQlFieldExpression graphQlField)
            {
                fieldName = graphQlField.FieldName;
                isComputedField = graphQlField.IsComputed;
            }
            else if (fieldExpression is MemberExpression memberExpr)
            {
                // The name is taken from the original argument, not the visited one, so a bool
                // member that VisitMember turned into a criteria still resolves to its property
                // name here.
                fieldName = _sourceType != null
                    ? _mapping.GetFieldName(_sourceType, memberExpr)
                    : memberExpr.Member.Name;
            }
            else
            {
                throw new NotSupportedException($"Decay() requires a field reference as the first argument. Got: {fieldExpression?.GetType().Name ?? "null"}");
            }

            // Extract the DecayOptions - must be a constant or captured variable
            DecayOptions options;
            try
            {
                var parameterFinder = new ParameterExpressionFinder();
                parameterFinder.Visit(optionsExpression);
                if (parameterFinder.FoundParameter)
                {
                    throw new NotSupportedException(
                        "DecayOptions must be a constant or captured variable, not a parameter reference.");
                }
                var lambda = Expression.Lambda<Func<DecayOptions>>(optionsExpression);
                options = lambda.Compile().Invoke();
            }
            catch (NotSupportedException)
            {
                // Rethrown as is so the parameter-reference message is not rewrapped by the
                // general handler below as a failed evaluation.
                throw;
            }
            catch (Exception ex)
            {
                throw new NotSupportedException(
                    $"Failed to evaluate DecayOptions. Options must be a constant or captured variable: {ex.Message}", ex);
            }

            var criteria = new DecayCriteria(fieldName, options.Origin, options.Scale, options.Rate);
            // Tracking happens only when the field came from a computed field expression;
            // member-based decays never enter the set.
            return new GraphQLCriteriaExpression(TrackComputedCriteria(criteria, isComputedField));
        }

        /// <summary>
        /// Same shape as the decay handler: resolves the field name and computed flag from the
        /// first argument, evaluates FactorOptions on the client and builds a FactorCriteria from
        /// its Value and Modifier.
        /// </summary>
        private Expression VisitFactorMethodCall(MethodCallExpression node)
        {
            Expression fieldExpression = node.Arguments[0];
            Expression optionsExpression = node.Arguments[1];

            string fieldName;
            bool isComputedField = false;
            var visitedField = Visit(fieldExpression);
            if (visitedField is GraphQlFieldExpression graphQlField)
            {
                fieldName = graphQlField.FieldName;
                isComputedField = graphQlField.IsComputed;
            }
            else if (fieldExpression is MemberExpression memberExpr)
            {
                fieldName = _sourceType != null
                    ? _mapping.GetFieldName(_sourceType, memberExpr)
                    : memberExpr.Member.Name;
            }
            else
            {
                throw new NotSupportedException($"Factor() requires a field reference as the first argument. Got: {fieldExpression?.GetType().Name ?? "null"}");
            }

            // Extract the FactorOptions - must be a constant or captured variable
            FactorOptions options;
            try
            {
                var parameterFinder = new ParameterExpressionFinder();
                parameterFinder.Visit(optionsExpression);
                if (parameterFinder.FoundParameter)
                {
                    throw new NotSupportedException(
                        "FactorOptions must be a constant or captured variable, not a parameter reference.");
                }
                var lambda = Expression.Lambda<Func<FactorOptions>>(optionsExpression);
                options = lambda.Compile().Invoke();
            }
            catch (NotSupportedException)
            {
                // Keeps the parameter-reference error intact instead of rewrapping it as a failed
                // evaluation.
                throw;
            }
            catch (Exception ex)
            {
                throw new NotSupportedException(
                    $"Failed to evaluate FactorOptions. Options must be a constant or captured variable: {ex.Message}", ex);
            }

            var criteria = new FactorCriteria(fieldName, options.Value, options.Modifier);
            return new GraphQLCriteriaExpression(TrackComputedCriteria(criteria, isComputedField));
        }

        /// <summary>
        /// Translates the inner condition first, checks it against the set SynonymCriteria
        /// supports, then evaluates the slot array on the client and wraps condition and slots
        /// together.
        /// </summary>
        private Expression VisitSynonymMethodCall(MethodCallExpression node)
        {
            Expression filterExpression = node.Arguments[0];
            Expression slotsExpression = node.Arguments[1];

            Expression visitedFilter = Visit(filterExpression);

            if (visitedFilter is not GraphQLCriteriaExpression criteriaExpr)
            {
                throw new NotSupportedException($"GraphQueryFilter.Synonym() requires a valid filter condition. Got: {visitedFilter?.GetType().Name ?? "null"}");
            }

            // The operator check runs before the slots are evaluated, so an unsupported condition
            // fails even when the slot expression is fine.
            if (!IsSynonymSupportedCriteria(criteriaExpr.Criteria))
            {
                throw new NotSupportedException(
                    $"Synonym() is not supported with {SynonymCriteria.GetLeafCriteriaName(criteriaExpr.Criteria)}. " +
                    "Synonyms can only be applied to contains, eq, notEq, in, like, startsWith, endsWith, match, and fulltext operators. " +
                    "For negated conditions, use !Synonym(...) syntax rather than Synonym(!...).");
            }

            // Extract the SynonymSlot parameters - must be constants or captured variables
            SynonymSlot[] slots;
            try
            {
                var parameterFinder = new ParameterExpressionFinder();
                parameterFinder.Visit(slotsExpression);
                if (parameterFinder.FoundParameter)
                {
                    throw new NotSupportedException(
                        "SynonymSlot values must be constants or captured variables, not parameter references.");
                }
                var lambda = Expression.Lambda<Func<SynonymSlot[]>>(slotsExpression);
                slots = lambda.Compile().Invoke();
            }
            catch (NotSupportedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NotSupportedException(
                    $"Failed to evaluate SynonymSlot values. Slots must be constants or captured variables: {ex.Message}", ex);
            }

            // A null or empty array falls back to both slots. For example, an array of Length 0 is
            // replaced by [SynonymSlot.One, SynonymSlot.Two].
            if (slots == null || slots.Length == 0)
            {
                slots = [SynonymSlot.One, SynonymSlot.Two];
            }

            return new GraphQLCriteriaExpression(new SynonymCriteria(criteriaExpr.Criteria, slots));
        }

        /// <summary>
        /// Turns ContainsAny(field, values) into one InCriteria. The field must visit to a member
        /// expression, and the values are evaluated on the client, stripped of nulls and
        /// duplicates, and required to be non-empty.
        /// </summary>
        private Expression VisitContainsAnyMethodCall(MethodCallExpression node)
        {
            if (node.Arguments.Count != 2)
            {
                throw new NotSupportedException($"ContainsAny expects exactly 2 arguments, but got {node.Arguments.Count}");
            }

            Expression fieldExpr = node.Arguments[0];
            Expression valuesExpr = node.Arguments[1];

            // The field is visited before the type check, so a bool member that VisitMember has
            // already turned into a criteria fails the member requirement below.
            Expression visitedField = Visit(fieldExpr);
            if (visitedField is not MemberExpression memberExpr)
            {
                throw new NotSupportedException("ContainsAny requires the first argument to be a member expression (e.g., x.Composition.ListValue)");
            }

            // Get the field name using the member expression
            string fieldName = _mapping.GetFieldName(_sourceType!, memberExpr);

            // Check if expression references parameters before attempting evaluation
            var parameterFinder = new ParameterExpressionFinder();
            parameterFinder.Visit(valuesExpr);
            if (parameterFinder.FoundParameter)
            {
                throw new NotSupportedException(
                    $"ContainsAny values must be constants or captured variables, not parameter references. " +
                    $"Example: Use ContainsAny(myArray) where myArray is defined outside the query, not ContainsAny(x.SomeProperty)");
            }

            // Extract the values - they should be evaluated client-side as a constant
            IEnumerable<object> valuesList;
            // The values are materialized once. Cast<object>() boxes value types, so Distinct
            // compares them by value; for example [1, null, 1, 2] becomes [1, 2].
            try
            {
                // Evaluate the expression to get the values collection
                var valuesEnumerable = Expression.Lambda<Func<IEnumerable>>(valuesExpr).Compile().Invoke()
                    ?? throw new ArgumentException("ContainsAny values collection cannot be null");

                // Convert to list and filter out nulls and duplicates
                valuesList = valuesEnumerable.Cast<object>().Where(v => v != null).Distinct().ToList();
            }
            catch (NotSupportedException)
            {
                throw;
            }
            catch (ArgumentException)
            {
                // The null-collection ArgumentException is rethrown unwrapped so callers see an
                // argument error rather than NotSupportedException.
                throw;
            }
            catch (Exception ex)
            {
                throw new NotSupportedException(
                    $"Failed to evaluate ContainsAny values. Values must be a constant or captured variable: {ex.Message}", ex);
            }

            // Checked after filtering, so a collection holding only nulls is rejected as empty
            // too.
            if (!valuesList.Any())
            {
                throw new ArgumentException("ContainsAny values collection cannot be empty");
            }

            return new GraphQLCriteriaExpression(new InCriteria(fieldName, valuesList));
        }

        /// <summary>
        /// Handles the Equals and instance Contains forms that the earlier dispatch did not claim.
        /// Any other call goes to the base visitor, which returns a method call node, so a logical
        /// parent later rejects it as not being a criteria.
        /// </summary>
        private Expression VisitDefaultMethodCall(MethodCallExpression m)
        {
            switch (m.Method.Name)
            {
                case "Equals":
                    // One argument is the instance form a.Equals(b), with the receiver as the left
                    // side; two arguments is the static Equals(a, b) form.
                    if (m.Arguments.Count == 1)
                        return VisitEquals(Visit(m.Object), Visit(m.Arguments[0]));
                    if (m.Arguments.Count == 2)
                        return VisitEquals(Visit(m.Arguments[0]), Visit(m.Arguments[1]));
                    break;
                case "Contains":
                    // Covers instance Contains on collection types such as List<T>.Contains(item),
                    // where the receiver is the collection and the argument is the searched value.
                    if (m.Object != null && typeof(IEnumerable).IsAssignableFrom(m.Method.DeclaringType!))
                    {
                        return VisitEnumerableContainsMethodCall(m.Object, m.Arguments[0]);
                    }
                    break;
            }
            return base.VisitMethodCall(m);
        }

        /// <summary>
        /// Only the two-argument extension Enumerable.Contains(source, value) is translated; every
        /// other Enumerable operator is rejected rather than passed through.
        /// </summary>
        protected Expression VisitEnumerableMethodCall(MethodCallExpression m)
        {
            if (m.Method.Name == "Contains" && m.Arguments.Count == 2)
            {
                return VisitEnumerableContainsMethodCall(m.Arguments[0], m.Arguments[1]);
            }

            throw new NotSupportedException(string.Format(
                "Enumerable.{0} method is not supported for GraphQL translation", m.Method.Name)
            );
        }

        /// <summary>
        /// Only the single-argument overloads map to pattern operators. Overloads taking a
        /// StringComparison have two arguments and fall through to the default handler.
        /// </summary>
        protected Expression VisitStringMethodCall(MethodCallExpression m)
        {
            switch (m.Method.Name)
            {
                case "Contains":
                    if (m.Arguments.Count == 1)
                        return VisitStringPatternCheck(m.Object!, m.Arguments[0], "contains");
                    break;
                case "StartsWith":
                    if (m.Arguments.Count == 1)
                        return VisitStringPatternCheck(m.Object!, m.Arguments[0], "startsWith");
                    break;
                case "EndsWith":
                    if (m.Arguments.Count == 1)
                        return VisitStringPatternCheck(m.Object!, m.Arguments[0], "endsWith");
                    break;
            }
            // Other string methods and longer overloads reach the default handler, where Equals is
            // still translated and everything else is left unchanged.
            return VisitDefaultMethodCall(m);
        }

        /// <summary>
        /// Static extension calls on field descriptors: Arguments[0] is the field and Arguments[1]
        /// the value. In goes to the multi-value path; every other name maps to one criteria type
        /// and accepts only a constant value.
        /// </summary>
        protected Expression VisitGraphQlFieldStringMethodCall(MethodCallExpression m)
        {
            // GraphQlField string extension methods are always static: object.Method(field, value)
            // arguments[0] = the GraphQlField/GraphQlTextSearchField instance
            // arguments[1] = the string value
            var fieldArgument = m.Arguments[0];
            var valueArgument = m.Arguments[1];

            // Extract field name from the GraphQlField
            var visitedField = Visit(fieldArgument);

            if (visitedField is not GraphQlFieldExpression graphQlField)
            {
                // Reached when the first argument did not become a field expression, for example
                // when it was a plain member.
                throw new NotSupportedException($"GraphQlField string method '{m.Method.Name}' requires a field and a constant value");
            }

            string fieldName = graphQlField.FieldName;
            bool isComputedField = graphQlField.IsComputed;

            // Handle In method specially - it uses params so has multiple values
            if (m.Method.Name == "In")
            {
                return VisitGraphQlFieldInMethodCall(fieldName, valueArgument, isComputedField);
            }

            // Handle single value operations for other methods
            var visitedValue = Visit(valueArgument);

            // The value must already be a constant after visiting, for example a captured local
            // folded by VisitMember. A value that still uses the query parameter ends in the
            // exception below.
            if (visitedValue is ConstantExpression valueExpr)
            {
                // The constant is turned into text with ToString(); only a null constant is
                // refused.
                string? value = valueExpr.Value?.ToString();
                if (value == null)
                {
                    throw new NotSupportedException($"String {m.Method.Name} operation must have a non-null value");
                }

                // FilterEquals yields an EqualsCriteria holding the string value. A method name
                // missing from this switch throws even though it reached this handler.
                IGraphQlCriteria criteria = m.Method.Name switch
                {
                    "Contains" => new ContainsCriteria(fieldName, value),
                    "StartsWith" => new StartsWithCriteria(fieldName, value),
                    "EndsWith" => new EndsWithCriteria(fieldName, value),
                    "Match" => new MatchCriteria(fieldName, value),
                    "FilterEquals" => new EqualsCriteria(fieldName, value),
                    "Like" => new LikeCriteria(fieldName, value),
                    _ => throw new NotSupportedException($"GraphQlField string method '{m.Method.Name}' is not supported for GraphQL translation")
                };

                return new GraphQLCriteriaExpression(TrackComputedCriteria(criteria, isComputedField));
            }

            throw new NotSupportedException($"GraphQlField string method '{m.Method.Name}' requires a field and a constant value");
        }

        /// <summary>
        /// Evaluates the In values on the client and builds one InCriteria, tracked when the field
        /// is computed. An empty or all-null array passes through and yields an InCriteria with an
        /// empty list.
        /// </summary>
        private Expression VisitGraphQlFieldInMethodCall(string fieldName, Expression valuesExpr, bool isComputedField)
        {
            // Check if expression references parameters before attempting evaluation
            var parameterFinder = new ParameterExpressionFinder();
            parameterFinder.Visit(valuesExpr);
            if (parameterFinder.FoundParameter)
            {
                throw new NotSupportedException(
                    "In() values must be constants or captured variables, not parameter references.");
            }

            // Extract the values - they should be evaluated client-side as a constant
            IEnumerable<string?> valuesEnumerable;
            try
            {
                // The lambda is typed IEnumerable<string?>. A string array is assignable to that
                // type, and a value of another type fails while the lambda is built, which is
                // rewrapped below.
                valuesEnumerable = Expression.Lambda<Func<IEnumerable<string?>>>(valuesExpr).Compile().Invoke();
            }
            catch (NotSupportedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NotSupportedException(
                    $"Failed to evaluate In() values. Values must be a constant or captured variable: {ex.Message}", ex);
            }

            // Checked outside the try block because a null result is not an exception and would
            // otherwise reach the Where call.
            if (valuesEnumerable == null)
            {
                throw new NotSupportedException("In() values cannot be null");
            }

            // Convert to list and filter out nulls and duplicates (matching ContainsAny pattern)
            var valuesList = valuesEnumerable.Where(v => v != null).Distinct().ToList();

            // Example: values "a", null, "a", "b" produce an InCriteria over ["a", "b"]. The
            // null-forgiving operator only silences nullability after the nulls have been dropped.
            return new GraphQLCriteriaExpression(TrackComputedCriteria(new InCriteria(fieldName, valuesList!), isComputedField));
        }

        /// <summary>
        /// Folds one side of a field comparison into a constant by compiling and invoking it,
        /// limited to new, member, call and unary nodes. Any failure, such as an expression that
        /// uses the query parameter and so cannot compile without it, returns null and lets the
        /// caller throw its own message.
        /// </summary>
        private static ConstantExpression? TryEvaluateToConstant(Expression expression)
        {
            if (expression is ConstantExpression constExpr)
                return constExpr;

            if (expression is not NewExpression
                && expression is not MemberExpression
                && expression is not MethodCallExpression
                && expression is not UnaryExpression)
                return null;

            try
            {
                var lambda = Expression.Lambda(expression);
                var value = lambda.Compile().DynamicInvoke();
                // The constant keeps the expression's static type rather than the runtime value's
                // type, so a value from an int? expression stays typed int?.
                return Expression.Constant(value, expression.Type);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Convert nodes are passed through to their operand, except a full-text search value,
        /// which becomes a FullTextCriteria copying query, operator, boost and highlight tag. Not
        /// wraps only an already translated criteria; any other unary node goes to the base
        /// visitor.
        /// </summary>
        protected override Expression VisitUnary(UnaryExpression node)
        {
            switch (node.NodeType)
            {
                case ExpressionType.Convert: // this allows to search fields like FullTextSearch<T> instead of just FullTextSearch.
                    {
                        // Visiting through the conversion removes casts and nullable lifting, so
                        // for x.Id == 5 on an int? field the 5 reaches VisitEquals as a plain
                        // constant.
                        var mappedExpression = Visit(node.Operand);
                        // If the operand is a field of type FullTextSearch, wrap it in a FullTextCriteria
                        if (mappedExpression is FullTextSearchExpression searchExpression)
                        {
                            return new GraphQLCriteriaExpression(new FullTextCriteria(
                                searchExpression.Criteria.Query,
                                searchExpression.Criteria.SearchOperator,
                                searchExpression.Criteria.Boost,
                                searchExpression.Criteria.HighlightTag));
                        }

                        return mappedExpression;
                    }
                case ExpressionType.Not:
                    {
                        var operand = Visit(node.Operand);
                        if (operand is GraphQLCriteriaExpression criteriaExpression)
                        {
                            // Wraps the single inner criteria, so !Synonym(...) becomes a
                            // NotCriteria around the SynonymCriteria.
                            return new GraphQLCriteriaExpression(new NotCriteria(criteriaExpression.Criteria));
                        }
                    }
                    break;
            }
            return base.VisitUnary(node);
        }

        /// <summary>
        /// Resolution order: computed-field paths, then members rooted in the query parameter, then
        /// DateTime values, then static members, then members of captured constants. A bool member
        /// becomes an equals-true criteria at once so that x.Flag works as a whole condition; other
        /// parameter members are returned for the comparison handlers to map.
        /// </summary>
        protected override Expression VisitMember(MemberExpression node)
        {
            string? computedFieldPath = ComputedFieldPathBuilder.TryGetComputedFieldPath(node);
            if (computedFieldPath != null)
            {
                ValidateComputedFieldIfRegistered(computedFieldPath);
                string fieldName = MapComputedFieldName(computedFieldPath);
                // Computed bool fields become tracked equals-true criteria. A later (field ==
                // false) is rebuilt by VisitEquals' bool branch, which keeps the computed flag
                // because this instance is in the set.
                if (node.Type == typeof(bool) || Nullable.GetUnderlyingType(node.Type) == typeof(bool))
                {
                    return new GraphQLCriteriaExpression(TrackComputedCriteria(new EqualsCriteria(fieldName, true)));
                }
                return new GraphQlFieldExpression(fieldName, node.Type, isComputed: true);
            }

            if (IsParameterExpression(node))
            {
                // Handle boolean member expressions directly (e.g., .Where(x => x.IsReadOnly))
                if (node.Type == typeof(bool) || Nullable.GetUnderlyingType(node.Type) == typeof(bool))
                {
                    // The name is mapped here because the result is a finished criteria that no
                    // comparison handler will map later.
                    string fieldName = _sourceType != null
                        ? _mapping.GetFieldName(_sourceType, node)
                        : node.Member.Name;

                    // For boolean value types, create an equals true expression
                    return new GraphQLCriteriaExpression(new EqualsCriteria(fieldName, true));
                }

                // Returned unmapped so that VisitEquals, VisitNotEqual and VisitRange can pair it
                // with a constant and map its name there.
                return node;
            }

            // Handle DateTime static properties specifically (not as general static constants)
            if (node.Type == typeof(DateTime))
            {
                // Checked before the static-member branch so that DateTime.Now, UtcNow and Today
                // are evaluated. As properties, they would otherwise be refused by the
                // static-member rule.
                return VisitDateTimeMember(node);
            }

            // For non-DateTime static members, handle them as constants
            if (node.Expression == null)
            {
                var memberInfo = node.Member;
                if (memberInfo is FieldInfo or PropertyInfo)
                {
                    // Static members outside DateTime are folded to constants, but
                    // CreateConstantFromStaticMember accepts only const or static readonly fields
                    // and string.Empty.
                    return CreateConstantFromStaticMember(node.Member, node.Type);
                }

                // For truly unsupported static members, throw an exception
                var memberName = $"{node.Member.DeclaringType?.FullName}.{node.Member.Name}";
                throw new NotSupportedException($"Static member '{memberName}' is not supported for GraphQL translation.");
            }

            switch (node.Expression?.NodeType)
            {
                case ExpressionType.MemberAccess:
                    // A member reached through another member is returned as is, without visiting
                    // or evaluating the inner member.
                    return node;
                case ExpressionType.Constant:
                    // Handle GraphQlField constant objects before trying to get the value
                    var constExpr = (ConstantExpression)node.Expression;
                    // Captured locals compile to fields on a closure constant, so their value is
                    // read here by reflection. Example: for a captured string s in x.Name == s,
                    // this branch returns a constant holding s.
                    var container = constExpr.Value;
                    var member = node.Member;

                    object? value = member switch {
                        FieldInfo fieldInfo => fieldInfo.GetValue(container),
                        PropertyInfo propertyInfo => propertyInfo.GetValue(container),
                        _ => null
                    };

                    // Check if this is a FullTextSearch object
                    if (value != null && value.GetType() == typeof(FullTextSearch))
                    {
                        return new FullTextSearchExpression((FullTextSearch)value);
                    }

                    // Check if this is a GraphQlField object
                    if (value != null && GraphQlFieldExpression.IsGraphQlField(value.GetType()))
                    {
                        // Captured field descriptors are resolved here, matching the VisitConstant
                        // case for descriptors placed directly in the tree.
                        var fieldName = GraphQlFieldExpression.GetFieldName(value);
                        var fieldType = GraphQlFieldExpression.GetFieldType(value);
                        return new GraphQlFieldExpression(fieldName, fieldType);
                    }

                    // Handle field access (e.g., graphqlField.FieldName)
                    if (member is FieldInfo field)
                    {
                        if (node.Expression is ConstantExpression constantExpression)
                        {
                            // The constant takes the member's declared type, so a captured string
                            // that is null stays typed string for the comparison handlers.
                            return Expression.Constant(field.GetValue(constantExpression.Value), node.Type);
                        }
                    }
                    if (member is PropertyInfo property)
                    {
                        if (node.Expression is ConstantExpression constExpression)
                        {
                            return Expression.Constant(property.GetValue(constExpression.Value), node.Type);
                        }
                    }
                    // Reached only when the member is neither a field nor a property.
                    throw new NotSupportedException(
                        $"Unable to find constant value in VisitMember for expression type {node.Expression?.NodeType}");
                case ExpressionType.Parameter:
                    return node;
            }

            string qualifiedMemberName = node.Member.Name;
            if (node.Member.DeclaringType != null)
            {
                qualifiedMemberName = $"{node.Member.DeclaringType.Name}.{node.Member.Name}";
            }

            // Other owners, such as a method call result or a conversion, are rejected with the
            // member's declaring type in the message.
            throw new NotSupportedException(
                $"{qualifiedMemberName} is of unsupported type {node.Expression?.NodeType}"
            );
        }

        /// <summary>
        /// Logical Or/And, including the non-short-circuit forms, become OR/AND criteria.
        /// Comparisons visit both operands before their handler runs, and arithmetic or any other
        /// node type is rejected.
        /// </summary>
        protected override Expression VisitBinary(BinaryExpression node)
        {
            switch (node.NodeType)
            {
                case ExpressionType.Or:
                case ExpressionType.OrElse:
                    return VisitOrElse(node);
                case ExpressionType.And:
                case ExpressionType.AndAlso:
                    return VisitAndAlso(node);
                case ExpressionType.Equal:
                    // By the time VisitEquals runs, a captured local on either side is already a
                    // ConstantExpression and a descriptor is already a GraphQlFieldExpression.
                    return VisitEquals(Visit(node.Left), Visit(node.Right));
                case ExpressionType.NotEqual:
                    return VisitNotEqual(Visit(node.Left), Visit(node.Right));
                case ExpressionType.GreaterThan:
                    // Each range operator is passed by its GraphQL name, and VisitRange mirrors it
                    // when the constant is on the left.
                    return VisitRange("gt", Visit(node.Left), Visit(node.Right));
                case ExpressionType.GreaterThanOrEqual:
                    return VisitRange("gte", Visit(node.Left), Visit(node.Right));
                case ExpressionType.LessThan:
                    return VisitRange("lt", Visit(node.Left), Visit(node.Right));
                case ExpressionType.LessThanOrEqual:
                    return VisitRange("lte", Visit(node.Left), Visit(node.Right));
            }

            throw new NotSupportedException(
                string.Format("Binary expression '{0}' is not supported for GraphQL translation", node.NodeType)
            );
        }

        /// <summary>
        /// Builds contains, startsWith or endsWith criteria from source.Method(match). A
        /// computed-field source is handled first, with registration and indexing checks. Otherwise
        /// the source must be a plain member, and when a source type is known, its configured
        /// indexing type must allow the operation.
        /// </summary>
        private Expression VisitStringPatternCheck(Expression source, Expression match, string operation)
        {
            // Only the pattern is visited, so a captured variable folds to a constant while the
            // source keeps its member path for mapping.
            var visitedMatch = Visit(match);

            if (visitedMatch is ConstantExpression matchExpr)
            {
                var ceSource = ComputedFieldPathBuilder.TryGetComputedFieldPath(source);
                if (ceSource != null)
                {
                    ValidateComputedFieldIfRegistered(ceSource);
                    ValidateComputedFieldPatternOperation(ceSource, operation);
                    if (matchExpr.Value == null)
                    {
                        // A null pattern is an argument error rather than a missing-value check,
                        // and it is raised before any criteria is built.
                        throw new ArgumentNullException(nameof(match), $"String.{GetStringMethodName(operation)} does not accept a null value.");
                    }
                    var ceValue = matchExpr.Value.ToString() ?? throw new NotSupportedException(
                        $"String {operation} operation must resolve to a constant string value");
                    var ceFieldName = ExpressionHelper.ExpandComplexFieldName(MapComputedFieldName(ceSource), source);

                    IGraphQlCriteria ceCriteria = operation switch
                    {
                        "contains" => new ContainsCriteria(ceFieldName, ceValue),
                        "startsWith" => new StartsWithCriteria(ceFieldName, ceValue),
                        "endsWith" => new EndsWithCriteria(ceFieldName, ceValue),
                        _ => throw new NotSupportedException($"String operation '{operation}' is not supported")
                    };

                    return new GraphQLCriteriaExpression(TrackComputedCriteria(ceCriteria));
                }
            }

            if (source is MemberExpression memberExpr)
            {
                if (visitedMatch is ConstantExpression constExpr)
                {
                    if (constExpr.Value == null)
                    {
                        throw new ArgumentNullException(nameof(match), $"String.{GetStringMethodName(operation)} does not accept a null value.");
                    }
                    // Validate that the pattern matching operation is allowed for the configured indexing type
                    if (_sourceType != null)
                    {
                        // The lookup uses only the last member's name, so for a nested path such
                        // as x.Address.City the indexing type is looked up for City.
                        var propertyName = memberExpr.Member.Name;
                        var indexingType = ExpressionHelper.LookupConfiguredIndexingType(_sourceType, propertyName, _mapping);

                        ExpressionHelper.ValidatePatternMatchingOperation(_sourceType, memberExpr, GetStringMethodName(operation), indexingType);
                    }

                    string fieldName = _mapping.GetFieldName(_sourceType, memberExpr);
                    var value = constExpr.Value.ToString() ?? throw new NotSupportedException(
                        $"String {operation} operation must resolve to a constant string value");

                    IGraphQlCriteria criteria = operation switch
                    {
                        "contains" => new ContainsCriteria(fieldName, value),
                        "startsWith" => new StartsWithCriteria(fieldName, value),
                        "endsWith" => new EndsWithCriteria(fieldName, value),
                        _ => throw new NotSupportedException($"String operation '{operation}' is not supported")
                    };

                    return new GraphQLCriteriaExpression(criteria);
                }
            }

            throw new NotSupportedException(
                string.Format("String {0} operation must be between a member and a constant", operation)
            );
        }

        /// <summary>
        /// This method assumes expression contains a constant (values) and a member (which accepts values), but can be in either positions.
        /// </summary>
        private Expression VisitEnumerableContainsMethodCall(Expression source, Expression match)
        {
            // Two shapes are handled. A captured collection containing a query member
            // (values.Contains(x.Field)) becomes an InCriteria over the collection's distinct
            // non-null items. A query member containing a constant (x.Tags.Contains("a")) becomes
            // an InCriteria with that single value.
            var visitedMatch = Visit(match);
            if (source is MemberExpression memberExpr)
            {
                if (match is MemberExpression matchMember && IsParameterExpression(matchMember))
                {
                    var fieldName = _mapping.GetFieldName(_sourceType, matchMember);
                    // Visiting the collection's owner folds a closure to its constant, whose field
                    // or property is then read to get the collection as it is at translation time.
                    if (Visit(memberExpr.Expression) is ConstantExpression constExpr)
                    {
                        var container = constExpr.Value;
                        var collection = memberExpr.Member switch
                        {
                            FieldInfo field => field.GetValue(container) as IEnumerable,
                            PropertyInfo property => property.GetValue(container) as IEnumerable,
                            _ => null
                        };

                        if (collection != null)
                        {
                            // Example: a captured array ["a", null, "a", "b"] yields an InCriteria
                            // over ["a", "b"].
                            var containsValues = collection.Cast<object?>().Where(v => v != null).Distinct().ToList();
                            return new GraphQLCriteriaExpression(new InCriteria(fieldName, containsValues!));
                        }
                    }

                    // Reached when the owner does not fold to a constant or the member's value is
                    // not IEnumerable.
                    throw new NotSupportedException("Contains source must be an enumerable");
                }
            }

            if (source is MemberExpression sourceMember)
            {
                if (visitedMatch is ConstantExpression constantExpr)
                {
                    var fieldName = _mapping.GetFieldName(_sourceType, sourceMember);
                    // The single constant is wrapped in a one-element array, so
                    // x.Tags.Contains("a") becomes an InCriteria over ["a"]; a null constant gives
                    // an array holding one null.
                    return new GraphQLCriteriaExpression(new InCriteria(fieldName, new object[] { constantExpr.Value! }));
                }
            }

            throw new NotSupportedException("Contains operation must be between a constant collection and a member, or vice versa");
        }

        /// <summary>
        /// Both sides must become criteria through CombineExpressions. Nested chains are not
        /// flattened here, so a &amp;&amp; b &amp;&amp; c gives an AndCriteria whose first item is
        /// the criteria returned for a &amp;&amp; b.
        /// </summary>
        private Expression VisitAndAlso(BinaryExpression b)
        {
            var items = CombineExpressions(b.Left, b.Right)
                .Select(f => f.Criteria)
                .ToArray();

            return new GraphQLCriteriaExpression(new AndCriteria(items));
        }

        /// <summary>
        /// A side that does not become a criteria, such as an untranslated method call or a bare
        /// non-bool member, makes CombineExpressions throw.
        /// </summary>
        private Expression VisitOrElse(BinaryExpression b)
        {
            var items = CombineExpressions(b.Left, b.Right)
                .Select(f => f.Criteria)
                .ToArray();

            return new GraphQLCriteriaExpression(new OrCriteria(items));
        }

        /// <summary>
        /// Tries these cases in order: a member against a constant, a field expression against a
        /// foldable value, a full-text search compared with true, and an already built equals
        /// criteria compared with a bool or with null. A comparison with null becomes a not-exists
        /// check instead of an equality.
        /// </summary>
        private Expression VisitEquals(Expression left, Expression right)
        {
            // validate that one of expression is constant expression

            var memberConstPair = ConstantMemberPair.Create(left, right);
            if (memberConstPair != null)
            {
                string fieldName = _sourceType != null
                    ? _mapping.GetFieldName(_sourceType, memberConstPair.MemberExpression)
                    : memberConstPair.MemberExpression.Member.Name;

                // x.Name == null asks whether the field is absent, so it becomes
                // ExistCriteria(name, false) rather than an equality with null.
                if (memberConstPair.ConstantExpression.Value == null)
                {
                    return new GraphQLCriteriaExpression(new ExistCriteria(fieldName, false));
                }

                return new GraphQLCriteriaExpression(
                    new EqualsCriteria(fieldName, memberConstPair.ConstantExpression.Value));
            }

            // Handle context.Field().Equals("value") pattern - field expression against constant
            string? equalsFieldName = null;
            ConstantExpression? equalsValue = null;
            bool equalsIsComputed = false;

            // The other side must fold to a constant through TryEvaluateToConstant; otherwise the
            // comparison throws rather than trying the later cases.
            if (left is GraphQlFieldExpression leftField)
            {
                equalsFieldName = leftField.FieldName;
                equalsIsComputed = leftField.IsComputed;
                equalsValue = TryEvaluateToConstant(right)
                    ?? throw new NotSupportedException($"Computed field '{equalsFieldName}' equality comparison requires a constant right-hand side");
            }
            else if (right is GraphQlFieldExpression rightField)
            {
                equalsFieldName = rightField.FieldName;
                equalsIsComputed = rightField.IsComputed;
                equalsValue = TryEvaluateToConstant(left)
                    ?? throw new NotSupportedException($"Computed field '{equalsFieldName}' equality comparison requires a constant left-hand side");
            }

            if (equalsFieldName != null)
            {
                if (equalsValue!.Value == null)
                {
                    // Null compared with a field expression becomes a not-exists check that keeps
                    // the field's computed flag.
                    return new GraphQLCriteriaExpression(TrackComputedCriteria(new ExistCriteria(equalsFieldName, false), equalsIsComputed));
                }

                return new GraphQLCriteriaExpression(TrackComputedCriteria(new EqualsCriteria(equalsFieldName, equalsValue.Value), equalsIsComputed));
            }

            var visitedLeft = left;
            var visitedRight = right;

            // Handle FullTextSearch special cases BEFORE checking for constant-only expressions
            // This is critical because we must validate the operator/value combination
            if (visitedLeft is FullTextSearchExpression ftsLeft && visitedRight is ConstantExpression fullTextExpressionRight)
            {
                // Only a comparison with true turns the search into a criteria. Comparing with
                // false or with a non-bool constant falls through to the final exception.
                if (fullTextExpressionRight.Value is bool boolValue && boolValue)
                    return new GraphQLCriteriaExpression(ftsLeft.Criteria);
            }

            if (visitedRight is FullTextSearchExpression ftsRight && visitedLeft is ConstantExpression fullTextConstLeft)
            {
                if (fullTextConstLeft.Value is bool boolValue && boolValue)
                    return new GraphQLCriteriaExpression(ftsRight.Criteria);
            }

            // Handle logical operators (AND, OR, NOT) by detecting GraphQLCriteriaExpression on either side
            if (visitedLeft is GraphQLCriteriaExpression leftCriteria &&
                leftCriteria.Criteria is EqualsCriteria leftEquals &&
                visitedRight is ConstantExpression rightBoolConst &&
                rightBoolConst.Value is bool rightBool)
            {
                // Handle (criteria == true) or (criteria == false)
                return new GraphQLCriteriaExpression(TrackComputedCriteria(new EqualsCriteria(leftEquals.Field, rightBool), _computedFieldCriteria.Contains(leftCriteria.Criteria)));
            }

            // A bool member was already turned into EqualsCriteria(field, true), so these branches
            // rebuild it with the compared bool. For example, x.IsHidden == false becomes
            // EqualsCriteria on that field with false. The computed flag is copied by checking
            // whether the original instance was tracked.
            if (visitedRight is GraphQLCriteriaExpression rightCriteria &&
                rightCriteria.Criteria is EqualsCriteria rightEquals &&
                visitedLeft is ConstantExpression leftBoolConst &&
                leftBoolConst.Value is bool leftBool)
            {
                // Handle (true == criteria) or (false == criteria)
                return new GraphQLCriteriaExpression(TrackComputedCriteria(new EqualsCriteria(rightEquals.Field, leftBool), _computedFieldCriteria.Contains(rightCriteria.Criteria)));
            }

            // Handle null checks on expressions: (expr == null) or (null == expr)
            if (visitedLeft is GraphQLCriteriaExpression nullCheckedLeft &&
                nullCheckedLeft.Criteria is EqualsCriteria nullCheckedLeftEquals &&
                visitedRight is ConstantExpression rightNullConst &&
                rightNullConst.Value == null)
            {
                // Handle (criteria == null)
                return new GraphQLCriteriaExpression(TrackComputedCriteria(new ExistCriteria(nullCheckedLeftEquals.Field, false), _computedFieldCriteria.Contains(nullCheckedLeft.Criteria)));
            }

            // An earlier equals criteria compared with null becomes a not-exists check on its
            // field, for example x.Flag == null on a bool? member.
            if (visitedRight is GraphQLCriteriaExpression nullCheckedRight &&
                nullCheckedRight.Criteria is EqualsCriteria nullCheckedRightEquals &&
                visitedLeft is ConstantExpression leftNullConst &&
                leftNullConst.Value == null)
            {
                // Handle (null == criteria)
                return new GraphQLCriteriaExpression(TrackComputedCriteria(new ExistCriteria(nullCheckedRightEquals.Field, false), _computedFieldCriteria.Contains(nullCheckedRight.Criteria)));
            }

            throw new NotSupportedException(string.Format("Equality must be between a member/field and a constant"));
        }

        /// <summary>
        /// Follows VisitEquals without the full-text branch. A member or field against a constant
        /// gives NotEqualsCriteria, and against null gives ExistCriteria(field, true), so x.Name !=
        /// null means the field exists.
        /// </summary>
        private Expression VisitNotEqual(Expression left, Expression right)
        {
            // Equality between constant and field/literal of any type
            var memberConstPair = ConstantMemberPair.Create(left, right);
            if (memberConstPair != null)
            {
                string fieldName = _sourceType != null
                    ? _mapping.GetFieldName(_sourceType, memberConstPair.MemberExpression)
                    : memberConstPair.MemberExpression.Member.Name;

                if (memberConstPair.ConstantExpression.Value == null)
                {
                    return new GraphQLCriteriaExpression(new ExistCriteria(fieldName, true));
                }

                return new GraphQLCriteriaExpression(
                    new NotEqualsCriteria(fieldName, memberConstPair.ConstantExpression.Value));
            }

            // Handle context.Field() != "value" pattern - field expression against constant
            string? notEqualsFieldName = null;
            ConstantExpression? notEqualsValue = null;
            bool notEqualsIsComputed = false;

            if (left is GraphQlFieldExpression leftField)
            {
                notEqualsFieldName = leftField.FieldName;
                notEqualsIsComputed = leftField.IsComputed;
                notEqualsValue = TryEvaluateToConstant(right)
                    ?? throw new NotSupportedException($"Computed field '{notEqualsFieldName}' not-equal comparison requires a constant right-hand side");
            }
            else if (right is GraphQlFieldExpression rightField)
            {
                notEqualsFieldName = rightField.FieldName;
                notEqualsIsComputed = rightField.IsComputed;
                notEqualsValue = TryEvaluateToConstant(left)
                    ?? throw new NotSupportedException($"Computed field '{notEqualsFieldName}' not-equal comparison requires a constant left-hand side");
            }

            if (notEqualsFieldName != null)
            {
                if (notEqualsValue!.Value == null)
                {
                    // A field expression compared with null becomes an exists check and keeps its
                    // computed flag.
                    return new GraphQLCriteriaExpression(TrackComputedCriteria(new ExistCriteria(notEqualsFieldName, true), notEqualsIsComputed));
                }

                return new GraphQLCriteriaExpression(TrackComputedCriteria(new NotEqualsCriteria(notEqualsFieldName, notEqualsValue.Value), notEqualsIsComputed));
            }

            // Handle logical operators (AND, OR, NOT) by detecting GraphQLCriteriaExpression on either side
            if (left is GraphQLCriteriaExpression leftCriteriaNEQ &&
                leftCriteriaNEQ.Criteria is EqualsCriteria leftEqualsNEQ &&
                right is ConstantExpression rightBoolConstNEQ &&
                rightBoolConstNEQ.Value is bool rightBool)
            {
                // (criteria != true) or (criteria != false)
                return new GraphQLCriteriaExpression(TrackComputedCriteria(new NotEqualsCriteria(leftEqualsNEQ.Field, rightBool), _computedFieldCriteria.Contains(leftCriteriaNEQ.Criteria)));
            }

            // For a bool member, true != x.Flag becomes NotEqualsCriteria on the flag's field with
            // true, reusing the field name from the EqualsCriteria that VisitMember built.
            if (right is GraphQLCriteriaExpression rightCriteria &&
                rightCriteria.Criteria is EqualsCriteria rightEqualsNEQ &&
                left is ConstantExpression leftBoolConstNEQ &&
                leftBoolConstNEQ.Value is bool leftBool)
            {
                // (true != criteria) or (false != criteria)
                return new GraphQLCriteriaExpression(TrackComputedCriteria(new NotEqualsCriteria(rightEqualsNEQ.Field, leftBool), _computedFieldCriteria.Contains(rightCriteria.Criteria)));
            }

            // Pattern: (criteria != null) -> exists criteria
            if (left is GraphQLCriteriaExpression leftCriteriaNull &&
                leftCriteriaNull.Criteria is EqualsCriteria leftEqualsNull &&
                right is ConstantExpression rightNullConstNEQ &&
                rightNullConstNEQ.Value == null)
            {
                // (criteria != null) -> EXISTS
                return new GraphQLCriteriaExpression(TrackComputedCriteria(new ExistCriteria(leftEqualsNull.Field, true), _computedFieldCriteria.Contains(leftCriteriaNull.Criteria)));
            }

            // null != x.Flag on a bool? member becomes an exists check on the field taken from the
            // equals criteria.
            if (right is GraphQLCriteriaExpression rightCriteriaNull &&
                rightCriteriaNull.Criteria is EqualsCriteria rightEqualsNull &&
                left is ConstantExpression leftNullConstNEQ &&
                leftNullConstNEQ.Value == null)
            {
                // (null != criteria) -> EXISTS
                return new GraphQLCriteriaExpression(TrackComputedCriteria(new ExistCriteria(rightEqualsNull.Field, true), _computedFieldCriteria.Contains(rightCriteriaNull.Criteria)));
            }

            throw new NotSupportedException(string.Format("Not-equal expression must be between a member/field and a constant"));
        }

        /// <summary>
        /// Builds a RangeCriteria with gt, gte, lt or lte. When the constant is written on the left
        /// the operator is mirrored so the criteria always reads field, operator, value: 5 &lt;
        /// x.Age becomes RangeCriteria(age, "gt", 5).
        /// </summary>
        private Expression VisitRange(string graphqlOperator, Expression left, Expression right)
        {
            bool isConstLeft = left is ConstantExpression;
            var memberConstPair = ConstantMemberPair.Create(left, right);
            if (memberConstPair != null)
            {
                if (isConstLeft)
                {
                    // Map operator if left is constant
                    graphqlOperator = graphqlOperator switch
                    {
                        "gt" => "lt",
                        "gte" => "lte",
                        "lt" => "gt",
                        "lte" => "gte",
                        _ => graphqlOperator
                    };
                }

                string fieldName = _sourceType != null
                    ? _mapping.GetFieldName(_sourceType, memberConstPair.MemberExpression)
                    : memberConstPair.MemberExpression.Member.Name;

                // The constant's value is passed as is, so a DateTime.Now folded by
                // VisitDateTimeMember arrives here as a fixed instant.
                return new GraphQLCriteriaExpression(new RangeCriteria(fieldName, graphqlOperator,
                            memberConstPair.ConstantExpression.Value));
            }

            // Handle computed/context field range: context.Field() > constant
            string? rangeFieldName = null;
            ConstantExpression? rangeValue = null;
            bool rangeIsComputed = false;
            // Set to true only in the branch where the field expression is the right operand. When
            // true, the operator below is mirrored just as for isConstLeft.
            bool rangeFieldOnLeft = false;

            if (left is GraphQlFieldExpression leftRangeField)
            {
                rangeFieldName = leftRangeField.FieldName;
                rangeIsComputed = leftRangeField.IsComputed;
                rangeValue = TryEvaluateToConstant(right)
                    ?? throw new NotSupportedException($"Computed field '{rangeFieldName}' range comparison requires a constant right-hand side");
            }
            else if (right is GraphQlFieldExpression rightRangeField)
            {
                rangeFieldName = rightRangeField.FieldName;
                rangeIsComputed = rightRangeField.IsComputed;
                rangeValue = TryEvaluateToConstant(left)
                    ?? throw new NotSupportedException($"Computed field '{rangeFieldName}' range comparison requires a constant left-hand side");
                rangeFieldOnLeft = true;
            }

            if (rangeFieldName != null)
            {
                if (rangeFieldOnLeft)
                {
                    graphqlOperator = graphqlOperator switch
                    {
                        "gt" => "lt",
                        "gte" => "lte",
                        "lt" => "gt",
                        "lte" => "gte",
                        _ => graphqlOperator
                    };
                }
                // Example: 10 <= ctx.Score() arrives as lte with the field on the right and
                // becomes a RangeCriteria on the score field with gte and 10.
                return new GraphQLCriteriaExpression(TrackComputedCriteria(new RangeCriteria(rangeFieldName, graphqlOperator, rangeValue!.Value), rangeIsComputed));
            }

            throw new NotSupportedException("Range comparison must test a constant against a member/field");
        }

        /// <summary>
        /// Folds DateTime-typed members to constants. Now, UtcNow and Today are read while the
        /// expression is translated, so the query holds that instant rather than a value computed
        /// when the query runs. Other static DateTime fields, such as MinValue, go through
        /// static-field folding, and instance members are read from a constant owner.
        /// </summary>
        private Expression VisitDateTimeMember(MemberExpression node)
        {
            var memberName = node.Member.Name;

            // Handle DateTime static properties - convert directly to constant values
            if (node.Type == typeof(DateTime))
            {
                if (node.Expression == null)
                {
                    // This is a static member access
                    switch (memberName)
                    {
                        case "Now":
                            // Read at translation time, so translating the same expression twice
                            // gives two different instants.
                            return Expression.Constant(DateTime.Now);
                        case "UtcNow":
                            return Expression.Constant(DateTime.UtcNow);
                        case "Today":
                            return Expression.Constant(DateTime.Today);
                        default:
                            if (node.Member is FieldInfo)
                            {
                                return CreateConstantFromStaticMember(node.Member, node.Type);
                            }

                            break;
                    }
                }

                // Handle instance DateTime members by evaluating them on the constant
                if (node.Member is FieldInfo dateField)
                {
                    if (node.Expression is ConstantExpression constantExpression)
                    {
                        // Only owners that are already constants are read. A DateTime member
                        // reached through a longer chain has a member-access owner and falls
                        // through to the exception below.
                        return Expression.Constant(dateField.GetValue(constantExpression.Value));
                    }
                }

                if (node.Member is PropertyInfo dateProperty)
                {
                    if (node.Expression is ConstantExpression constantExpression)
                    {
                        return Expression.Constant(dateProperty.GetValue(constantExpression.Value));
                    }
                }
            }

            throw new NotSupportedException($"DateTime member '{memberName}' is not supported for GraphQL translation");
        }

        /// <summary>
        /// Maps internal operation names to string method names for error messages.
        /// </summary>
        private static string GetStringMethodName(string operation) => operation switch
        {
            "contains" => "Contains",
            "startsWith" => "StartsWith",
            "endsWith" => "EndsWith",
            _ => operation
        };

        /// <summary>
        /// Creates a constant expression from a static member (field or property).
        /// This is client-side constant folding - the static value is evaluated at query build time.
        /// </summary>
        private static Expression CreateConstantFromStaticMember(MemberInfo member, Type type)
        {
            // Static property access is limited to the zero-argument getter of string.Empty; every
            // other static property fails this check and is reported as unsupported.
            static bool IsSupportedStaticProperty(PropertyInfo propertyInfo)
            {
                var getter = propertyInfo.GetGetMethod();
                return getter is not null
                    && getter.IsStatic
                    && getter.GetParameters().Length == 0
                    && propertyInfo.DeclaringType == typeof(string)
                    && propertyInfo.Name == nameof(string.Empty)
                    && propertyInfo.PropertyType == typeof(string);
            }

            try
            {
                switch (member)
                {
                    // const fields (IsLiteral) and static readonly fields (IsInitOnly) are read
                    // with a null target. Mutable static fields match neither flag and are
                    // refused.
                    case FieldInfo { IsStatic: true, IsLiteral: var isLiteral, IsInitOnly: var isInitOnly } fieldInfo
                        when isLiteral || isInitOnly:
                        var fieldValue = fieldInfo.GetValue(null);
                        return Expression.Constant(fieldValue, type);

                    case PropertyInfo propertyInfo when IsSupportedStaticProperty(propertyInfo):
                        // Whitelist only the zero-arg string.Empty accessor exposed through PropertyInfo.
                        var propertyValue = propertyInfo.GetValue(null);
                        return Expression.Constant(propertyValue, type);
                }

                var memberName = $"{member.DeclaringType?.FullName}.{member.Name}";
                throw new NotSupportedException(
                    $"Unsupported static member '{memberName}'. " +
                    "Only static fields and string.Empty are supported.");
            }
            catch (Exception ex) when (ex is TargetInvocationException or MethodAccessException or TargetException or ArgumentException)
            {
                // Reflection failures while reading the value are rewrapped as
                // NotSupportedException. The unsupported-member exception thrown above does not
                // match the filter and passes through unchanged.
                var memberName = member.DeclaringType?.FullName + "." + member.Name;
                throw new NotSupportedException(
                    $"Failed to evaluate static member '{memberName}' for GraphQL translation.", ex);
            }
        }

        private static bool IsSynonymSupportedCriteria(IGraphQlCriteria criteria)
        {
            return Implementation.Request.Criteria.SynonymCriteria.IsSupportedCriteria(criteria);
        }

        /// <summary>
        /// Checks if an expression is a parameter or a member chain rooted in a parameter (e.g., x.Field).
        /// </summary>
        private bool IsParameterExpression(Expression expression)
        {
            // Walks nested member accesses back to their owner. A static member (null owner) or a
            // non-member owner such as a constant or a call ends the walk with false, so
            // x.Address.City gives true and a captured closure field gives false.
            if (expression.NodeType == ExpressionType.Parameter)
            {
                return true;
            }

            if (expression is MemberExpression { Expression: { } innerExpr })
            {
                return IsParameterExpression(innerExpr);
            }

            return false;
        }

        private string MapComputedFieldName(string computedFieldPath)
        {
            if (_sourceType == null)
            {
                // Without a source type, the computed path is used verbatim as the GraphQL field
                // name.
                return computedFieldPath;
            }

            return _mapping.GetComputedFieldName(_sourceType, computedFieldPath);
        }

        private T TrackComputedCriteria<T>(T criteria) where T : IGraphQlCriteria
        {
            // The set compares by reference, so adding the same instance twice has no effect and
            // equal-valued criteria from non-computed fields are never counted.
            _computedFieldCriteria.Add(criteria);
            return criteria;
        }

        private T TrackComputedCriteria<T>(T criteria, bool isComputed) where T : IGraphQlCriteria
        {
            return isComputed ? TrackComputedCriteria(criteria) : criteria;
        }

        /// <summary>
        /// Marks a derived criteria as computed exactly when the source criteria instance is
        /// already tracked.
        /// </summary>
        private T InheritComputedOrigin<T>(T criteria, IGraphQlCriteria source) where T : IGraphQlCriteria
        {
            return TrackComputedCriteria(criteria, _computedFieldCriteria.Contains(source));
        }

        /// <summary>
        /// Both checks are skipped when there is no source type, so computed fields are accepted
        /// without validation in that mode. The registration check runs before
        /// WhereClauseValidator.ValidateSingleField.
        /// </summary>
        private void ValidateComputedFieldIfRegistered(string computedFieldPath)
        {
            if (_sourceType == null)
            {
                return;
            }

            ThrowIfUnregisteredComputedField(computedFieldPath, _sourceType, _mapping);

            WhereClauseValidator.ValidateSingleField(computedFieldPath, _sourceType, _mapping);
        }

        /// <summary>
        /// Throws <see cref="NotSupportedException"/> if <paramref name="computedFieldPath"/> is not
        /// registered on <paramref name="sourceType"/>.
        /// A computed field is considered registered if the full path or its root segment (the part before
        /// the first '.') is mapped, or if a mapping extends the root segment with '.' and further segments.
        /// </summary>
        internal static void ThrowIfUnregisteredComputedField(
            string computedFieldPath,
            Type sourceType,
            Linq.Mapping.IFieldMapping fieldMapping)
        {
            var resolved = fieldMapping.FindConfigurationForType(sourceType);
            if (resolved == null)
            {
                // With no configuration for the type there is nothing to check against, so the
                // path is accepted.
                return; // No config for this type — cannot validate, allow through
            }

            int dotIdx = computedFieldPath.IndexOf('.');
            // root is the first path segment: for "Price.Amount" it is "Price", and for a path
            // without a dot it is the whole path.
            var root = dotIdx >= 0
                ? computedFieldPath.AsSpan(0, dotIdx)
                : computedFieldPath.AsSpan();

            // Build a span-friendly lookup view once so the segment scan does not allocate
            // a copy for every dictionary probe.
            var spanLookup = resolved.FieldMappingsByProperty.GetAlternateLookup<ReadOnlySpan<char>>();

            // Support either exact mappings or prefixed mappings that extend the requested root with '.'.
            if (spanLookup.ContainsKey(computedFieldPath.AsSpan()) || spanLookup.ContainsKey(root))
                return;

            // Fallback scan over all keys accepts a mapping that extends the root with a dot, for
            // example key "Price.Amount" registers root "Price". The prefix comparison ignores
            // case, and the length check keeps key[root.Length] inside the key.
            foreach (var key in resolved.FieldMappingsByProperty.Keys)
            {
                if (key.AsSpan().StartsWith(root, StringComparison.OrdinalIgnoreCase) &&
                    key.Length > root.Length &&
                    key[root.Length] == '.')
                    return;
            }

            // Only the root segment appears in the error and in the suggested registration call.
            var rootName = dotIdx >= 0 ? computedFieldPath[..dotIdx] : computedFieldPath;
            throw new NotSupportedException(
                $"Computed field '{rootName}' on type '{sourceType.Name}' is not registered. " +
                $"Register it with ForInstancesOf<{sourceType.Name}>().IncludeField(x => x.{rootName}()) " +
                $"before using it in query operations.");
        }

        /// <summary>
        /// Checks that a pattern operation fits the computed field's configured IndexingType. A
        /// missing configuration or unmapped path skips the check, and a mapping without an
        /// IndexingType is treated as the enum's default value.
        /// </summary>
        private void ValidateComputedFieldPatternOperation(string computedFieldPath, string operation)
        {
            if (_sourceType == null)
            {
                return;
            }

            var resolved = _mapping.FindConfigurationForType(_sourceType);
            if (resolved == null || !resolved.FieldMappingsByProperty.TryGetValue(computedFieldPath, out var mapping))
            {
                return;
            }

            IndexingType indexingType = mapping.IndexingType.GetValueOrDefault();

            // contains is allowed only for Searchable fields, endsWith is allowed for every
            // indexing type except Searchable, and startsWith passes for any indexing type.
            switch (operation)
            {
                case "contains":
                    if (indexingType == IndexingType.Searchable)
                    {
                        break;
                    }

                    throw new InvalidSearchFieldException(
                        $"Computed field '{computedFieldPath}' on type '{_sourceType.Name}' cannot be used with Contains(). " +
                        $"Contains() requires IndexingType.Searchable, but this field is registered with IndexingType.{indexingType}.",
                        computedFieldPath,
                        _sourceType);
                case "endsWith":
                    if (indexingType != IndexingType.Searchable)
                        break;

                    throw new InvalidSearchFieldException(
                        $"Computed field '{computedFieldPath}' on type '{_sourceType.Name}' cannot be used with EndsWith(). " +
                        $"EndsWith() requires IndexingType.Queryable, but this field is registered with IndexingType.Searchable.",
                        computedFieldPath,
                        _sourceType);
            }
        }

        /// <summary>
        /// Each operand is visited lazily as the sequence is enumerated. The callers call ToArray,
        /// so both sides are visited left to right, and the first operand that does not become a
        /// criteria throws.
        /// </summary>
        private IEnumerable<GraphQLCriteriaExpression> CombineExpressions(params Expression[] expressions)
        {
            foreach (var expr in expressions.Select(Visit))
            {
                if (expr is not GraphQLCriteriaExpression graphqlInput)
                {
                    throw new NotSupportedException("Unexpected expression type '" + expr?.GetType().Name + "'");
                }
                yield return graphqlInput;
            }
        }
    }
}
