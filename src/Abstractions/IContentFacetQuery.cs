using EPiServer.Core;
using Dalnonix.Graph.Cms.Query.Implementation;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Query facets
/// </summary>
/// <typeparam name="T"></typeparam>
public interface IContentFacetQuery<T> : IFacetQuery<T>, IGetAsContentAsync<T>
    where T : class, IContentData
{
    /// <summary>
    /// Facet based on a string field.
    /// </summary>
    /// <param name="selector"></param>
    /// <param name="filters"></param>
    /// <param name="limit"></param>
    /// <param name="orderType"></param>
    /// <param name="direction"></param>
    /// <returns></returns>
    new IContentFacetQuery<T> Facet(Expression<Func<T, string>> selector, IEnumerable<string> filters = null, int? limit = default, OrderType? orderType = default, OrderDirection? direction = default);

    /// <summary>
    /// Facet based on a DateTime field.
    /// </summary>
    /// <param name="selector"></param>
    /// <param name="unit"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    new IContentFacetQuery<T> Facet(Expression<Func<T, DateTime?>> selector, FacetDateTimeUnit? unit = default, int? value = default);

    /// <summary>
    /// Facet based on an int field.
    /// </summary>
    /// <param name="selector"></param>
    /// <param name="filters"></param>
    /// <param name="limit"></param>
    /// <param name="orderType"></param>
    /// <param name="direction"></param>
    /// <param name="ranges">Range buckets, only valid with orderType like COUNT.</param>
    /// <returns></returns>
    new IContentFacetQuery<T> Facet(Expression<Func<T, int?>> selector, IEnumerable<int> filters = null, int? limit = default, OrderType? orderType = default, OrderDirection? direction = default, IEnumerable<RangeFacetInput<int>> ranges = default);

    /// <summary>
    /// Facet based on a double field.
    /// </summary>
    /// <param name="selector"></param>
    /// <param name="filters"></param>
    /// <param name="limit"></param>
    /// <param name="orderType"></param>
    /// <param name="direction"></param>
    /// <param name="ranges">Range buckets, only valid with orderType like COUNT.</param>
    /// <returns></returns>
    new IContentFacetQuery<T> Facet(Expression<Func<T, double?>> selector, IEnumerable<double> filters = null, int? limit = default, OrderType? orderType = default, OrderDirection? direction = default, IEnumerable<RangeFacetInput<double>> ranges = default);

    /// <summary>
    /// Facet based on a bool field where only the true value can be filtered.
    ///
    /// <para>
    /// Obsolete: this overload cannot filter on the false value, because
    /// <c>selected: false</c> is indistinguishable from an unset value.
    /// Use <c>FacetSelected</c> instead.
    /// </para>
    /// </summary>
    /// <param name="selector"></param>
    /// <param name="selected">Filter on the false or true value. Default is false.</param>
    /// <param name="limit">Limit the page size of buckets</param>
    /// <returns></returns>
    [Obsolete("Use FacetSelected instead. This overload cannot filter on the false value, because selected: false is indistinguishable from an unset value.")]
    new IContentFacetQuery<T> Facet(Expression<Func<T, bool>> selector, bool selected = false, int? limit = default);

    /// <summary>
    /// Facet based on a filterable string list.
    /// </summary>
    /// <param name="selector"></param>
    /// <param name="filters"></param>
    /// <param name="limit"></param>
    /// <param name="orderType"></param>
    /// <param name="direction"></param>
    /// <returns></returns>
    new IContentFacetQuery<T> Facet(Expression<Func<T, IList<string>>> selector, IEnumerable<string> filters = null, int? limit = default, OrderType? orderType = default, OrderDirection? direction = default);


    /// <summary>
    /// Facet based on a filterable string list.
    /// </summary>
    /// <param name="selector"></param>
    /// <param name="filters"></param>
    /// <param name="limit"></param>
    /// <param name="orderType"></param>
    /// <param name="direction"></param>
    /// <returns></returns>
    new IContentFacetQuery<T> Facet(Expression<Func<T, IEnumerable<string>>> selector, IEnumerable<string> filters = null, int? limit = default, OrderType? orderType = default, OrderDirection? direction = default);

    /// <summary>
    /// Facet based on a filterable int list.
    /// </summary>
    /// <param name="selector"></param>
    /// <param name="filters"></param>
    /// <param name="limit"></param>
    /// <param name="orderType"></param>
    /// <param name="direction"></param>
    /// <param name="ranges">Range buckets, only valid with orderType like COUNT.</param>
    /// <returns></returns>
    new IContentFacetQuery<T> Facet(Expression<Func<T, IList<int>>> selector, IEnumerable<int> filters = null, int? limit = default, OrderType? orderType = default, OrderDirection? direction = default, IEnumerable<RangeFacetInput<int>> ranges = default);


    /// <summary>
    /// Facet based on a filterable int list.
    /// </summary>
    /// <param name="selector"></param>
    /// <param name="filters"></param>
    /// <param name="limit"></param>
    /// <param name="orderType"></param>
    /// <param name="direction"></param>
    /// <param name="ranges">Range buckets, only valid with orderType like COUNT.</param>
    /// <returns></returns>
    new IContentFacetQuery<T> Facet(Expression<Func<T, IEnumerable<int>>> selector, IEnumerable<int> filters = null, int? limit = default, OrderType? orderType = default, OrderDirection? direction = default, IEnumerable<RangeFacetInput<int>> ranges = default);

    /// <summary>
    /// Facet based on a filterable double list.
    /// </summary>
    /// <param name="selector"></param>
    /// <param name="filters"></param>
    /// <param name="limit"></param>
    /// <param name="orderType"></param>
    /// <param name="direction"></param>
    /// <param name="ranges">Range buckets, only valid with orderType like COUNT.</param>
    /// <returns></returns>
    new IContentFacetQuery<T> Facet(Expression<Func<T, IList<double>>> selector, IEnumerable<double> filters = null, int? limit = default, OrderType? orderType = default, OrderDirection? direction = default, IEnumerable<RangeFacetInput<double>> ranges = default);

    /// <summary>
    /// Facet based on a filterable int list.
    /// </summary>
    /// <param name="selector"></param>
    /// <param name="filters"></param>
    /// <param name="limit"></param>
    /// <param name="orderType"></param>
    /// <param name="direction"></param>
    /// <param name="ranges">Range buckets, only valid with orderType like COUNT.</param>
    /// <returns></returns>
    new IContentFacetQuery<T> Facet(Expression<Func<T, IEnumerable<double>>> selector, IEnumerable<double> filters = null, int? limit = default, OrderType? orderType = default, OrderDirection? direction = default, IEnumerable<RangeFacetInput<double>> ranges = default);

    /// <summary>
    /// Facet based on a DateTime field.
    /// </summary>
    /// <param name="selector"></param>
    /// <param name="unit"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    new IContentFacetQuery<T> Facet(Expression<Func<T, IList<DateTime>>> selector, FacetDateTimeUnit? unit = default, int? value = default);

    /// <summary>
    /// Facet based on a DateTime field.
    /// </summary>
    /// <param name="selector"></param>
    /// <param name="unit"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    new IContentFacetQuery<T> Facet(Expression<Func<T, IEnumerable<DateTime>>> selector, FacetDateTimeUnit? unit = default, int? value = default);

    /// <summary>
    /// Facet based an enum field.
    ///
    /// Note for enums: Facets are available only for string enums. For non string enums the <see cref="System.Text.Json.Serialization.JsonConverterAttribute"/> or <see cref="System.Text.Json.Serialization.JsonStringEnumConverter" /> must be used.
    /// </summary>
    /// <typeparam name="TEnum"></typeparam>
    /// <param name="selector"></param>
    /// <param name="filters"></param>
    /// <param name="limit"></param>
    /// <param name="orderType"></param>
    /// <param name="direction"></param>
    /// <returns></returns>
    new IContentFacetQuery<T> Facet<TEnum>(Expression<Func<T, TEnum>> selector, IEnumerable<TEnum> filters = null, int? limit = default, OrderType? orderType = default, OrderDirection? direction = default) where TEnum : struct, Enum;

    /// <summary>
    /// Facet based an enum field.
    ///
    /// Note for enums: Facets are available only for string enums. For non string enums the <see cref="System.Text.Json.Serialization.JsonConverterAttribute"/> or <see cref="System.Text.Json.Serialization.JsonStringEnumConverter" /> must be used.
    /// </summary>
    /// <typeparam name="TEnum"></typeparam>
    /// <param name="selector"></param>
    /// <param name="filters"></param>
    /// <param name="limit"></param>
    /// <param name="orderType"></param>
    /// <param name="direction"></param>
    /// <returns></returns>
    new IContentFacetQuery<T> Facet<TEnum>(Expression<Func<T, TEnum?>> selector, IEnumerable<TEnum> filters = null, int? limit = default, OrderType? orderType = default, OrderDirection? direction = default) where TEnum : struct, Enum;
}
