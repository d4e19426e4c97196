/*
 * Turns per-query authentication options into HTTP header names and values.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using System.Collections.Generic;

namespace Dalnonix.Graph.Cms.Query.Authentication;

interface IAuthenticationProvider
{
    IDictionary<string, string> GetAuthHeaders(QueryAuthOptions options);
}
