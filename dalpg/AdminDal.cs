/*
 * Implements role, role-type, role-menu, user, user-role, session and password-reset data access
 * on PostgreSQL, each class a thin layer over the PgDal helpers Query (a list of rows), Row (one
 * mapped row), Execute, Checked and Args. Edits guarded by a LastChanged token match it in the
 * WHERE clause, splice the NewToken fragment into the SET list and read the new token through
 * RETURNING, which is written back into the DTO. Login-scoped reads embed the RolesOf subquery and
 * bind @login for it.
 */
using CALLAREL.Common.Modules.Security.Library;

namespace GardeTro.DalPg;

/// <summary>
/// Roles; a new role is ranked after all others.
/// </summary>
public class RoleDal(string connectionString) : PgDal(connectionString), IRoleDal
{
    const string Select = "SELECT role_id, role_name, role_type, role_rank, created_by, last_changed FROM roles";

    /// <summary>
    /// Reads by ordinal, so its order must follow Select; created_by, the one nullable column, goes
    /// through Get.
    /// </summary>
    static RoleDto Map(NpgsqlDataReader r) => new()
    {
        RoleId = r.GetInt32(0),
        RoleName = r.GetString(1),
        RoleType = r.GetInt32(2),
        RoleRank = r.GetInt32(3),
        CreatedBy = Get<string>(r, 4),
        LastChanged = (byte[])r[5]
    };

    public List<RoleDto> Fetch() => Query(Select + " ORDER BY role_rank", Map);

    public List<RoleDto> Fetch(string loginname) =>
        Query(Select + $" WHERE role_id IN ({RolesOf}) ORDER BY role_rank", Map, ("login", loginname));

    /// <summary>
    /// The rank is computed inside the same INSERT from the current maximum: ranks 1, 2 and 5 give
    /// 6, and an empty table gives coalesce(NULL, 0) + 1 = 1. The generated id, rank and token come
    /// back in one round trip and are written into item.
    /// </summary>
    public void Insert(RoleDto item) =>
        (item.RoleId, item.RoleRank, item.LastChanged) = Row(
            "INSERT INTO roles (role_name, role_type, role_rank, created_by) "
            + "SELECT @name, @type, coalesce(max(role_rank), 0) + 1, @cb FROM roles "
            + "RETURNING role_id, role_rank, last_changed",
            r => (r.GetInt32(0), r.GetInt32(1), (byte[])r[2]),
            Args("name,type,cb", item.RoleName, item.RoleType, item.CreatedBy));

    /// <summary>
    /// Only name and type are changed; rank and created_by stay as stored. The row must match both
    /// the id and the caller's token, so a token other than the stored one returns no row to
    /// Checked; on success item.LastChanged becomes the new token.
    /// </summary>
    public void Update(RoleDto item) =>
        item.LastChanged = Checked(
            $"UPDATE roles SET role_name = @name, role_type = @type, {NewToken} "
            + "WHERE role_id = @id AND last_changed = @token RETURNING last_changed",
            r => (byte[])r[0], Args("name,type,id,token", item.RoleName, item.RoleType, item.RoleId, item.LastChanged));

    public void Delete(int roleId) => Execute("DELETE FROM roles WHERE role_id = @id", ("id", roleId));
}

/// <summary>
/// Role types.
/// </summary>
public class RoleTypeDal(string connectionString) : PgDal(connectionString), IRoleTypeDal
{
    public List<RoleTypeDto> Fetch() => Query("SELECT role_type_id, descript FROM role_types ORDER BY 1",
        r => new RoleTypeDto { RoleTypeId = r.GetInt32(0), Descript = r.GetString(1) });
}

/// <summary>
/// Menu grants of a role, limited to the menus the editing login may see.
/// </summary>
public class RoleMenuDal(string connectionString) : PgDal(connectionString), IRoleMenuDal
{
    /// <summary>
    /// Every menu granted to any role in RolesOf for the login is listed once, LEFT JOINed to the
    /// edited role's own grant: g.role_id IS NOT NULL gives MakeAvailable, and created_by is null
    /// without a grant. For example menus A and B visible to the login, with only A granted to role
    /// 7, give A true and B false.
    /// </summary>
    public List<RoleMenuDto> Fetch(string loginname, int role2edit) => Query(
        "SELECT m.menu_id, menu_parent_id, menu_title, is_submenu, g.role_id IS NOT NULL, g.created_by "
        + "FROM menus m LEFT JOIN role_menus g ON g.menu_id = m.menu_id AND g.role_id = @role "
        + $"WHERE m.menu_id IN (SELECT menu_id FROM role_menus WHERE role_id IN ({RolesOf})) "
        + "ORDER BY menu_level, ord",
        r => new RoleMenuDto
        {
            RoleId = role2edit,
            MenuId = r.GetString(0),
            MenuParentId = Get<string>(r, 1),
            MenuTitle = Get<string>(r, 2),
            IsSubmenu = r.GetBoolean(3),
            MakeAvailable = r.GetBoolean(4),
            CreatedBy = Get<string>(r, 5)
        }, ("login", loginname), ("role", role2edit));

    /// <summary>
    /// ON CONFLICT DO NOTHING turns granting an already granted menu into a no-op rather than an
    /// error.
    /// </summary>
    public void Insert(RoleMenuDto item) =>
        Execute("INSERT INTO role_menus (role_id, menu_id, created_by) VALUES (@role, @menu, @cb) "
            + "ON CONFLICT DO NOTHING", Args("role,menu,cb", item.RoleId, item.MenuId, item.CreatedBy));

    public void Delete(RoleMenuDto item) => Delete(item.MenuId, item.RoleId);

    public void Delete(string menuId, int roleId) =>
        Execute("DELETE FROM role_menus WHERE menu_id = @menu AND role_id = @role", ("menu", menuId), ("role", roleId));
}

/// <summary>
/// Users; deleting one also removes its roles and sessions.
/// </summary>
public class UserEditDal(string connectionString) : PgDal(connectionString), IUserEditDal
{
    /// <summary>
    /// Parameter names in the order of the first values in Values; Args pairs names and values by
    /// position.
    /// </summary>
    const string Names = "login,first,last,display,type,active";

    static (string, object?)[] Values(UserDto d) =>
    [
        .. Args(Names, d.LoginName, d.FirstName, d.LastName, d.DisplayName, d.UserType, d.IsActive),
        .. Args("id,cb,token", d.UserId, d.CreatedBy, d.LastChanged)
    ];

    public UserDto Fetch(int id) => Row(
        "SELECT user_id, login_name, first_name, last_name, display_name, user_type, is_active, created_by, "
        + "last_changed FROM users WHERE user_id = @id",
        r => new UserDto
        {
            UserId = r.GetInt32(0),
            LoginName = r.GetString(1),
            FirstName = r.GetString(2),
            LastName = r.GetString(3),
            DisplayName = r.GetString(4),
            UserType = r.GetInt32(5),
            IsActive = r.GetBoolean(6),
            CreatedBy = Get<string>(r, 7),
            LastChanged = (byte[])r[8]
        }, ("id", id));

    /// <summary>
    /// SELECT EXISTS yields exactly one boolean row whether or not the user exists, so Row always
    /// has a row to map.
    /// </summary>
    public bool Exists(int id) =>
        Row("SELECT EXISTS (SELECT FROM users WHERE user_id = @id)", r => r.GetBoolean(0), ("id", id));

    /// <summary>
    /// created_by is written only here; Update leaves it untouched.
    /// </summary>
    public void Insert(UserDto item) =>
        (item.UserId, item.LastChanged) = Row(
            "INSERT INTO users (login_name, first_name, last_name, display_name, user_type, is_active, created_by) "
            + "VALUES (@login, @first, @last, @display, @type, @active, @cb) RETURNING user_id, last_changed",
            r => (r.GetInt32(0), (byte[])r[1]), Values(item));

    public void Update(UserDto item) =>
        item.LastChanged = Checked(
            "UPDATE users SET login_name = @login, first_name = @first, last_name = @last, "
            + $"display_name = @display, user_type = @type, is_active = @active, {NewToken} "
            + "WHERE user_id = @id AND last_changed = @token RETURNING last_changed",
            r => (byte[])r[0], Values(item));

    public void Delete(int id) => Execute("DELETE FROM users WHERE user_id = @id", ("id", id));
}

/// <summary>
/// Roles of a user.
/// </summary>
public class UserRoleDal(string connectionString) : PgDal(connectionString), IUserRoleDal
{
    public List<UserRoleDto> Fetch(int userId) => Query(
        "SELECT user_id, role_id, created_by FROM user_roles WHERE user_id = @user ORDER BY role_id",
        r => new UserRoleDto { UserId = r.GetInt32(0), RoleId = r.GetInt32(1), CreatedBy = Get<string>(r, 2) },
        ("user", userId));

    public void Insert(UserRoleDto item) =>
        Execute("INSERT INTO user_roles (user_id, role_id, created_by) VALUES (@user, @role, @cb) "
            + "ON CONFLICT DO NOTHING", Args("user,role,cb", item.UserId, item.RoleId, item.CreatedBy));

    public void Delete(int userId, int roleId) =>
        Execute("DELETE FROM user_roles WHERE user_id = @user AND role_id = @role", ("user", userId), ("role", roleId));
}

/// <summary>
/// Active sessions with the names of their users.
/// </summary>
public class RunningSessionDal(string connectionString) : PgDal(connectionString), IRunningSessionDal
{
    /// <summary>
    /// JOIN ... USING (user_id) leaves out sessions without a user row; is_active must be qualified
    /// as s.is_active because users has an is_active column too.
    /// </summary>
    public List<RunningSessionDto> Fetch() => Query(
        "SELECT user_id, login_name, display_name, s.is_active, session_no, logged_on "
        + "FROM running_sessions s JOIN users USING (user_id) WHERE s.is_active ORDER BY session_no",
        r => new RunningSessionDto
        {
            UserId = r.GetInt32(0),
            LoginName = r.GetString(1),
            DisplayName = r.GetString(2),
            IsActive = r.GetBoolean(3),
            SessionNo = r.GetInt32(4),
            LoggedOn = r.GetDateTime(5)
        });
}

/// <summary>
/// Ends the active sessions of a login.
/// </summary>
public class KillSessionDal(string connectionString) : PgDal(connectionString), IKillSessionDal
{
    /// <summary>
    /// Any positive number from EndSessions reports SessionKilled and zero reports NoSession; the
    /// login name is echoed back.
    /// </summary>
    public KillSessionDto KillSessionCommand(KillSessionDto item) => new()
    {
        LogName = item.LogName,
        ErrNo = (int)(EndSessions(item.LogName) > 0 ? KILLSESSIONRESULTS.SessionKilled : KILLSESSIONRESULTS.NoSession)
    };
}

/// <summary>
/// Stores a new password and salt for a login.
/// </summary>
public class ResetPasswordDal(string connectionString) : PgDal(connectionString), IResetPasswordDal
{
    /// <summary>
    /// One UPDATE ... RETURNING both changes every user whose login_name equals LogId and reports
    /// which rows it touched, so no separate existence query is needed.
    /// </summary>
    public ResetPasswordDto ResetPasswordCommand(ResetPasswordDto item)
    {
        var result = new ResetPasswordDto { LogId = item.LogId, LogName = item.LogName };
        var found = Query(
            "UPDATE users SET password = @password, hash = @hash, modified_by = @mb WHERE login_name = @login "
            + "RETURNING user_id, user_type", r => (r.GetInt32(0), r.GetInt32(1)),
            Args("password,hash,mb,login", item.Password, item.Hash, item.ModifiedBy, item.LogId));
        // The list pattern matches exactly one returned row; an empty result, or more than one,
        // reports UnknownLogin.
        if (found is not [var (userId, type)])
        {
            result.LStatus = (int)RESETPASSRESULTS.UnknownLogin;
            return result;
        }
        // On success the user's id and type are returned as LogUID and LogLevel.
        result.LogUID = userId;
        result.LogLevel = type;
        result.LStatus = (int)RESETPASSRESULTS.PasswordReset;
        return result;
    }
}
