/*
 * Represents one role granted to a user, as a child of UserRoles. A child is created empty or with
 * a role id, or loaded from a row by the child portal, and is saved only by insert or delete. At
 * save time the parent UserEdit supplies the user's id rather than the child keeping it. The
 * role's display name comes from the cached role list.
 */
using Csla;
using Csla.Rules;
using Csla.Rules.CommonRules;

using GardeTro.Dal;
using GardeTro.Library.CslaBaseTypes;
using GardeTro.Library.Security;

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace GardeTro.Library.Admin
{
  [Serializable]
  public class UserRole : GardeTro.Library.CslaBaseTypes.BusinessBase<UserRole>
  {
    /// <summary>
    /// Maintains metadata about <see cref="UserId"/> property.
    /// </summary>
    public static readonly PropertyInfo<int> UserIdProperty = RegisterProperty<int>(nameof(UserId));
    /// <summary>
    /// Gets the User Id value.
    /// </summary>
    /// <value>The User Id value.</value>
    public int UserId
    {
      get { return GetProperty(UserIdProperty); }
      // Only Fetch sets this; a newly created child keeps 0 because inserts take the user id from
      // the parent.
      private set { LoadProperty(UserIdProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="RoleId"/> property.
    /// </summary>
    public static readonly PropertyInfo<int> RoleIdProperty = RegisterProperty<int>(nameof(RoleId));
    /// <summary>
    /// Gets or sets the Role Id value.
    /// </summary>
    /// <value>The Role Id value.</value>
    public int RoleId
    {
      get { return GetProperty(RoleIdProperty); }
      // LoadProperty does not mark the object dirty or run rules, unlike the CreatedBy setter,
      // which uses SetProperty.
      set { LoadProperty(RoleIdProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="CreatedBy"/> property.
    /// </summary>
    public static readonly PropertyInfo<string> CreatedByProperty = RegisterProperty<string>(nameof(CreatedBy));
    /// <summary>
    /// Gets or sets who created the User Role
    /// </summary>
    public string CreatedBy
    {
      get { return GetProperty(CreatedByProperty); }
      set { SetProperty(CreatedByProperty, value); }
    }

    [Display(Name = "Role")]
    public string RoleName
    {
      get
      {
        // Falls back to "none" when the cached role list has no entry for RoleId, for example a
        // child created without a role whose RoleId stays 0, unless the cache holds that key.
        var name = "none";
        if (RoleList.GetCachedList().ContainsKey(RoleId))
          name = RoleList.GetCachedList().GetItemByKey(RoleId).Value;
        return name;
      }

    }
    public override string ToString()
    {
      // Joins the two ids with no separator, so UserId 12 and RoleId 3 give "123".
      return UserId.ToString() + RoleId.ToString();
    }

    protected override void AddBusinessRules()
    {
      base.AddBusinessRules();
    }
    #region Authorization Rules


    [EditorBrowsable(EditorBrowsableState.Never)]
    [ObjectAuthorizationRules]
    public static void AddObjectAuthorizationRules()
    {
      // A caller in either role passes each of these checks.
      BusinessRules.AddRule(typeof(UserRole), new IsInRole(AuthorizationActions.CreateObject, Roles.Administrator, Roles.CALLARELSystemUsers));
      BusinessRules.AddRule(typeof(UserRole), new IsInRole(AuthorizationActions.DeleteObject, Roles.Administrator, Roles.CALLARELSystemUsers));
      BusinessRules.AddRule(typeof(UserRole), new IsInRole(AuthorizationActions.EditObject, Roles.Administrator, Roles.CALLARELSystemUsers));
      BusinessRules.AddRule(typeof(UserRole), new IsInRole(AuthorizationActions.GetObject, Roles.Administrator, Roles.CALLARELSystemUsers));

    }
    #endregion

    #region Data Access

    /// <summary>
    /// Leaves RoleId zero and stores the createdBy argument.
    /// </summary>
    [CreateChild]
    private void Create(string createdBy)
    {
      Console.WriteLine("User Role: Inside create");
      using (BypassPropertyChecks)
      {
        CreatedBy = createdBy;
      }
      // Checks run once after the values are in place, since BypassPropertyChecks skipped them
      // during assignment.
      BusinessRules.CheckRules();
    }

    [CreateChild]
    private void Create(int roleId, string createdBy)
    {
      using (BypassPropertyChecks)
      {
        RoleId = roleId;
        CreatedBy = createdBy;
      }

      BusinessRules.CheckRules();
    }

    [FetchChild]
    private void Fetch(UserRoleDto userRoleDto)
    {
      using (BypassPropertyChecks)
      {
        UserId = userRoleDto.UserId;
        RoleId = userRoleDto.RoleId;
        // A null creator from the row is stored as an empty string.
        CreatedBy = string.IsNullOrEmpty(userRoleDto.CreatedBy) ? string.Empty : userRoleDto.CreatedBy;
      }
    }

    [InsertChild]
    private void Insert(UserEdit user, [Inject] IUserRoleDal dal)
    {
      // Reached when the parent saves with UpdateChildren(this); delegates to the id overload,
      // which UpdateChildren(UserId) reaches directly.
      Insert(user.UserId, dal);
    }

    [InsertChild]
    private void Insert(int userid, [Inject] IUserRoleDal dal)
    {
      using (BypassPropertyChecks)
      {
        var data = new UserRoleDto
        {
          UserId = userid,
          RoleId = RoleId,
          CreatedBy = CreatedBy
        };
        dal.Insert(data);
      }
    }

    /// <summary>
    /// Used when the parent deletes the user and passes itself.
    /// </summary>
    [DeleteSelfChild]
    private void DeleteSelf(UserEdit user, [Inject] IUserRoleDal dal)
    {
      DeleteSelf(user.UserId, dal);
    }

    [DeleteSelfChild]
    private void DeleteSelf(int userid, [Inject] IUserRoleDal dal)
    {
      // Removes the row matched by the pair of user id and this child's RoleId.
      dal.Delete(userid, RoleId);
    }
    #endregion
  }
}
