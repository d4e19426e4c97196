/*
 * Builds HTTP headers for a Graph query from QueryAuthOptions. The single-key header and the Basic
 * credential are computed once from GraphOptions in the constructor. Null options or None mode
 * get the shared read-only single-key map. Full-access and user modes get a new dictionary holding
 * the Basic header plus include-deleted and include-expired flags, and may add cg-username and
 * cg-roles.
 */
using System.Collections.Frozen;
using System.Text;
using EPiServer.Security;
using Microsoft.Extensions.Options;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Core.Configuration;

namespace Dalnonix.Graph.Cms.Query.Authentication;

internal class AuthenticationProvider: IAuthenticationProvider
{
	private IPrincipalAccessor _principalAccessor;
	private const string AuthorizationHeader = "Authorization";
	private const string IncludeDeletedHeader = "cg-include-deleted";
	private const string IncludeExpiredHeader = "cg-include-expired";
		 
	private readonly FrozenDictionary<string, string> _singleKeyAuth;
	private readonly string _basicAuth;

	public AuthenticationProvider(IPrincipalAccessor principalAccessor, IOptions<GraphOptions> graphOptions)
	{
		_principalAccessor = principalAccessor;

		_singleKeyAuth = new Dictionary<string, string>
		{
			{ AuthorizationHeader, $"epi-single {graphOptions.Value.SingleKey}" }
		}.ToFrozenDictionary();

		// Example: AppKey "a" and Secret "b" give "Basic YTpi", the Base64 of the UTF-8 bytes of
		// "a:b".
		_basicAuth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{graphOptions.Value.AppKey}:{graphOptions.Value.Secret}"));
	}
	
	public IDictionary<string, string> GetAuthHeaders(QueryAuthOptions? options)
	{
		if (options == null || options.AuthenticationMode == AuthenticationMode.None)
		{
			// Every caller gets the same frozen instance; it is read-only, so adding to it through
			// IDictionary throws.
			return _singleKeyAuth;
		}

		if (options.AuthenticationMode == AuthenticationMode.FullAccess)
		{
			return FullAccessHeaders(options);
		}

		// A non-blank Username wins over any principal in every remaining mode, and its roles come
		// only from options.
		if (!string.IsNullOrWhiteSpace(options.Username))
		{
			return CreateHeadersForExplicitUser(options);
		}

		// Any mode other than CurrentUser or SpecificUser throws here; only CurrentUser falls back
		// to the single key for anonymous users.
		var (principal, fallbackToDefault) = options.AuthenticationMode switch
		{
			AuthenticationMode.CurrentUser => (_principalAccessor.Principal, true),
			AuthenticationMode.SpecificUser => (options.Principal, false),
			_ => throw new InvalidOperationException()
		};

		if (principal?.Identity == null)
		{
			return _singleKeyAuth;
		}

		var identity = principal.Identity as System.Security.Claims.ClaimsIdentity ??
		               new System.Security.Claims.ClaimsIdentity(principal.Identity);

		var anonymous = string.IsNullOrEmpty(identity.Name) || !identity.IsAuthenticated;

		// Example: an unauthenticated identity under CurrentUser gets the single-key map. Under
		// SpecificUser it still gets full-access headers, without cg-username if its name is
		// empty.
		if (fallbackToDefault && anonymous)
		{
			return _singleKeyAuth;
		}

		var auth = FullAccessHeaders(options);

		if (!string.IsNullOrEmpty(identity.Name))
		{
			auth["cg-username"] = Uri.EscapeDataString(identity.Name);
		}

		var roles = GetRoles(identity, options);
		if (roles.Length > 0)
		{
			// Escaping each role before joining turns commas inside names into %2C, keeping the
			// separator unambiguous; "Web Admins" becomes "Web%20Admins".
			auth["cg-roles"] = string.Join(",", roles.Select(Uri.EscapeDataString));
		}

		return auth;
	}

	private Dictionary<string, string> CreateHeadersForExplicitUser(QueryAuthOptions options)
	{
		var headers = FullAccessHeaders(options);
		headers["cg-username"] = Uri.EscapeDataString(options.Username!);

		var roles = GetExplicitRoles(options);
		if (roles.Length > 0)
		{
			headers["cg-roles"] = string.Join(",", roles.Select(Uri.EscapeDataString));
		}

		return headers;
	}

	private static string[] GetRoles(System.Security.Claims.ClaimsIdentity identity, QueryAuthOptions options)
	{
		// Claim roles come first, then option roles. Blanks are dropped and ordinal duplicates
		// kept once, so claims [A] and options [A, B, " "] give [A, B].
		var claimRoles = identity
			.FindAll(identity.RoleClaimType)
			.Select(c => c.Value);

		// Add roles from options (where they might not exist as claims, but we have the information)
		// Options roles are only added when they differ or don't exist as claims
		return claimRoles.Concat(options.Roles)
			.Where(r => !string.IsNullOrWhiteSpace(r))
			.Distinct()
			.ToArray();
	}

	private static string[] GetExplicitRoles(QueryAuthOptions options)
	{
		// When roles are explicitly set for a user, use those without considering claims
		return options.Roles
			.Where(r => !string.IsNullOrWhiteSpace(r))
			.Distinct()
			.ToArray();
	}

	private Dictionary<string, string> FullAccessHeaders(QueryAuthOptions options) =>
		new()
		{
			{ AuthorizationHeader, _basicAuth },
			{ IncludeDeletedHeader, options.IncludeDeleted ? "true" : "false" },
			{ IncludeExpiredHeader, options.IncludeExpired ? "true" : "false" }
		};
}
