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
  /// <summary>
  /// Editable user with its roles as a child list; the row version travels with it for concurrency.
  /// </summary>
  [Serializable]
  public class UserEdit : GardeTro.Library.CslaBaseTypes.BusinessBase<UserEdit>
  {
    #region Properties
    /// <summary>
    /// Maintains metadata about <see cref="UserId"/> property.
    /// </summary>
    public static readonly PropertyInfo<int> UserIdProperty = RegisterProperty<int>(nameof(UserId));
    /// <summary>
    /// Gets the User identifier Id value.
    /// </summary>
    [Display(Name = "Id")]
    public int UserId
    {
      get { return GetProperty(UserIdProperty); }
      // Only set on fetch or from the id produced by insert; zero until then for a new user.
      private set { LoadProperty(UserIdProperty, value); }
    }
    /// <summary>
    /// Maintains metadata about <see cref="LoginName"/> property.
    /// </summary>
    public static readonly PropertyInfo<string> LoginNameProperty = RegisterProperty<string>(nameof(LoginName));
    /// <summary>
    /// Gets or sets the Login Name value.
    /// </summary>
    /// <value>The Login Name value.</value>
    [Required]
    [Display(Name = "Login Name")]
    public string LoginName
    {
      get { return GetProperty(LoginNameProperty); }
      set { SetProperty(LoginNameProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="Firstname"/> property.
    /// </summary>
    public static readonly PropertyInfo<string> FirstnameProperty = RegisterProperty<string>(nameof(Firstname));
    /// <summary>
    /// Gets or sets the First Name value.
    /// </summary>
    /// <value>The First Name value.</value>
    [Required]
    [Display(Name = "First Name")]
    public string Firstname
    {
      get { return GetProperty(FirstnameProperty); }
      set { SetProperty(FirstnameProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="Lastname"/> property.
    /// </summary>
    public static readonly PropertyInfo<string> LastnameProperty = RegisterProperty<string>(nameof(Lastname));
    /// <summary>
    /// Gets or sets the Last Name value.
    /// </summary>
    /// <value>The Last Name value.</value>
    [Required]
    [Display(Name = "Last Name")]
    public string Lastname
    {
      get { return GetProperty(LastnameProperty); }
      set { SetProperty(LastnameProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="Displayname"/> property.
    /// </summary>
    public static readonly PropertyInfo<string> DisplaynameProperty = RegisterProperty<string>(nameof(Displayname));
    /// <summary>
    /// Gets or sets the Display Name value.
    /// </summary>
    /// <value>The Display Name value.</value>
    [Required]
    [Display(Name = "Display Name")]
    public string Displayname
    {
      get { return GetProperty(DisplaynameProperty); }
      set { SetProperty(DisplaynameProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="UserType"/> property.
    /// </summary>
    public static readonly PropertyInfo<int> UserTypeProperty = RegisterProperty<int>(nameof(UserType));
    /// <summary>
    /// Gets or sets the User Type value.
    /// </summary>
    /// <value>The User Type value.</value>
    [Display(Name = "User Type")]
    public int UserType
    {
      get { return GetProperty(UserTypeProperty); }
      set { SetProperty(UserTypeProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="CreatedBy"/> property.
    /// </summary>
    public static readonly PropertyInfo<string> CreatedByProperty = RegisterProperty<string>(nameof(CreatedBy));
    /// <summary>
    /// Gets or sets who created the user.
    /// </summary>
    /// <value>The Created By value.</value>
    public string CreatedBy
    {
      get { return GetProperty(CreatedByProperty); }
      set { SetProperty(CreatedByProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="ModifiedBy"/> property.
    /// </summary>
    public static readonly PropertyInfo<string> ModifiedByProperty = RegisterProperty<string>(nameof(ModifiedBy));
    /// <summary>
    /// Gets or sets who last modified the user.
    /// </summary>
    /// <value>The Modified By value.</value>
    public string ModifiedBy
    {
      get { return GetProperty(ModifiedByProperty); }
      set { SetProperty(ModifiedByProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="IsActive"/> property.
    /// </summary>
    public static readonly PropertyInfo<bool> IsActiveProperty = RegisterProperty<bool>(nameof(IsActive));
    /// <summary>
    /// Gets or sets whether the User is active
    /// </summary>
    /// <value>The Is Active value.</value>
    public bool IsActive
    {
      get { return GetProperty(IsActiveProperty); }
      set { SetProperty(IsActiveProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="UserRolesCollection"/> property.
    /// </summary>
    public static readonly PropertyInfo<UserRoles> UserRolesProperty = RegisterProperty<UserRoles>(nameof(UserRolesCollection));
    /// <summary>
    /// Gets the User roles value.
    /// </summary>
    /// <value>The User roles collection.</value>
    public UserRoles UserRolesCollection
    {
      get { return GetProperty(UserRolesProperty); }
      private set { LoadProperty(UserRolesProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="LastChanged"/> property.
    /// </summary>
    public static readonly PropertyInfo<byte[]> LastChangedProperty = RegisterProperty<byte[]>(nameof(LastChanged));
    /// <summary>
    /// Gets or sets the row version
    /// </summary>
    /// <value>The row version</value>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public byte[] LastChanged
    {
      // Row version returned by the data access on fetch, insert and update; it must be sent back
      // unchanged on update.
      get { return GetProperty(LastChangedProperty); }
      set { SetProperty(LastChangedProperty, value); }
    }

    /// <summary>
    /// Shows the numeric id, which is zero for a user not yet inserted.
    /// </summary>
    public override string ToString()
    {
      return UserId.ToString();
    }

    /// <summary>
    /// Registers the rule that checks for duplicate roles on the role list property.
    /// </summary>
    protected override void AddBusinessRules()
    {
      base.AddBusinessRules();
      BusinessRules.AddRule(new NoDuplicateResource { PrimaryProperty = UserRolesProperty });
    }
    #endregion

    #region Authorization Rules
    /// <summary>
    /// Only members of the system-users role may create, delete or edit a user.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [ObjectAuthorizationRules]
    public static void AddObjectAuthorizationRules()
    {
      BusinessRules.AddRule(typeof(UserEdit), new IsInRole(AuthorizationActions.CreateObject, Roles.CALLARELSystemUsers));
      BusinessRules.AddRule(typeof(UserEdit), new IsInRole(AuthorizationActions.DeleteObject, Roles.CALLARELSystemUsers));
      BusinessRules.AddRule(typeof(UserEdit), new IsInRole(AuthorizationActions.EditObject, Roles.CALLARELSystemUsers));
    }
    #endregion

    /// <summary>
    /// Any change inside the role list re-runs the rules tied to the role list property and raises
    /// its change event so bound views refresh.
    /// </summary>
    protected override void OnChildChanged(Csla.Core.ChildChangedEventArgs e)
    {
      if (e.ChildObject is UserRoles)
      {
        BusinessRules.CheckRules(UserRolesProperty);
        OnPropertyChanged(UserRolesProperty);
      }
      base.OnChildChanged(e);
    }

    #region Business Rules
    /// <summary>
    /// Breaks when two entries in the role list share a role id; one error is enough, so the loop
    /// stops at the first duplicate.
    /// </summary>
    private class NoDuplicateResource : BusinessRule
    {
      protected override void Execute(IRuleContext context)
      {
        // Writes the current broken-rule state to the console each time the rule runs.
        Console.WriteLine("Count {0}, ErrorCount {1}  IsNew: {2}   Rule : {3}   ",
          ((UserEdit)context.Target).BrokenRulesCollection.Count, ((UserEdit)context.Target).BrokenRulesCollection.ErrorCount,
          ((UserEdit)context.Target).IsNew,
          ((UserEdit)context.Target).BrokenRulesCollection.Count > 0 ?
          ((UserEdit)context.Target).BrokenRulesCollection.First().Description : "No Broken Rules");

        UserEdit target = ((UserEdit)context.Target);
        foreach (var item in target.UserRolesCollection)
          if (target.UserRolesCollection.Where(r => r.RoleId == item.RoleId).Count() > 1)
          {
            context.AddErrorResult("Duplicate role not allowed");
            break;
          }
      }
    }
    #endregion

    #region Factory Methods
    /// <summary>
    /// Creates a new user stamped with the creator's name; no database work happens since Create is
    /// local.
    /// </summary>
    public static async Task<UserEdit> NewUserAsync(string createdBy, [Inject] IDataPortal<UserEdit> dataPortal)
    {
      return await dataPortal.CreateAsync(createdBy);
    }

    public static async Task<UserEdit> GetUserAsync(int id, [Inject] IDataPortal<UserEdit> dataPortal)
    {
      return await dataPortal.FetchAsync(id);
    }
    public static UserEdit NewUser(string createdBy, [Inject] IDataPortal<UserEdit> dataPortal)
    {
      return dataPortal.Create(createdBy);
    }

    public static UserEdit GetUser(int id, [Inject] IDataPortal<UserEdit> dataPortal)
    {
      return dataPortal.Fetch(id);
    }
    public static async Task DeleteUserAsync(int id, [Inject] IDataPortal<UserEdit> dataPortal)
    {
      await dataPortal.DeleteAsync(id);
    }
    #endregion

    #region Exists Command
    /// <summary>
    /// Creates the command with the id, then runs it through the data portal and returns its
    /// result.
    /// </summary>
    public static async Task<bool> ExistsAsync(int id, [Inject] IDataPortal<UserExistsCommand> dataPortal)
    {
      var cmd = await dataPortal.CreateAsync(id);
      cmd = await dataPortal.ExecuteAsync(cmd);
      return cmd.UserExists;
    }
    #endregion

    #region Data Access
    /// <summary>
    /// Runs on the client; defaults to user type 3 and an empty role list, then runs all rules so
    /// required fields show as broken.
    /// </summary>
    [Create]
    [RunLocal]
    private void Create(string createdBy, [Inject] IChildDataPortal<UserRoles> childDataPortal)
    {

      CreatedBy = createdBy;
      UserType = 3;
      LoadProperty(UserRolesProperty, childDataPortal.CreateChild());

      BusinessRules.CheckRules();
    }

    [Fetch]
    private void Fetch(int id, [Inject] IUserEditDal dal, [Inject] IChildDataPortal<UserRoles> childDataPortal)
    {
      var data = dal.Fetch(id);

      // Bypass prevents rule checks and authorization while loading stored values.
      using (BypassPropertyChecks)
      {
        UserId = data.UserId;
        LoginName = data.LoginName;
        Firstname = data.FirstName;
        Lastname = data.LastName;
        Displayname = data.DisplayName;
        UserType = data.UserType;
        IsActive = data.IsActive;
        LastChanged = data.LastChanged;

        // Roles are fetched by the same id, so the child list always belongs to this user.
        UserRolesCollection = childDataPortal.FetchChild(id);


      }
    }

    [Insert]
    private void Insert([Inject] IUserEditDal dal)
    {
      Console.WriteLine("User Edit: Inside insert");
      using (BypassPropertyChecks)
      {
        var data = new UserDto
        {
          UserId = UserId,
          LoginName = LoginName,
          FirstName = Firstname,
          LastName = Lastname,
          DisplayName = Displayname,
          UserType = UserType,
          IsActive = IsActive,
          CreatedBy = CreatedBy
        };
        dal.Insert(data);
        // Id and row version generated by the insert are copied back so that later updates and
        // child inserts use them.
        UserId = data.UserId;
        LastChanged = data.LastChanged;
      }

      // Children are saved after the insert so each role receives the new user id.
      FieldManager.UpdateChildren(this);
    }

    [Update]
    private void Update([Inject] IUserEditDal dal)
    {
      Console.WriteLine("User Edit: Inside update");
      using (BypassPropertyChecks)
      {
        var data = new UserDto
        {
          UserId = UserId,
          LoginName = LoginName,
          FirstName = Firstname,
          LastName = Lastname,
          DisplayName = Displayname,
          UserType = UserType,
          IsActive = IsActive,
          LastChanged = LastChanged
        };
        dal.Update(data);
        // New row version must be kept or the next update will fail concurrency.
        LastChanged = data.LastChanged;

      }
      // Children receive the bare id here but the whole object on insert, matching the two child
      // insert overloads.
      FieldManager.UpdateChildren(UserId);
    }

    [DeleteSelf]
    private void DeleteSelf([Inject] IUserEditDal dal)
    {
      using (BypassPropertyChecks)
      {
        // Clearing marks every role as deleted; child deletes run before the user row is removed.
        UserRolesCollection.Clear();

        FieldManager.UpdateChildren(this);

        Delete(UserId, dal);
      }
    }

    /// <summary>
    /// Deletes by id only; the data layer removes the user's roles with the user.
    /// </summary>
    [Delete]
    private void Delete(int id, [Inject] IUserEditDal dal)
    {
      dal.Delete(id);
    }
    #endregion
  }
}
