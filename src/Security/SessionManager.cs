/*
 * Coordinates login, logout checks and PIN verification through three injected data portals and
 * the shared application context. PinVerify also writes the verified branch and database settings
 * into the client context, so they travel with later data portal calls.
 */
using Csla;

namespace GardeTro.Library.Security;

public class SessionManager
{
    private ApplicationContext _applicationContext { get; set; }
    private IDataPortal<CredentialValidator> CVPortal { get; set; }

    private IDataPortal<LogoutValidator> LVPortal { get; set; }

    private IDataPortal<SecurityPinValidator> SPPortal { get; set; }

    public SessionManager([Inject] ApplicationContext applicationContext,
        [Inject] IDataPortal<CredentialValidator> cvPortal,
        [Inject] IDataPortal<LogoutValidator> lvPortal,
        [Inject] IDataPortal<SecurityPinValidator> spvPortal)
    {
        _applicationContext = applicationContext;
        CVPortal = cvPortal;
        LVPortal = lvPortal;
        SPPortal = spvPortal;
    }

    /// <summary>
    /// Returns a two-element array with the identity first and the principal second, so callers
    /// must cast by position.
    /// </summary>
    public async Task<object[]> LoginUser(Credentials credentials, SecurityPin securityPinCode, System.Security.Claims.ClaimsIdentity claimsIdentity)
    {
        Object[] objects = new Object[2];
        var identity = await CVPortal.FetchAsync(credentials);
        objects[0] = identity;
        var principal = identity.GetPrincipal(claimsIdentity);
        objects[1] = principal;
        return objects;
    }

    public async Task<bool> LogoutUser()
    {
        var logoutValidator = await LVPortal.FetchAsync();
        // True only when a validator comes back and its LoginUID is 0.
        if (logoutValidator != null && logoutValidator.LoginUID == 0)
            return true;
        else

            return false;

    }
    #region Private Methods

    /// <summary>
    /// Removes the five keys that PinVerify adds, so no values from an earlier verification remain.
    /// </summary>
    private void ClearAppClientContext()
    {
        var clientContext = _applicationContext.ClientContext;
        clientContext.Remove("BranchGuid");
        clientContext.Remove("VarBase");
        clientContext.Remove("VarCat");
        clientContext.Remove("VarPrivate");
        clientContext.Remove("VarToken");

    }
    #endregion

    public async Task<SecurityPin> PinVerify(SecurityPin securityPinCode, System.Security.Claims.ClaimsIdentity claimsIdentity)
    {
        // Clearing first means an unverified PIN leaves none of the five keys in the client
        // context.
        this.ClearAppClientContext();
        var item = await SPPortal.FetchAsync(securityPinCode.SecurityPINCodeBytes);
        if (item.Verified == GardeTro.Dal.PinCodeVerification.Verified)
        {
            // A new instance is built because SecurityPin.Verified has a private setter. The
            // caller gets this new instance back, or the original input unchanged when
            // verification fails.
            securityPinCode = new SecurityPin(securityPinCode.SecurityPINCode, item.BranchIdGuid, item.VarToken, item.VarPrivate, item.VarCat, item.VarBase, item.Verified);
            // Claims are added to the caller's identity object itself, so the caller sees them
            // even though the parameter is reassigned here.
            claimsIdentity = item.GetIdentity(securityPinCode, claimsIdentity);

            var clientContext = _applicationContext.ClientContext;
            clientContext.Add("BranchGuid", item.BranchIdGuid);
            clientContext.Add("VarBase", item.VarBase);
            clientContext.Add("VarCat", item.VarCat);
            clientContext.Add("VarPrivate", item.VarPrivate);
            clientContext.Add("VarToken", item.VarToken);
        }
        return securityPinCode;

    }
}
