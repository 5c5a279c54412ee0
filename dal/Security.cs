using CALLAREL.Common.Modules.Security.Library;

namespace GardeTro.Dal.Security;

/// <summary>
/// A branch PIN and the branch database settings carried with it.
/// </summary>
public interface ISecurityPin
{
}

public class SecurityPinDto
{
    public PinCodeVerification Verified { get; set; }
    public Guid BranchIdGuid { get; set; }
    public string VarBase { get; set; } = string.Empty;
    public string VarCat { get; set; } = string.Empty;
    public string VarPrivate { get; set; } = string.Empty;
    public string VarToken { get; set; } = string.Empty;
}

public interface ISecurityPinDal
{
    SecurityPinDto? Fetch(byte[] securityPinCodeBytes);
}

public class MenuDto
{
    public string? MenuId { get; set; }
    public string? MenuParentId { get; set; }
    public string? MenuTitle { get; set; }
    public string? LinkUrl { get; set; }
    public string? IconName { get; set; }
    public bool IsSubmenu { get; set; }
    public int MenuLevel { get; set; }
    public int Ord { get; set; }
}

public interface IMenuDal
{
    List<MenuDto> Fetch();
    List<MenuDto> Fetch(string name);
    void setDBSett(DatabaseSettings settings);
}

public interface ICredentialValidatorDal
{
    /// <summary>
    /// Checks the login name and the password against the stored hash; on success records a
    /// running session and returns the user's role names, otherwise returns null.
    /// </summary>
    List<string>? Fetch(string username, string password);
}

public interface ILogoutValidatorDal
{
    /// <summary>
    /// Ends the login's running sessions; returns 0 when one ended, otherwise -1.
    /// </summary>
    int Fetch(string loginName);
}
