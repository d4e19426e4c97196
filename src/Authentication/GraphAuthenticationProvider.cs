/*
 * Builds the HTTP headers that sign a query in, either as Basic credentials from the configured
 * app key and secret or as a single-key header. It then adds the user name and distinct roles of a
 * principal. In single-key mode that principal falls back to the request user, then the thread
 * principal. Basic mode also always adds flags for deleted and expired content.
 */
using System.Collections;
using System.Text;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Dalnonix.Graph.Core.Authentication;
using Dalnonix.Graph.Core.Configuration;

namespace Dalnonix.Graph.Cms.Query.Authentication;

internal class GraphAuthenticationProvider : IGraphAuthenticationProvider
{
    private readonly IOptions<GraphOptions> _options;
    private readonly IHttpContextAccessor? _httpContextAccessor;

    private const string AuthorizationHeader = "Authorization";
    private const string UsernameHeader = "cg-username";
    private const string RolesHeader = "cg-roles";
    private const string IncludeDeletedHeader = "cg-include-deleted";
    private const string IncludeExpiredHeader = "cg-include-expired";

    public GraphAuthenticationProvider(
        IOptions<GraphOptions> options,
        IHttpContextAccessor? httpContextAccessor = null)
    {
        _options = options;
        _httpContextAccessor = httpContextAccessor;
    }

    public IDictionary<string, string> GetAuthHeaders(QueryAuthOptions? options)
    {
        // Null options are replaced by a fresh default instance, so the method never fails on
        // missing options.
        options ??= new QueryAuthOptions();
        var headers = new Dictionary<string, string>();

        if (options.AuthMode == GraphAuthMode.Basic)
        {
            // For example, AppKey "a" and Secret "b" encode the UTF-8 bytes of "a:b" as "YTpi",
            // which gives the header "Basic YTpi".
            var basicToken = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{_options.Value.AppKey}:{_options.Value.Secret}"));
            headers[AuthorizationHeader] = $"Basic {basicToken}";
        }
        else
        {
            headers[AuthorizationHeader] = $"epi-single {_options.Value.SingleKey}";
        }

        // Basic mode uses only an explicitly given principal, with no fallback, so user headers
        // appear only when one was supplied.
        var user = options.AuthMode == GraphAuthMode.Basic
            ? options.Principal
            : ResolveUser(options.Principal);
        if (user?.Identity is not null)
        {
            if (!string.IsNullOrEmpty(user.Identity.Name))
            {
                headers[UsernameHeader] = Uri.EscapeDataString(user.Identity.Name);
            }

            var roles = GetRoles(user);
            // No roles means no roles header at all; otherwise values are comma-joined, e.g.
            // "Editors,Admins".
            if (roles.Any())
            {
                headers[RolesHeader] = string.Join(",", roles.Select(Uri.EscapeDataString));
            }
        }

        if (options.AuthMode == GraphAuthMode.Basic)
        {
            // Both flags are always sent in Basic mode, as the literal strings "true" or "false".
            headers[IncludeDeletedHeader] = options.IncludeDeleted ? "true" : "false";
            headers[IncludeExpiredHeader] = options.IncludeExpired ? "true" : "false";
        }

        return headers;
    }

    /// <summary>
    /// Fallback order is the explicit principal, then the current HTTP context user, then
    /// Thread.CurrentPrincipal; the result can still be null.
    /// </summary>
    private IPrincipal? ResolveUser(IPrincipal? explicitPrincipal)
    {
        if (explicitPrincipal is not null)
        {
            return explicitPrincipal;
        }

        var httpContextPrincipal = _httpContextAccessor?.HttpContext?.User;
        if (httpContextPrincipal is not null)
        {
            return httpContextPrincipal;
        }

        return Thread.CurrentPrincipal;
    }

    /// <summary>
    /// Only claims principals yield roles; both the standard role claim type and a plain "role"
    /// claim count, and duplicate values are dropped.
    /// </summary>
    private static IEnumerable<string> GetRoles(IPrincipal principal)
    {
        if (principal is not ClaimsPrincipal claimsPrincipal)
        {
            return Array.Empty<string>();
        }

        return claimsPrincipal.Claims
            .Where(c => c.Type == ClaimTypes.Role || c.Type == "role")
            .Select(c => c.Value)
            .Distinct();
    }
}
