/*
 * Lists the authentication modes a query can run under.
 */
namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Authentication options used by queries.
/// </summary>
public enum AuthenticationMode
{
    None,
    CurrentUser,
    SpecificUser,
    FullAccess
}
