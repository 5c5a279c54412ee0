using System.Security.Claims;
using Csla;
using GardeTro.Dal.Security;

namespace GardeTro.Library.Security;

/// <summary>
/// Result of checking a login's credentials: the name and role names of an authenticated user,
/// or an unauthenticated result when the check failed.
/// </summary>
[Serializable]
public class CredentialValidator : ReadOnlyBase<CredentialValidator>
{
    public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(nameof(Name));
    public string Name
    {
        get => GetProperty(NameProperty);
        private set => LoadProperty(NameProperty, value);
    }

    public static readonly PropertyInfo<bool> IsAuthenticatedProperty = RegisterProperty<bool>(nameof(IsAuthenticated));
    public bool IsAuthenticated
    {
        get => GetProperty(IsAuthenticatedProperty);
        private set => LoadProperty(IsAuthenticatedProperty, value);
    }

    public static readonly PropertyInfo<List<string>> RolesProperty = RegisterProperty<List<string>>(nameof(Roles));
    public List<string> Roles
    {
        get => GetProperty(RolesProperty);
        private set => LoadProperty(RolesProperty, value);
    }

    /// <summary>
    /// Returns an authenticated principal with the name, a role claim for each role and the
    /// given identity's claims, or an unauthenticated one when the check failed.
    /// </summary>
    public ClaimsPrincipal GetPrincipal(ClaimsIdentity claimsIdentity)
    {
        if (!IsAuthenticated)
            return new ClaimsPrincipal(new ClaimsIdentity());
        var identity = new ClaimsIdentity("GardeTro");
        identity.AddClaim(new Claim(ClaimTypes.Name, Name));
        identity.AddClaims(Roles.Select(role => new Claim(ClaimTypes.Role, role)));
        identity.AddClaims(claimsIdentity.Claims);
        return new ClaimsPrincipal(identity);
    }

    [Fetch]
    void Fetch(Credentials credentials, [Inject] ICredentialValidatorDal dal)
    {
        var roles = dal.Fetch(credentials.Username, credentials.Password);
        Name = credentials.Username;
        IsAuthenticated = roles != null;
        Roles = roles ?? new List<string>();
    }
}
