/*
 * Stand-ins for small CMS and core-client services: the principal accessor (a settable principal),
 * the content cache key creator (a fixed version key) and the conventions provider (holds the
 * computed-field definitions the host gives it).
 */
using System.Linq.Expressions;
using System.Security.Principal;
using Dalnonix.Graph.Core.Models;
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace EPiServer.Security
{
    public class PrincipalAccessor : IPrincipalAccessor
    {
        public IPrincipal? Principal { get; set; }
    }
}

namespace EPiServer.Core
{
    public class ContentCacheKeyCreator : IContentCacheKeyCreator
    {
        public string VersionKey => "ContentVersion";
    }
}

namespace Dalnonix.Graph.Core.Configuration
{
    public class GraphConventionsProvider : IGraphConventionsProvider
    {
        private readonly Dictionary<Type, IReadOnlyList<ComputedFieldDefinition>> _computedFields = [];

        public IReadOnlyDictionary<Type, IReadOnlyList<ComputedFieldDefinition>> ComputedFields => _computedFields;

        public GraphConventionsProvider Add<T>(Expression<Func<T, object?>> computed, IndexingType indexingMode)
        {
            var definitions = _computedFields.TryGetValue(typeof(T), out var list) ? list : [];
            _computedFields[typeof(T)] = [.. definitions, new ComputedFieldDefinition(computed.Body, indexingMode)];
            return this;
        }
    }
}
