/*
 * A facet on one named field, rendered to GraphQL alongside its request metadata.
 */
namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

interface IFacetExpression
{
    string FieldName { get; }

    string ToGraphQL();

    FacetRequestMetadata GetRequestMetadata();
}
