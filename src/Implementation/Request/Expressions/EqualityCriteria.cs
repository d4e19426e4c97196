using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

internal partial record EqualityCriteria(string FieldName, object Value) : IGraphQlCriteria;
