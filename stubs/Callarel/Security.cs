// Small working replacement of the maker's shared security library
// (CALLAREL.Common.Modules.Security.Library): only the members this project calls.
using System.Security.Cryptography;
using System.Text;

namespace CALLAREL.Common.Modules.Security.Library;

/// <summary>
/// The four settings that name a branch database: server, catalog, user and password.
/// </summary>
public class DatabaseSettings
{
    public string? VerBase { get; set; }
    public string? VerCat { get; set; }
    public string? VerPrivate { get; set; }
    public string? VerToken { get; set; }
}

public static class CALLARELHashManager
{
    /// <summary>
    /// SHA-512 of the UTF-8 bytes of the text.
    /// </summary>
    public static byte[] GetSHA512Hash(string text) => SHA512.HashData(Encoding.UTF8.GetBytes(text));
}

/// <summary>
/// Result codes of the data layer's kill-session call.
/// </summary>
public enum KILLSESSIONRESULTS
{
    SessionKilled = 0,
    NoSession = 1
}

/// <summary>
/// Result codes of the data layer's reset-password call.
/// </summary>
public enum RESETPASSRESULTS
{
    PasswordReset = 0,
    UnknownLogin = 1
}

public static class ExceptionMsgDictionary
{
    public static string GetKillSessionStatusMsg(KILLSESSIONRESULTS result) => result switch
    {
        KILLSESSIONRESULTS.SessionKilled => "The session was ended.",
        KILLSESSIONRESULTS.NoSession => "No running session for this login.",
        _ => $"Unknown kill session result {(int)result}."
    };

    public static string GetResetPassStatusMsg(RESETPASSRESULTS result) => result switch
    {
        RESETPASSRESULTS.PasswordReset => "The password was reset.",
        RESETPASSRESULTS.UnknownLogin => "No user with this login.",
        _ => $"Unknown reset password result {(int)result}."
    };
}

/// <summary>
/// Makes the values of a password reset: a new password (LU), a log name, and the stored
/// Password and Hash bytes that the login check compares.
/// </summary>
public interface IResetPassAttrib
{
    string GetLUString();
    string GetLogNameString(string lu);
    byte[] GetPasswordString();
    byte[] GetHashString();
}

/// <summary>
/// Each instance makes one fresh random password. Hash is a random salt and Password is the
/// SHA-512 of the password's UTF-8 bytes followed by that salt.
/// </summary>
public class ResetPassAttrib : IResetPassAttrib
{
    private const string Chars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";
    private readonly byte[] _salt = RandomNumberGenerator.GetBytes(16);
    private string _lu = string.Empty;

    public string GetLUString() => _lu = RandomNumberGenerator.GetString(Chars, 10);

    public string GetLogNameString(string lu) =>
        "RESET-" + Convert.ToHexString(CALLARELHashManager.GetSHA512Hash(lu), 0, 4);

    public byte[] GetPasswordString() => SHA512.HashData([.. Encoding.UTF8.GetBytes(_lu), .. _salt]);

    public byte[] GetHashString() => _salt;
}
