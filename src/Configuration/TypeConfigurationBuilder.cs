/*
 * Fluent builder that writes field mappings and a schema type name into the one
 * GraphTypeConfiguration it was given, so every change lands in the caller's object. Each call
 * returns the builder for chaining. A property-selector lambda is turned into a dotted path string
 * that becomes the mapping key.
 */
using System.Linq.Expressions;
using EPiServer.DataAbstraction;

namespace Dalnonix.Graph.Cms.Query.Configuration
{
	internal class TypeConfigurationBuilder<T> : IGraphTypeConfigurationBuilder<T>
		where T : class
	{
		private readonly GraphTypeConfiguration _configuration;

		public TypeConfigurationBuilder(GraphTypeConfiguration configuration)
		{
			ArgumentNullException.ThrowIfNull(configuration);
			_configuration = configuration;
		}

		public IGraphTypeConfigurationBuilder<T> ConfigureField<TProperty>(
			Expression<Func<T, TProperty>> propertySelector,
			string graphFieldName,
			IndexingType? indexingType = null)
		{
			ArgumentNullException.ThrowIfNull(propertySelector);

			if (string.IsNullOrWhiteSpace(graphFieldName))
			{
				throw new ArgumentException("Graph field name cannot be null or whitespace.", nameof(graphFieldName));
			}

			string propertyPath = ExtractPropertyPath(propertySelector);

			// Matching is by exact path string, so configuring the same path twice keeps only the
			// last mapping. The replacement also moves to the end of FieldMappings.
			var existingMapping = _configuration.FieldMappings.FirstOrDefault(m => m.PropertyName == propertyPath);
			if (existingMapping != null)
			{
				_configuration.FieldMappings.Remove(existingMapping);
			}

			_configuration.FieldMappings.Add(new GraphFieldMapping(propertyPath, graphFieldName, indexingType));

			return this;
		}

		public IGraphTypeConfigurationBuilder<T> ObjectGraphName(string name)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				throw new ArgumentException("Object graph name cannot be null or whitespace.", nameof(name));
			}

			_configuration.ObjectGraphName = name;
			return this;
		}

		/// <summary>
		/// Computed-field calls are tried first; otherwise the member chain is walked outward-in.
		/// Example: x =&gt; x.Metadata.DisplayName inserts "DisplayName", then "Metadata" in front,
		/// stops at the parameter x and returns "Metadata.DisplayName".
		/// </summary>
		private static string ExtractPropertyPath(LambdaExpression expression)
		{
			// Check for computed field methods (method calls with [FromContent] parameters)
			if (ComputedFieldPathBuilder.TryGetComputedFieldPath(expression.Body) is { } computedPath)
			{
				return computedPath;
			}

			// Standard property path extraction
			var path = new List<string>();
			Expression? currentExpression = expression.Body;

			// Skip conversion expressions (e.g., for nullable types)
			if (currentExpression is UnaryExpression unaryExpression
				&& unaryExpression.NodeType == ExpressionType.Convert)
			{
				currentExpression = unaryExpression.Operand;
			}

			// Build path by traversing up the member expression tree (from right to left)
			while (currentExpression is MemberExpression memberExpression)
			{
				path.Insert(0, memberExpression.Member.Name);
				currentExpression = memberExpression.Expression;
			}

			// An empty path means the body was neither a member chain nor a recognized computed
			// call, as with x => x.
			if (path.Count == 0)
			{
				throw new ArgumentException("Property selector must be a member access expression (e.g., x => x.PropertyName) or a computed field method call (e.g., x => x.MethodName()).", nameof(expression));
			}

			return string.Join(".", path);
		}
	}
}
