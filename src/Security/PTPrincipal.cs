/*
 * Static helpers that set the current user on the application context. Login validates credentials
 * and installs the resulting principal, logout installs an anonymous one, and both raise NewUser.
 */
using Csla;
using System.Security.Claims;
using CALLAREL.Common.Modules.Security.Library;
using GardeTro.Dal.Security;
using System.Security.Principal;

namespace GardeTro.Library.Security
{
    public static class PTPrincipal
    {

        #region Login

        public static async Task LoginAsync(string username, string password, [Inject] IDataPortal<Credentials> dal, [Inject] IDataPortal<CredentialValidator> dataPortal, [Inject] ApplicationContext applicationContext)
        {
            // Any exception from creating the credentials, validating them or a NewUser handler
            // lands in the catch. The catch logs the user out, so a failed login never leaves an
            // earlier principal in place.
            try
            {
                // authenticate user

                var credentials = dal.Create(username!, password);
                var identity = await dataPortal.FetchAsync(credentials);
                applicationContext.User = identity.GetPrincipal(new ClaimsIdentity());

                if (NewUser != null)
                    NewUser();

            }
            catch
            {
                // clear user's principal
                Logout(applicationContext);
            }
        }

        public static bool Login(string username, string password)
        {
            // The synchronous form is not supported and always throws, so callers must use
            // LoginAsync.
            throw new NotSupportedException("Login");
        }

        #endregion

        #region Logout

        public static void Logout([Inject] ApplicationContext applicationContext)
        {
            // A ClaimsIdentity built without an authentication type reports IsAuthenticated as
            // false, so this principal is anonymous.
            applicationContext.User = new ClaimsPrincipal(new ClaimsIdentity());
            if (NewUser != null)
                NewUser();
        }

        #endregion

        /// <summary>
        /// Raised when a user logs in/out
        /// </summary>
        public static event Action? NewUser;
    }
}
