using System.Collections.Generic;

namespace Dalnonix.Graph.Cms.Query.ContentTypes;

/// <summary>
///     Represents a parent-child relationship result.
/// </summary>
/// <typeparam name="TParent">The type of the parent entity.</typeparam>
/// <typeparam name="TJoined">The type of the child entities.</typeparam>
public class JoinedContent<TParent, TJoined>
    where TParent : class
    where TJoined : class
{
    /// <summary>
    ///     Gets or sets the parent entity.
    /// </summary>
    public TParent? Parent { get; set; }

    /// <summary>
    ///     Gets the collection of joined child entities.
    /// </summary>
    public IEnumerable<TJoined> Children { get; set; } = [];
}
