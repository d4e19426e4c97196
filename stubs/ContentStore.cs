/*
 * Stand-in for the CMS's content repository: an in-memory store of the content items the host adds,
 * serving IContentLoader (load by reference and language) and IPermanentLinkMapper (content guid to
 * reference). A reference with WorkID 0 means the newest version of that item; a null or invariant
 * language matches an item in any language.
 */
using System.Globalization;
using EPiServer.Core;
using EPiServer.Web;

namespace EPiServer;

public class InMemoryContentStore : IContentLoader, IPermanentLinkMapper
{
    private readonly List<IContent> _items = [];

    public void Add(IContent content) => _items.Add(content);

    public IEnumerable<IContent> GetItems(IEnumerable<ContentReference> contentLinks, CultureInfo language) =>
        contentLinks.Select(link => Find(link, language) ?? throw new KeyNotFoundException($"Content '{link}' was not found."))
            .ToList();

    public bool TryGet<T>(ContentReference contentLink, CultureInfo language, out T content) where T : IContentData
    {
        var found = Find(contentLink, language);
        content = found is T typed ? typed : default!;
        return found is T;
    }

    public IEnumerable<PermanentLinkMap> Find(IEnumerable<Guid> guids) =>
        guids.Distinct()
            .Select(guid => _items.FirstOrDefault(item => item.ContentGuid == guid))
            .Where(item => item is not null)
            .Select(item => new PermanentLinkMap(item!.ContentGuid, item.ContentLink.ToReferenceWithoutVersion()));

    private IContent? Find(ContentReference link, CultureInfo language) =>
        _items.Where(item => item.ContentLink.ID == link.ID
                && (link.WorkID == 0 || item.ContentLink.WorkID == link.WorkID)
                && (language is null || Equals(language, CultureInfo.InvariantCulture) || item is not ILocalizable localizable
                    || localizable.Language.Name == language.Name))
            .MaxBy(item => item.ContentLink.WorkID);
}
