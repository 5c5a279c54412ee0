/*
 * Declares the data-transfer objects and data-access interfaces for menu cards, roles, role menu
 * grants, users, user roles, sessions and password resets, which the PostgreSQL classes implement.
 * The DTOs are plain mutable carriers: Insert and Update implementations write generated keys and
 * a fresh LastChanged token back into the same instance, so callers keep using that object after
 * the call. LastChanged must be passed back unchanged on Update, because the update only matches a
 * row whose stored token equals it.
 */
namespace GardeTro.Dal;

public enum PinCodeVerification
{
    Unverified,
    Verified
}

public class MenuCardDto
{
    public int MenuCardId { get; set; }
    public int? ParentMenuCardId { get; set; }
    public string MenuItemCode { get; set; } = string.Empty;
    public string? MenuCardDescript { get; set; }
    public string MenuCardDescriptShort { get; set; } = string.Empty;
    public decimal Price { get; set; }
    public decimal Price2 { get; set; }
    public bool IsSubmenu { get; set; }
    public int LevelNo { get; set; }
    public bool IsSoldOut { get; set; }
    public bool IsSpecial { get; set; }
    public bool IsActive { get; set; }
    public int Ord { get; set; }
    public int KitchenId { get; set; }
    /// <summary>
    /// Together with FoodImgId this is the key of a food_images row; Update keeps the stored pair
    /// when FoodImg is null and points to a new image row otherwise.
    /// </summary>
    public int? FoodImgBranchId { get; set; }
    public int? FoodImgId { get; set; }
    /// <summary>
    /// Filled only by the single-card Fetch; the list Fetch selects NULL::bytea here, and a
    /// non-null value given to Insert or Update is stored as a new image row.
    /// </summary>
    public byte[]? FoodImg { get; set; }
    public string? ImageName { get; set; }
    public string? CurrencySymbol { get; set; }
    public string? CreatedBy { get; set; }
    public string? ModifiedBy { get; set; }
    public byte[] LastChanged { get; set; } = [];
}

public interface IMenuCardDal
{
    List<MenuCardDto> Fetch();
    MenuCardDto Fetch(int menuCardId);
    void Insert(MenuCardDto item);
    void Update(MenuCardDto item);
    void Delete(int menuCardId);
}

public class MenuCardJSONInfoDto
{
    public string JsonResult { get; set; } = string.Empty;
    public string PathAndFile { get; set; } = string.Empty;
}

public interface IMenuCardJSONInfoDal
{
    /// <summary>
    /// menu only names the output file; the JSON always holds every card from the list Fetch, so
    /// FoodImg is null in it.
    /// </summary>
    MenuCardJSONInfoDto Fetch(string menu);
}

public class RoleDto
{
    public int RoleId { get; set; }
    public string RoleName { get; set; } = string.Empty;
    public int RoleType { get; set; }
    /// <summary>
    /// Set by Insert to one above the highest existing rank, or 1 for an empty table; Update never
    /// changes it, and Fetch orders by it.
    /// </summary>
    public int RoleRank { get; set; }
    public string? CreatedBy { get; set; }
    public byte[] LastChanged { get; set; } = [];
}

public interface IRoleDal
{
    List<RoleDto> Fetch();
    List<RoleDto> Fetch(string loginname);
    void Insert(RoleDto item);
    void Update(RoleDto item);
    void Delete(int roleId);
}

public class RoleTypeDto
{
    public int RoleTypeId { get; set; }
    public string Descript { get; set; } = string.Empty;
}

public interface IRoleTypeDal
{
    List<RoleTypeDto> Fetch();
}

public class RoleMenuDto
{
    public int RoleId { get; set; }
    public string MenuId { get; set; } = string.Empty;
    public string? MenuParentId { get; set; }
    public string? MenuTitle { get; set; }
    public bool IsSubmenu { get; set; }
    /// <summary>
    /// True when the edited role already has a role_menus row for this menu; the listed menus are
    /// those granted to any role in RolesOf for the editing login.
    /// </summary>
    public bool MakeAvailable { get; set; }
    public string? CreatedBy { get; set; }
}

public interface IRoleMenuDal
{
    List<RoleMenuDto> Fetch(string loginname, int role2edit);
    void Insert(RoleMenuDto item);
    void Delete(RoleMenuDto item);
    void Delete(string menuId, int roleId);
}

public class UserDto
{
    public int UserId { get; set; }
    public string LoginName { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public int UserType { get; set; }
    public bool IsActive { get; set; }
    public string? CreatedBy { get; set; }
    public byte[] LastChanged { get; set; } = [];
}

public interface IUserEditDal
{
    UserDto Fetch(int id);
    bool Exists(int id);
    void Insert(UserDto item);
    void Update(UserDto item);
    void Delete(int id);
}

public class UserRoleDto
{
    public int UserId { get; set; }
    public int RoleId { get; set; }
    public string? CreatedBy { get; set; }
}

public interface IUserRoleDal
{
    List<UserRoleDto> Fetch(int userId);
    void Insert(UserRoleDto item);
    void Delete(int userId, int roleId);
}

public class RunningSessionDto
{
    public int? UserId { get; set; }
    public string? LoginName { get; set; }
    public string? DisplayName { get; set; }
    public bool? IsActive { get; set; }
    public int? SessionNo { get; set; }
    public DateTime? LoggedOn { get; set; }
}

public interface IRunningSessionDal
{
    List<RunningSessionDto> Fetch();
}

public class KillSessionDto
{
    public string LogName { get; set; } = string.Empty;
    /// <summary>
    /// Holds a KILLSESSIONRESULTS value as int: SessionKilled when at least one session was ended,
    /// otherwise NoSession.
    /// </summary>
    public int ErrNo { get; set; }
}

public interface IKillSessionDal
{
    KillSessionDto KillSessionCommand(KillSessionDto item);
}

public class ResetPasswordDto
{
    public string? LogName { get; set; }
    public string LogId { get; set; } = string.Empty;
    public string? LU { get; set; }
    public byte[] Password { get; set; } = [];
    public byte[] Hash { get; set; } = [];
    public string? ModifiedBy { get; set; }
    /// <summary>
    /// A RESETPASSRESULTS value as int; LogUID and LogLevel are filled only on PasswordReset, from
    /// the user's user_id and user_type, and LogId is the login name matched.
    /// </summary>
    public int LStatus { get; set; }
    public int LogUID { get; set; }
    public int LogLevel { get; set; }
}

public interface IResetPasswordDal
{
    ResetPasswordDto ResetPasswordCommand(ResetPasswordDto item);
}
