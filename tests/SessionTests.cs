/*
 * Tests the session flow. A branch PIN is verified and adds branch claims to an identity, and a
 * login then uses that identity to build the principal. The tests then check the role-based
 * navigation menu, listing, logging out and killing sessions, and resetting a password.
 * SessionManager is shared through Get, and the PIN must be verified before logging in so the
 * principal carries the branch claims.
 */
using System.Security.Claims;
using CALLAREL.Common.Modules.Security.Library;
using Csla.Security;
using GardeTro.Dal;
using GardeTro.Library.Admin;
using GardeTro.Library.Security;

namespace GardeTro.Tests;

public class SessionTests : LibraryTest
{
    /// <summary>
    /// Verifies a PIN against a new empty identity and returns both, so tests can inspect the
    /// claims PinVerify adds.
    /// </summary>
    async Task<(SecurityPin Pin, ClaimsIdentity Identity)> VerifyPinAsync(string pin)
    {
        var identity = new ClaimsIdentity();
        return (await Get<SessionManager>().PinVerify(new SecurityPin(pin), identity), identity);
    }

    /// <summary>
    /// Always logs in with PIN "1234". The result's first item must be the CredentialValidator and
    /// its second is cast to the principal.
    /// </summary>
    async Task<ClaimsPrincipal> LoginAsync(string login, string password, ClaimsIdentity identity)
    {
        var credentials = Portal<Credentials>().Create(login, password);
        var result = await Get<SessionManager>().LoginUser(credentials, new SecurityPin("1234"), identity);
        Assert.IsType<CredentialValidator>(result[0]);
        return (ClaimsPrincipal)result[1];
    }

    [Fact]
    public async Task BranchPinIsVerifiedWithItsSettings()
    {
        // Spaces around the PIN are dropped: " 1234 " verifies and is stored as "1234". A verified
        // PIN sets VarCat, puts the branch guid in ClientContext and adds a VarBase claim.
        var (pin, identity) = await VerifyPinAsync(" 1234 ");
        Assert.Equal(PinCodeVerification.Verified, pin.Verified);
        Assert.Equal("1234", pin.SecurityPINCode);
        Assert.Equal("gardetro", pin.VarCat);
        Assert.Equal(pin.BranchIdGuid, Context.ClientContext["BranchGuid"]);
        Assert.Contains(identity.Claims, c => c.Issuer == "VarBase" && c.Value == pin.VarBase);

        // A wrong PIN adds no claims and removes the BranchGuid that the previous verification had
        // put in ClientContext.
        var (wrong, none) = await VerifyPinAsync("9999");
        Assert.Equal(PinCodeVerification.Unverified, wrong.Verified);
        Assert.Empty(none.Claims);
        Assert.False(Context.ClientContext.ContainsKey("BranchGuid"));
    }

    [Fact]
    public async Task LoginGivesAPrincipalWithRolesAndBranchClaims()
    {
        var (_, identity) = await VerifyPinAsync("1234");
        // After PIN verification, the login gives an authenticated principal in the system users
        // role with a VarCat claim. A wrong password gives an unauthenticated principal rather
        // than an exception.
        var principal = await LoginAsync("admin", "Admin#2026", identity);
        Assert.True(principal.Identity!.IsAuthenticated);
        Assert.Equal("admin", principal.Identity.Name);
        Assert.True(principal.IsInRole(Roles.CALLARELSystemUsers));
        Assert.Contains(principal.Claims, c => c.Issuer == "VarCat");
        Assert.False((await LoginAsync("admin", "wrong", new ClaimsIdentity())).Identity!.IsAuthenticated);

        var raised = 0;
        // NewUser is raised twice in total, across the admin sign-in and the failed login. The
        // failed login also leaves Context.User unauthenticated.
        Action count = () => raised++;
        PTPrincipal.NewUser += count;
        await SignInAdminAsync();
        await PTPrincipal.LoginAsync("admin", "wrong", Portal<Credentials>(), Portal<CredentialValidator>(), Context);
        // The handler is removed before the asserts, so the static event does not stay attached if
        // an assert fails.
        PTPrincipal.NewUser -= count;
        Assert.False(Context.User.Identity!.IsAuthenticated);
        Assert.Equal(2, raised);
    }

    [Fact]
    public async Task NavigationMenuFollowsTheUsersRolesAndBranch()
    {
        var (_, identity) = await VerifyPinAsync("1234");
        Context.User = await LoginAsync("admin", "Admin#2026", identity);
        var menus = await MenuList.GetMenuListAsync(Portal<MenuList>());
        Assert.NotEmpty(menus);
        Assert.False(menus.HasExpand(menus[0].MenuId!));
        // The overload taking a login returns as many menus as the one using the current user.
        Assert.Equal(menus.Count, (await MenuList.GetMenuListAsync("admin", Portal<MenuList>())).Count);
        // With a null login, at least as many menus come back as for admin.
        Assert.True(MenuList.GetMenuList(null!, Portal<MenuList>()).Count >= menus.Count);

        // The Administrator role alone, without the system users role, is refused when asking for
        // a login's menus.
        SignInAs(Roles.Administrator);
        await Assert.ThrowsAsync<SecurityException>(() => MenuList.GetMenuListAsync("admin", Portal<MenuList>()));
    }

    [Fact]
    public async Task SessionsAreListedKilledAndLoggedOut()
    {
        await SignInAdminAsync();
        var running = await RunningSessionList.GetRunningSessionListAsync(Portal<RunningSessionList>());
        Assert.Contains(running, s => s.LoginName == "admin" && s.IsActive == true);

        // LogoutUser returns true only the first time; the second call finds no session to end.
        Assert.True(await Get<SessionManager>().LogoutUser());
        Assert.False(await Get<SessionManager>().LogoutUser());
        PTPrincipal.Logout(Context);
        Assert.False(Context.User.Identity!.IsAuthenticated);

        await SignInAdminAsync();
        // LogName is filled in and the kill runs through the KillSessionCommand portal. ErrNo 0
        // means the session was killed with a message. Repeating the kill gives a nonzero ErrNo,
        // and admin no longer appears among the running sessions.
        var kill = await KillSession.NewKillSessionAsync(Portal<KillSession>());
        kill.LogName = "admin";
        kill = await KillSession.KillSessionAsync(kill, Portal<KillSessionCommand>());
        Assert.Equal(0, kill.ErrNo);
        Assert.False(string.IsNullOrEmpty(kill.KillSessionMsg));
        kill = await KillSession.KillSessionAsync(kill, Portal<KillSessionCommand>());
        Assert.NotEqual(0, kill.ErrNo);
        Assert.DoesNotContain(await RunningSessionList.GetRunningSessionListAsync(Portal<RunningSessionList>()),
            s => s.LoginName == "admin");
    }

    [Fact]
    public async Task ResetPasswordLetsTheUserSignInWithTheNewOne()
    {
        await SignInAdminAsync();
        // A user is saved first so there is a login to reset.
        var user = await UserEdit.NewUserAsync("admin", Portal<UserEdit>());
        user.LoginName = Unique("r");
        user.Firstname = user.Lastname = user.Displayname = "Reset";
        user.IsActive = true;
        user = await user.SaveAsync();

        var reset = await ResetPassword.NewResetPasswordAsync("admin", Portal<ResetPassword>());
        // A new reset request is invalid until LogId is set.
        Assert.False(reset.IsValid);
        reset.LogId = user.LoginName;
        // The command fills LogUID with the user's id, sets LStatus to the int value of
        // PasswordReset and the message to the one ExceptionMsgDictionary gives for that status.
        // LU holds the new password, which must then sign in.
        reset = await ResetPassword.ResetPasswordAsync(reset, Portal<ResetPasswordCommand>());
        Assert.Equal(user.UserId, reset.LogUID);
        Assert.Equal((int)RESETPASSRESULTS.PasswordReset, reset.LStatus);
        Assert.Equal(ExceptionMsgDictionary.GetResetPassStatusMsg(RESETPASSRESULTS.PasswordReset), reset.ResetPassMsg);
        Assert.True((await LoginAsync(user.LoginName, reset.LU, new ClaimsIdentity())).Identity!.IsAuthenticated);

        var other = await ResetPassword.NewResetPasswordAsync("admin", Portal<ResetPassword>());
        // Each new request carries a different LU.
        Assert.NotEqual(reset.LU, other.LU);
        other.LogId = "nobody";
        other = await ResetPassword.ResetPasswordAsync(other, Portal<ResetPasswordCommand>());
        // An unknown login gives UnknownLogin, and a wrong password still returns an
        // unauthenticated principal.
        Assert.Equal((int)RESETPASSRESULTS.UnknownLogin, other.LStatus);
        Assert.Equal(ExceptionMsgDictionary.GetResetPassStatusMsg(RESETPASSRESULTS.UnknownLogin), other.ResetPassMsg);
        Assert.False((await LoginAsync(user.LoginName, "wrong", new ClaimsIdentity())).Identity!.IsAuthenticated);
    }
}
