using CALLAREL.Common.Modules.Security.Library;

namespace GardeTro.DalPg;

/// <summary>
/// Navigation menus; setDBSett points this instance at a branch database.
/// </summary>
public class MenuDal(string connectionString) : PgDal(connectionString), IMenuDal
{
    const string Select = "SELECT menu_id, menu_parent_id, menu_title, link_url, icon_name, is_submenu, "
        + "menu_level, ord FROM menus";

    static MenuDto Map(NpgsqlDataReader r) => new()
    {
        MenuId = r.GetString(0),
        MenuParentId = Get<string>(r, 1),
        MenuTitle = Get<string>(r, 2),
        LinkUrl = Get<string>(r, 3),
        IconName = Get<string>(r, 4),
        IsSubmenu = r.GetBoolean(5),
        MenuLevel = r.GetInt32(6),
        Ord = r.GetInt32(7)
    };

    public List<MenuDto> Fetch() => Query(Select + " ORDER BY menu_level, ord", Map);

    public List<MenuDto> Fetch(string name) => Query(
        Select + $" WHERE menu_id IN (SELECT menu_id FROM role_menus WHERE role_id IN ({RolesOf})) "
        + "ORDER BY menu_level, ord", Map, ("login", name));

    /// <summary>
    /// VerBase is the host, VerCat the database, VerPrivate the user and VerToken the password;
    /// an empty one keeps the configured value.
    /// </summary>
    public void setDBSett(DatabaseSettings settings)
    {
        static string? Pick(string? value, string? configured) => string.IsNullOrEmpty(value) ? configured : value;
        var b = new NpgsqlConnectionStringBuilder(ConnectionString);
        b.Host = Pick(settings.VerBase, b.Host);
        b.Database = Pick(settings.VerCat, b.Database);
        b.Username = Pick(settings.VerPrivate, b.Username);
        b.Password = Pick(settings.VerToken, b.Password);
        ConnectionString = b.ConnectionString;
    }
}

/// <summary>
/// Finds the branch whose PIN has the given SHA-512 hash.
/// </summary>
public class SecurityPinDal(string connectionString) : PgDal(connectionString), ISecurityPinDal
{
    public SecurityPinDto? Fetch(byte[] securityPinCodeBytes) => Query(
        "SELECT branch_guid, var_base, var_cat, var_private, var_token FROM branches WHERE pin_hash = @pin",
        r => new SecurityPinDto
        {
            Verified = PinCodeVerification.Verified,
            BranchIdGuid = r.GetGuid(0),
            VarBase = r.GetString(1),
            VarCat = r.GetString(2),
            VarPrivate = r.GetString(3),
            VarToken = r.GetString(4)
        }, ("pin", securityPinCodeBytes)).FirstOrDefault() ?? new() { Verified = PinCodeVerification.Unverified };
}

/// <summary>
/// Checks a password in SQL; on success records a running session and returns the role names.
/// </summary>
public class CredentialValidatorDal(string connectionString) : PgDal(connectionString), ICredentialValidatorDal
{
    public List<string>? Fetch(string username, string password)
    {
        using var cn = Open();
        using var login = Command(cn,
            "INSERT INTO running_sessions (user_id) SELECT user_id FROM users WHERE login_name = @login "
            + "AND is_active AND password = sha512(convert_to(@password, 'UTF8') || hash) RETURNING user_id",
            ("login", username), ("password", password));
        if (login.ExecuteScalar() is not int userId)
            return null;
        using var roles = Command(cn, "SELECT role_name FROM roles JOIN user_roles USING (role_id) "
            + "WHERE user_id = @user ORDER BY role_rank", ("user", userId));
        return Read(roles, r => r.GetString(0));
    }
}

/// <summary>
/// Ends the running sessions of a login.
/// </summary>
public class LogoutValidatorDal(string connectionString) : PgDal(connectionString), ILogoutValidatorDal
{
    public int Fetch(string loginName) => EndSessions(loginName) > 0 ? 0 : -1;
}
