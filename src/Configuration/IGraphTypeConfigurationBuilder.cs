/*
 * Fluent builder that maps a .NET type onto Graph schema names; each call returns the same builder
 * so field mappings and the type name can be chained.
 */
using EPiServer.DataAbstraction;
using Dalnonix.Graph.Cms.Query.Linq.Mapping;
using System;
using System.Linq.Expressions;

namespace Dalnonix.Graph.Cms.Query.Configuration;

public interface IGraphTypeConfigurationBuilder<T>
    where T : class
{
    /// <summary>
    /// Binds the selected property to a Graph field name; indexingType is optional and stays null
    /// when omitted.
    /// </summary>
    IGraphTypeConfigurationBuilder<T> ConfigureField<TProperty>(Expression<Func<T, TProperty>> propertySelector, string graphFieldName, IndexingType? indexingType = default);

    /// <summary>
    /// Configure graph type name.
    ///
    /// Example: .ObjectGraphName("EpiserverNews")
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    IGraphTypeConfigurationBuilder<T> ObjectGraphName(string name);
}
