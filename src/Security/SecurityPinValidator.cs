/*
 * Read-only object that checks a PIN by its hashed bytes. Fetch asks the PIN DAL for a match and
 * keeps the branch and database settings only when the DAL reports the PIN verified. GetIdentity
 * copies such settings onto a claims identity as UserData claims tagged by issuer.
 * SessionManager.PinVerify drives both steps.
 */
using System.Security.Claims;
using Csla;
using GardeTro.Dal;
using GardeTro.Dal.Security;

namespace GardeTro.Library.Security;

[Serializable]
public class SecurityPinValidator : ReadOnlyBase<SecurityPinValidator>, ISecurityPin
{
    #region Properties
    public static readonly PropertyInfo<string> SecurityPINCodeProperty = RegisterProperty<string>(p => p.SecurityPINCode);
    public string SecurityPINCode
    {
        get => GetProperty(SecurityPINCodeProperty);
        private set => LoadProperty(SecurityPINCodeProperty, value);
    }
    public static readonly PropertyInfo<byte[]> SecurityPINCodeBytesProperty = RegisterProperty<byte[]>(p => p.SecurityPINCodeBytes);
    public byte[] SecurityPINCodeBytes
    {
        get => GetProperty(SecurityPINCodeBytesProperty);
        private set => LoadProperty(SecurityPINCodeBytesProperty, value);
    }

    public static readonly PropertyInfo<string> VarTokenProperty = RegisterProperty<string>(p => p.VarToken);
    public string VarToken
    {
        get => GetProperty(VarTokenProperty);
        private set => LoadProperty(VarTokenProperty, value);
    }

    public static readonly PropertyInfo<string> VarPrivateProperty = RegisterProperty<string>(p => p.VarPrivate);
    public string VarPrivate
    {
        get => GetProperty(VarPrivateProperty);
        private set => LoadProperty(VarPrivateProperty, value);
    }

    public static readonly PropertyInfo<string> VarCatProperty = RegisterProperty<string>(p => p.VarCat);
    public string VarCat
    {
        get => GetProperty(VarCatProperty);
        private set => LoadProperty(VarCatProperty, value);
    }

    public static readonly PropertyInfo<string> VarBaseProperty = RegisterProperty<string>(p => p.VarBase);
    public string VarBase
    {
        get => GetProperty(VarBaseProperty);
        private set => LoadProperty(VarBaseProperty, value);
    }
    public static readonly PropertyInfo<PinCodeVerification> VerifiedProperty = RegisterProperty<PinCodeVerification>(p => p.Verified);
    public PinCodeVerification Verified
    {
        get => GetProperty(VerifiedProperty);
        private set => LoadProperty(VerifiedProperty, value);
    }

    public static readonly PropertyInfo<Guid> BranchIdGuidProperty = RegisterProperty<Guid>(p => p.BranchIdGuid);
    public Guid BranchIdGuid
    {
        get => GetProperty(BranchIdGuidProperty);
        private set => LoadProperty(BranchIdGuidProperty, value);
    }

    /// <summary>
    /// Reads from the SecurityPin argument, not from this object. It adds claims to the given
    /// identity in place and returns that same instance.
    /// </summary>
    public ClaimsIdentity GetIdentity(SecurityPin securityPinCode, ClaimsIdentity identity)

    {
        // A blank VarBase adds no claims at all, so the identity comes back unchanged.
        if(!string.IsNullOrWhiteSpace(securityPinCode.VarBase))
        {
            // The issuer tags which setting each claim holds. MenuList reads the VarBase, VarCat,
            // VarPrivate and VarToken issuers back from UserData claims to build its database
            // settings.
            identity.AddClaim(new Claim(ClaimTypes.UserData, securityPinCode.BranchIdGuid.ToString(), ClaimValueTypes.String, "BranchGuid"));
            identity.AddClaim(new Claim(ClaimTypes.UserData, securityPinCode.VarBase, ClaimValueTypes.String, "VarBase"));
            identity.AddClaim(new Claim(ClaimTypes.UserData, securityPinCode.VarCat, ClaimValueTypes.String, "VarCat"));
            identity.AddClaim(new Claim(ClaimTypes.UserData, securityPinCode.VarPrivate, ClaimValueTypes.String, "VarPrivate"));
            identity.AddClaim(new Claim(ClaimTypes.UserData, securityPinCode.VarToken, ClaimValueTypes.String, "VarToken"));
        }

        return identity;

    }


    [Fetch]
    void Fetch(byte[] securityPinCodeBytes, [Inject] ISecurityPinDal dal)
    {
        // The DAL is queried with the hash bytes, not the plain code.
        var item = dal.Fetch(securityPinCodeBytes);

        // A missing or unverified result leaves every property at its default, so callers must
        // test Verified before using the other values.
        if (item != null && item.Verified == PinCodeVerification.Verified)
        {
            Verified = item.Verified;
            VarToken = item.VarToken;
            VarPrivate = item.VarPrivate;
            VarCat = item.VarCat;
            VarBase = item.VarBase;
            BranchIdGuid = item.BranchIdGuid;

        }
    }


    #endregion

}
