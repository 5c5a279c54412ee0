using Csla;

using GardeTro.Dal;
using GardeTro.Library.Security;

using System.Security.Principal;

namespace GardeTro.Library.Admin
{
  /// <summary>
  /// User exists command 
  /// </summary>
  [Serializable]
  public class UserExistsCommand : CommandBase<UserExistsCommand>
  {
    #region Business Methods
    /// <summary>
    /// Maintains metadata about <see cref="UserId"/> property.
    /// </summary>
    public static readonly PropertyInfo<int> UserIdProperty = RegisterProperty<int>(c => c.UserId);
    /// <summary>
    /// Gets or sets the User Id value.
    /// </summary>
    private int UserId
    {
      // Set from the value passed to create and read only on the server in Execute.
      get { return ReadProperty(UserIdProperty); }
      set { LoadProperty(UserIdProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about the <see cref="UserExists"/> property.
    /// </summary>
    public static readonly PropertyInfo<bool> UserExistsProperty = RegisterProperty<bool>(c => c.UserExists);
    /// <summary>
    /// Gets whether the User exists.
    /// </summary>
    public bool UserExists
    {
      // False until Execute has run on the server.
      get { return ReadProperty(UserExistsProperty); }
      private set { LoadProperty(UserExistsProperty, value); }
    }
    #endregion

    #region Server side code
    [Create]
    [RunLocal]
    private void Create(int id)
    {
      UserId = id;
    }

    // called to check whether the user exists in the database
    [Execute]
    private void Execute([Inject] IUserEditDal dal)
    {
      // Result reflects the data layer's check for this id.
      UserExists = dal.Exists(UserId);
    }
    #endregion
  }
}
