/*
 * Stand-in for the content-search service maker's core client (namespaces Dalnonix.Graph.Core.*),
 * which no registry serves: only the types and members that the library calls. The IGraphClient that
 * answers queries is in GraphClient.cs.
 */
using System.Linq.Expressions;
using EPiServer.DataAbstraction;

namespace Dalnonix.Graph.Core.Client
{
    public interface IGraphClient
    {
        Task<T> QueryAsync<T>(string query, object variables, IDictionary<string, string>? headers, bool cache,
            CancellationToken cancellationToken);
    }
}

namespace Dalnonix.Graph.Core.Configuration
{
    public class GraphOptions
    {
        public string? SingleKey { get; set; }

        public string? AppKey { get; set; }

        public string? Secret { get; set; }
    }

    public interface IGraphConventionsProvider
    {
        IReadOnlyDictionary<Type, IReadOnlyList<Models.ComputedFieldDefinition>> ComputedFields { get; }
    }
}

namespace Dalnonix.Graph.Core.Models
{
    public class ComputedFieldDefinition
    {
        public ComputedFieldDefinition(Expression body, IndexingType indexingMode)
        {
            Body = body;
            IndexingMode = indexingMode;
        }

        public Expression Body { get; }

        public IndexingType IndexingMode { get; }
    }
}

namespace Dalnonix.Graph.Core.Authentication
{
    // Imported by the library; nothing in it is used.
    internal static class NamespaceMarker
    {
    }
}
