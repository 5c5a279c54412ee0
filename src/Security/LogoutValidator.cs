using Csla;
using GardeTro.Dal.Security;

namespace GardeTro.Library.Security;

/// <summary>
/// Ends the current user's running session; LoginUID is 0 once the session has ended.
/// </summary>
[Serializable]
public class LogoutValidator : ReadOnlyBase<LogoutValidator>
{
    public static readonly PropertyInfo<int> LoginUIDProperty = RegisterProperty<int>(nameof(LoginUID));
    public int LoginUID
    {
        get => GetProperty(LoginUIDProperty);
        private set => LoadProperty(LoginUIDProperty, value);
    }

    [Fetch]
    void Fetch([Inject] ApplicationContext applicationContext, [Inject] ILogoutValidatorDal dal)
    {
        LoginUID = dal.Fetch(applicationContext.User.Identity?.Name ?? string.Empty);
    }
}
