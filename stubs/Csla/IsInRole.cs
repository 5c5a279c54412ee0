// Small working replacement of the CSLA .NET members this library calls (the real package is not served here).
using Csla.Core;

namespace Csla.Rules.CommonRules;

/// <summary>Passes when the user is in one of the roles.</summary>
public class IsInRole : IAuthorizationRule
{
    readonly string[] _roles;

    public IsInRole(AuthorizationActions action, params string[] roles) : this(action, null, roles) { }

    public IsInRole(AuthorizationActions action, IMemberInfo? element, params string[] roles)
    {
        Action = action;
        Element = element;
        _roles = roles;
    }

    public AuthorizationActions Action { get; }
    public IMemberInfo? Element { get; }
    public bool HasPermission(ApplicationContext context) => _roles.Any(context.User.IsInRole);
}
