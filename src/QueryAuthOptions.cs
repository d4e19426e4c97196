using System.Security.Principal;
using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query;

/// <summary>
/// Options related to user authentication and output visibility of a query.
/// </summary>
public class QueryAuthOptions
{
	/// <summary>
	/// Determines how to resolve which, if any, user info to pass along with the query.
	/// </summary>
	public AuthenticationMode AuthenticationMode { get; set; }

	/// <summary>
	/// After authentication, set this field to always pass along this security principal to any query.
	/// </summary>
	public IPrincipal? Principal { get; set; }

	/// <summary>
	/// The list of user roles to set as filters on the query.
	/// </summary>
	public IEnumerable<string> Roles { get; set; } = [];

	/// <summary>
	/// Whether to include deleted items.
	/// </summary>
	public bool IncludeDeleted { get; set; }

	/// <summary>
	/// Whether to include items where the current timeframe has expired unconditionally. That is,
	/// ignoring this user's allowance to view expired items.
	/// </summary>
	public bool IncludeExpired { get; set; }

	/// <summary>
	/// The user name to pass along with the query.
	/// </summary>
	public string? Username { get; set; }
}
