using Csla;
using GardeTro.Dal;
using System.ComponentModel.DataAnnotations;

namespace GardeTro.Library.Admin
{
  /// <summary>
  /// Read-only row for one logged-on session, filled only by the child fetch below.
  /// </summary>
  [Serializable]
  public class RunningSessionInfo : ReadOnlyBase<RunningSessionInfo>
  {
    #region Business Methods

    /// <summary>
    /// Maintains metadata about <see cref="UserId"/> property.
    /// </summary>
    public static readonly PropertyInfo<int?> UserIdProperty = RegisterProperty<int?>(c => c.UserId);
    /// <summary>
    /// Gets the User Id value.
    /// </summary>
    /// <value>The User Id value.</value>
    [Display(Name = "User id")]
    public int? UserId
    {
      // All values are nullable because the session row may lack them.
      get { return GetProperty(UserIdProperty); }
      // Setters are private and use LoadProperty, so values are set without rule checks or
      // authorization.
      private set { LoadProperty(UserIdProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="LoginName"/> property.
    /// </summary>
    public static readonly PropertyInfo<string> LoginNameProperty = RegisterProperty<string>(c => c.LoginName);
    /// <summary>
    /// Gets the Login Name value.
    /// </summary>
    /// <value>The Login Name value.</value>
    [Display(Name = "Login Name")]
    public string? LoginName
    {
      get { return GetProperty(LoginNameProperty); }
      private set { LoadProperty(LoginNameProperty, value); }
    }


    /// <summary>
    /// Maintains metadata about <see cref="DisplayName"/> property.
    /// </summary>
    public static readonly PropertyInfo<string?> DisplayNameProperty = RegisterProperty<string?>(c => c.DisplayName);
    /// <summary>
    /// Gets the Display Name value.
    /// </summary>
    /// <value>The Display Name value.</value>
    [Display(Name = "Display Name")]
    public string? DisplayName
    {
      get { return GetProperty(DisplayNameProperty); }
      private set { LoadProperty(DisplayNameProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="IsActive"/> property.
    /// </summary>
    public static readonly PropertyInfo<bool?> IsActiveProperty = RegisterProperty<bool?>(c => c.IsActive);
    /// <summary>
    /// Gets the Is Active value.
    /// </summary>
    /// <value>The Is Active value.</value>
    [Display(Name = "Active")]
    public bool? IsActive
    {
      get { return GetProperty(IsActiveProperty); }
      private set { LoadProperty(IsActiveProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="SessionNo"/> property.
    /// </summary>
    public static readonly PropertyInfo<int?> SessionNoProperty = RegisterProperty<int?>(c => c.SessionNo);
    /// <summary>
    /// Gets the Session No value.
    /// </summary>
    /// <value>The Session No value.</value>
    [Display(Name = "Session No")]
    public int? SessionNo
    {
      get { return GetProperty(SessionNoProperty); }
      private set { LoadProperty(SessionNoProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="LoggedOn"/> property.
    /// </summary>
    public static readonly PropertyInfo<DateTime?> LoggedOnProperty = RegisterProperty<DateTime?>(c => c.LoggedOn);
    /// <summary>
    /// Gets the LoggedOn value.
    /// </summary>
    /// <value>The LoggedOn value.</value>
    [Display(Name = "Logged On")]
    public DateTime? LoggedOn
    {
      get { return GetProperty(LoggedOnProperty); }
      private set { LoadProperty(LoggedOnProperty, value); }
    }

    /// <summary>
    /// May return null because LoginName is nullable.
    /// </summary>
    public override string ToString()
    {
      return LoginName;
    }
    #endregion

    /// <summary>
    /// Called per row by the running-session list; copies every field from the row unchanged.
    /// </summary>
    [FetchChild]
    private void Fetch(RunningSessionDto item)
    {
      UserId = item.UserId;
      LoginName = item.LoginName;
      DisplayName = item.DisplayName;
      IsActive = item.IsActive;
      SessionNo = item.SessionNo;
      LoggedOn = item.LoggedOn;
    }

  }
}
