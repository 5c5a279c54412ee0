/*
 * Carries a login name and password in a read-only CSLA object; the setters are private, so the
 * only way to fill them is the [Create] handler, run locally when the data portal's
 * Create(username, password) is called, as the example program does.
 */
using Csla;

namespace GardeTro.Library.Security;

/// <summary>
/// Login name and password handed to CredentialValidator; made by the data portal's Create.
/// </summary>
[Serializable]
public class Credentials : ReadOnlyBase<Credentials>
{
    public static readonly PropertyInfo<string> UsernameProperty = RegisterProperty<string>(nameof(Username));
    public string Username
    {
        get => GetProperty(UsernameProperty);
        private set => LoadProperty(UsernameProperty, value);
    }

    public static readonly PropertyInfo<string> PasswordProperty = RegisterProperty<string>(nameof(Password));
    public string Password
    {
        get => GetProperty(PasswordProperty);
        private set => LoadProperty(PasswordProperty, value);
    }

    [Create]
    [RunLocal]
    void Create(string username, string password)
    {
        Username = username;
        Password = password;
    }
}
