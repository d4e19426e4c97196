/*
 * Defines the exceptions raised when a query builder method is used on a field it cannot serve:
 * field-specific search, existence checks on blocks, facets, autocomplete, and ordering by
 * reserved names. Each exception carries the offending property or field name, plus the type
 * involved where there is one, so callers can react without parsing the message. Every type except
 * the ordering one has two constructors. One builds a fixed explanatory message from the name and
 * type; the other takes the caller's message and only records the name and type. Search, block and
 * facet errors derive from InvalidOperationException, while autocomplete and ordering errors
 * derive from ArgumentException.
 */
namespace Dalnonix.Graph.Cms.Query;

/// <summary>
/// Exception thrown when UsingField() is called on a property with a non-searchable IndexingType
/// (Queryable, Disabled, or Default), which are incompatible with field-specific searching.
/// </summary>
public class InvalidSearchFieldException : InvalidOperationException
{
    /// <summary>
    /// Gets the property name that caused the exception.
    /// </summary>
    public string PropertyName { get; }

    /// <summary>
    /// Gets the type that declares the property.
    /// </summary>
    public Type DeclaringType { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidSearchFieldException"/> class.
    /// </summary>
    /// <param name="propertyName">The name of the property that is not searchable.</param>
    /// <param name="declaringType">The type that declares the property.</param>
    public InvalidSearchFieldException(string propertyName, Type declaringType)
        : base($"Property '{propertyName}' on type '{declaringType.Name}' is not searchable. " +
               "Properties with a non-searchable [IndexingType] (e.g., Queryable, Disabled, Default) " +
               "cannot be used with UsingField() unless also marked with [Searchable]. " +
               "Use UsingFullText() for full-text search instead.")
    {
        // The default message reads declaringType.Name inside the base call, so a null type throws
        // NullReferenceException before these properties are set.
        PropertyName = propertyName;
        DeclaringType = declaringType;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidSearchFieldException"/> class with a custom message.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <param name="propertyName">The name of the property that is not searchable.</param>
    /// <param name="declaringType">The type that declares the property.</param>
    public InvalidSearchFieldException(string message, string propertyName, Type declaringType)
        : base(message)
    {
        // With a custom message nothing is dereferenced, so the name and type are stored exactly
        // as given, nulls included.
        PropertyName = propertyName;
        DeclaringType = declaringType;
    }
}

/// <summary>
/// Exception thrown when Exists() is called on a block property, which is not supported
/// because block properties represent complex types in GraphQL that do not support existence checks directly.
/// </summary>
public class InvalidBlockExistsException : InvalidOperationException
{
    /// <summary>
    /// Gets the property name that caused the exception.
    /// </summary>
    public string PropertyName { get; }

    /// <summary>
    /// Gets the block type that declares the property.
    /// </summary>
    public Type BlockType { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidBlockExistsException"/> class.
    /// </summary>
    /// <param name="propertyName">The name of the block property.</param>
    /// <param name="blockType">The type of the block.</param>
    public InvalidBlockExistsException(string propertyName, Type blockType)
        : base($"Cannot use Exists() on block property '{propertyName}'. " +
               $"Block properties represent complex types in GraphQL and do not support direct existence checks. " +
               $"Instead, query a specific property within the block. For example, use " +
               $"'.And(x => x.{propertyName}.PropertyName.Exists())' where PropertyName is a specific " +
               $"property of the block type '{blockType.Name}'.")
    {
        // The default text builds a sample expression from propertyName. For example, the name
        // Hero with block type TeaserBlock suggests '.And(x => x.Hero.PropertyName.Exists())' and
        // names TeaserBlock as the type to pick a property from. blockType.Name is read in the
        // base call, so a null block type throws before these properties are set.
        PropertyName = propertyName;
        BlockType = blockType;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidBlockExistsException"/> class with a custom message.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <param name="propertyName">The name of the block property.</param>
    /// <param name="blockType">The type of the block.</param>
    public InvalidBlockExistsException(string message, string propertyName, Type blockType)
        : base(message)
    {
        // Here the caller's text replaces the suggested expression entirely; only the two
        // properties are recorded.
        PropertyName = propertyName;
        BlockType = blockType;
    }
}

/// <summary>
/// Exception thrown when Facet() is called on a property that is not facetable (e.g., Default or Disabled IndexingType).
/// Only properties with queryable or searchable IndexingType can be faceted.
/// </summary>
public class InvalidFacetFieldException : InvalidOperationException
{
    /// <summary>
    /// Gets the property name that caused the exception.
    /// </summary>
    public string PropertyName { get; }

    /// <summary>
    /// Gets the type that declares the property.
    /// </summary>
    public Type DeclaringType { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidFacetFieldException"/> class.
    /// </summary>
    /// <param name="propertyName">The name of the property that is not facetable.</param>
    /// <param name="declaringType">The type that declares the property.</param>
    public InvalidFacetFieldException(string propertyName, Type declaringType)
        : base($"Property '{propertyName}' on type '{declaringType.Name}' is not facetable. " +
               "Only properties marked with [IndexingType(IndexingType.Queryable)] or [IndexingType(IndexingType.Searchable)] " +
               "can be used with Facet(). Properties with [IndexingType(IndexingType.Default)] or [IndexingType(IndexingType.Disabled)] cannot be faceted.")
    {
        // As with the search error, the default text names the declaring type and lists which
        // IndexingType values can and cannot be faceted, reading declaringType.Name before these
        // assignments.
        PropertyName = propertyName;
        DeclaringType = declaringType;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidFacetFieldException"/> class with a custom message.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <param name="propertyName">The name of the property that is not facetable.</param>
    /// <param name="declaringType">The type that declares the property.</param>
    public InvalidFacetFieldException(string message, string propertyName, Type declaringType)
        : base(message)
    {
        // In this custom-message variant the facet rule text is left out, so the caller's message
        // must explain the rule if it is needed.
        PropertyName = propertyName;
        DeclaringType = declaringType;
    }
}

/// <summary>
/// Exception thrown when Autocomplete() is called on a property that is not compatible with autocomplete.
/// Autocomplete is only supported for string properties that are not marked with [Searchable]. This includes
/// string properties marked with no IndexingType attribute, [IndexingType(IndexingType.Queryable)],
/// [IndexingType(IndexingType.Disabled)], or [IndexingType(IndexingType.Default)]. Properties marked with
/// [Searchable] or [IndexingType(IndexingType.Searchable)] use full-text search indexing and cannot be used with Autocomplete().
/// </summary>
public class InvalidAutocompleteFieldException : ArgumentException
{
    /// <summary>
    /// Gets the property name that caused the exception.
    /// </summary>
    public string PropertyName { get; }

    /// <summary>
    /// Gets the type that declares the property.
    /// </summary>
    public Type DeclaringType { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidAutocompleteFieldException"/> class.
    /// </summary>
    /// <param name="propertyName">The name of the property that is not autocomplete-compatible.</param>
    /// <param name="declaringType">The type that declares the property.</param>
    public InvalidAutocompleteFieldException(string propertyName, Type declaringType)
        : base($"Property '{propertyName}' on type '{declaringType.Name}' is not compatible with autocomplete. " +
               "Autocomplete is only supported for string properties that are not marked as searchable, including those with Default, Disabled, Queryable, or no IndexingType attribute. " +
               "Properties marked with [Searchable] or [IndexingType(IndexingType.Searchable)] use full-text search indexing and cannot be used with Autocomplete().",
               "selector")
    {
        // The base call passes 'selector' as ParamName, so ArgumentException appends that
        // parameter name to Message. Handlers catching ArgumentException also catch this type, but
        // not the InvalidOperationException-based errors above.
        PropertyName = propertyName;
        DeclaringType = declaringType;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidAutocompleteFieldException"/> class.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <param name="propertyName">The name of the property that is not autocomplete-compatible.</param>
    /// <param name="declaringType">The type that declares the property.</param>
    public InvalidAutocompleteFieldException(string message, string propertyName, Type declaringType)
        : base(message, "selector")
    {
        // Even with a custom message, ParamName stays 'selector', so the appended parameter note
        // is always present.
        PropertyName = propertyName;
        DeclaringType = declaringType;
    }
}

/// <summary>
/// Exception thrown when OrderBy() or ThenBy() is called with a reserved field name.
/// Use WithRankingMode() for ranking features instead.
/// </summary>
public class InvalidOrderByFieldException : ArgumentException
{
    /// <summary>
    /// Gets the field name that caused the exception.
    /// </summary>
    public string FieldName { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidOrderByFieldException"/> class.
    /// </summary>
    /// <param name="fieldName">The name of the reserved field.</param>
    public InvalidOrderByFieldException(string fieldName)
        : base($"Field name '{fieldName}' is reserved and cannot be used with OrderBy(). " +
               "Reserved fields are managed by the system: '_ranking', '_minimumScore', '_semanticWeight'. " +
               "To use ranking, call WithRankingMode(RankingMode.BoostOnly) and optionally ThenBy(...) for additional sorts.",
               "fieldName")
    {
        // Only the field name is kept. ParamName is 'fieldName', and the default message lists the
        // three reserved names and points to WithRankingMode for ranking.
        FieldName = fieldName;
    }
}
