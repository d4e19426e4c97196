/*
 * Builds the built-in mappings from CMS content interfaces and base classes to dotted Graph schema
 * fields and schema type names, and holds a per-type dictionary of configurations.
 * CreateDefaultTypeConfigurations makes one GraphTypeConfiguration per CLR type. Some of these
 * also get a schema type name such as "_Content" or "_Page". Each GraphFieldMapping pairs a .NET
 * property path with a schema field and an IndexingType. Several entries point different
 * properties at the same schema field, so one field can be reached from more than one CLR type.
 * The defaults are rebuilt on every read rather than cached.
 */
using EPiServer.Core;
using EPiServer.Core.Internal;
using EPiServer.Data;
using EPiServer.DataAbstraction;
using EPiServer.VisualBuilder;
using EPiServer.Web.Routing;
using OptiContentData = Dalnonix.Graph.Cms.Query.ContentTypes.BaseContentItem;

namespace Dalnonix.Graph.Cms.Query.Configuration
{
	public class GraphFieldConfigurationOptions
	{
		/// <summary>
		/// The colon separators follow the Microsoft.Extensions.Configuration convention for nested
		/// sections.
		/// </summary>
		public const string ConfigurationSectionName = "Dalnonix:ContentGraph:FieldConfigurations";

	/// <summary>
	/// Each get calls CreateDefaultTypeConfigurations again, so every caller receives new lists and
	/// mapping objects. Changing one result never alters what the next read returns, but each read
	/// allocates the whole set again.
	/// </summary>
	public static List<GraphTypeConfiguration> DefaultTypeConfigurations { get { return CreateDefaultTypeConfigurations(); } }

	private static List<GraphTypeConfiguration> CreateDefaultTypeConfigurations()
	{
		var defaultConfigurations = new List<GraphTypeConfiguration>();

		// IContent - Base interface with all the _metadata properties
		var iContentConfig = new GraphTypeConfiguration(typeof(IContent), "_Content");
		// Name and ContentGuid map into the _metadata object. They are Analyzed, as is every other
		// default mapping except the two Disabled entries that follow.
		iContentConfig.FieldMappings.Add(new GraphFieldMapping("Name", "_metadata.displayName", IndexingType.Analyzed));
		iContentConfig.FieldMappings.Add(new GraphFieldMapping("ContentGuid", "_metadata.key", IndexingType.Analyzed));
		// ContentLink and ParentLink keep their own names as targets but use IndexingType.Disabled,
		// so a filter on them ends in the message each carries, pointing to ContentGuid or to
		// parent-specific schema fields instead.
		iContentConfig.FieldMappings.Add(new GraphFieldMapping("ContentLink", "ContentLink", IndexingType.Disabled, "Property 'ContentLink' is not supported in queries. Use 'ContentGuid' instead to query by content identifier."));
		iContentConfig.FieldMappings.Add(new GraphFieldMapping("ParentLink", "ParentLink", IndexingType.Disabled, "Property 'ParentLink' is not supported in queries. ParentLink is not available in the Graph schema; use a parent-specific field exposed in the schema instead."));
		defaultConfigurations.Add(iContentConfig);

		// IChangeTrackable - Change tracking properties
		var iChangeTrackableConfig = new GraphTypeConfiguration(typeof(IChangeTrackable));
		iChangeTrackableConfig.FieldMappings.Add(new GraphFieldMapping("Created", "_metadata.created", IndexingType.Analyzed));
		iChangeTrackableConfig.FieldMappings.Add(new GraphFieldMapping("Changed", "_metadata.lastModified", IndexingType.Analyzed));
		iChangeTrackableConfig.FieldMappings.Add(new GraphFieldMapping("ChangedBy", "_metadata.lastModifiedBy", IndexingType.Analyzed));
		iChangeTrackableConfig.FieldMappings.Add(new GraphFieldMapping("CreatedBy", "_metadata.createdBy", IndexingType.Analyzed));
		defaultConfigurations.Add(iChangeTrackableConfig);

		// IVersionable - Versioning properties
		var iVersionableConfig = new GraphTypeConfiguration(typeof(IVersionable));
		// The publish window maps to _metadata.published and _metadata.expired. Metadata.Expired
		// further down targets the same expired field.
		iVersionableConfig.FieldMappings.Add(new GraphFieldMapping("Status", "_metadata.status", IndexingType.Analyzed));
		iVersionableConfig.FieldMappings.Add(new GraphFieldMapping("StartPublish", "_metadata.published", IndexingType.Analyzed));
		iVersionableConfig.FieldMappings.Add(new GraphFieldMapping("StopPublish", "_metadata.expired", IndexingType.Analyzed));
		iVersionableConfig.FieldMappings.Add(new GraphFieldMapping("Variation", "_metadata.variation", IndexingType.Analyzed));
		defaultConfigurations.Add(iVersionableConfig);

		// ILocale - Language/culture properties
		var iLocaleConfig = new GraphTypeConfiguration(typeof(ILocale));
		iLocaleConfig.FieldMappings.Add(new GraphFieldMapping("Language", "_metadata.locale", IndexingType.Analyzed));
		defaultConfigurations.Add(iLocaleConfig);

		// IRoutable - Routing properties
		var iRoutableConfig = new GraphTypeConfiguration(typeof(IRoutable));
		iRoutableConfig.FieldMappings.Add(new GraphFieldMapping("RouteSegment", "_metadata.routeSegment", IndexingType.Analyzed));
		defaultConfigurations.Add(iRoutableConfig);

		// PageData - Page stuff
		var pageDataConfig = new GraphTypeConfiguration(typeof(PageData), "_Page");
		// URLSegment targets the same _metadata.routeSegment field as IRoutable.RouteSegment.
		// SortIndex targets the same _metadata.sortOrder field as Metadata.SortOrder below.
		pageDataConfig.FieldMappings.Add(new GraphFieldMapping("SortIndex", "_metadata.sortOrder", IndexingType.Analyzed));
		pageDataConfig.FieldMappings.Add(new GraphFieldMapping("URLSegment", "_metadata.routeSegment", IndexingType.Analyzed));
		defaultConfigurations.Add(pageDataConfig);

		// OptiContentData - Property name remapping: .NET → Graph
		var optiContentDataConfig = new GraphTypeConfiguration(typeof(OptiContentData));
		// Keys here are dotted paths such as "Metadata.DisplayName", matching what
		// TypeConfigurationBuilder extracts from x => x.Metadata.DisplayName. This configuration
		// gets no schema type name.
		optiContentDataConfig.FieldMappings.Add(new GraphFieldMapping("Metadata.DisplayName", "_metadata.displayName", IndexingType.Analyzed));
		optiContentDataConfig.FieldMappings.Add(new GraphFieldMapping("Metadata.Key", "_metadata.key", IndexingType.Analyzed));
		optiContentDataConfig.FieldMappings.Add(new GraphFieldMapping("Metadata.Created", "_metadata.created", IndexingType.Analyzed));
		optiContentDataConfig.FieldMappings.Add(new GraphFieldMapping("Metadata.LastModified", "_metadata.lastModified", IndexingType.Analyzed));
		optiContentDataConfig.FieldMappings.Add(new GraphFieldMapping("Metadata.LastModifiedBy", "_metadata.lastModifiedBy", IndexingType.Analyzed));
		optiContentDataConfig.FieldMappings.Add(new GraphFieldMapping("Metadata.CreatedBy", "_metadata.createdBy", IndexingType.Analyzed));
		optiContentDataConfig.FieldMappings.Add(new GraphFieldMapping("Metadata.Path", "_metadata.path", IndexingType.Analyzed));
		optiContentDataConfig.FieldMappings.Add(new GraphFieldMapping("Metadata.Container", "_metadata.container", IndexingType.Analyzed));
		optiContentDataConfig.FieldMappings.Add(new GraphFieldMapping("Metadata.Locales", "_metadata.locales", IndexingType.Analyzed));
		optiContentDataConfig.FieldMappings.Add(new GraphFieldMapping("Metadata.Expired", "_metadata.expired", IndexingType.Analyzed));
		optiContentDataConfig.FieldMappings.Add(new GraphFieldMapping("Metadata.SortOrder", "_metadata.sortOrder", IndexingType.Analyzed));
		defaultConfigurations.Add(optiContentDataConfig);

		// IContentData - Base interface for all content types
		// Uses _Content type since all content-based types inherit from it
		var iContentDataConfig = new GraphTypeConfiguration(typeof(IContentData), "_Content");
		// IContentData shares the "_Content" schema name with IContent but adds no field mappings.
		defaultConfigurations.Add(iContentDataConfig);

		// BlockData - Block-specific properties
		var blockDataConfig = new GraphTypeConfiguration(typeof(BlockData), "_Component");
		// BlockData repeats ILocale's Language mapping under its own "_Component" type name.
		blockDataConfig.FieldMappings.Add(new GraphFieldMapping("Language", "_metadata.locale", IndexingType.Analyzed));
		defaultConfigurations.Add(blockDataConfig);

		// The media, image, video and experience entries carry only a schema type name and an
		// empty FieldMappings list.
		var mediaConfig = new GraphTypeConfiguration(typeof(MediaData), "_Media");
		defaultConfigurations.Add(mediaConfig);

		var imageConfig = new GraphTypeConfiguration(typeof(ImageData), "_Image");
		defaultConfigurations.Add(imageConfig);

		var videoConfig = new GraphTypeConfiguration(typeof(VideoData), "_Video");
		defaultConfigurations.Add(videoConfig);

		var experienceDataConfig = new GraphTypeConfiguration(typeof(ExperienceData), "_Experience");
		defaultConfigurations.Add(experienceDataConfig);

		return defaultConfigurations;
	}

	/// <summary>
	/// Gets or sets the type configurations. This dictionary maps CLR types to configurations.
	/// </summary>
	public IDictionary<Type, GraphTypeConfiguration> TypeConfigurations { get; } = new Dictionary<Type, GraphTypeConfiguration>();
	}
}
