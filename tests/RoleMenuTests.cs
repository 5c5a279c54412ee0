/*
 * Tests the per-role menu grants. An administrator loads a role's grants, turns a menu on and off
 * and removes a grant, and each change is checked against a fresh fetch. A system user who is not
 * an administrator is refused on a property write and on save.
 */
using Csla.Security;
using GardeTro.Library;
using GardeTro.Library.Admin;
using GardeTro.Library.Security;

namespace GardeTro.Tests;

public class RoleMenuTests : LibraryTest
{
    /// <summary>
    /// Looks up the Clerk role's id by name in the cached RoleList. First throws if no role has
    /// that name.
    /// </summary>
    int ClerkRoleId() =>
        RoleList.CacheList(Portal<RoleList>()).First(r => r.Value == Roles.Clerk).Key;

    [Fact]
    public async Task AdministratorGrantsAndWithdrawsAMenu()
    {
        await SignInAdminAsync();
        var clerk = ClerkRoleId();
        var grants = await RoleMenus.GetRoleMenusAsync("admin", clerk, Portal<RoleMenus>());
        Assert.NotEmpty(grants);
        Assert.True(grants.Contains(clerk));
        // Picks a menu that is not yet available, so that granting it is a visible change.
        var menu = grants.First(g => !g.MakeAvailable);
        // Looking a grant up by menu id and role returns the same instance held in the list, and
        // an unknown menu id gives null.
        Assert.Same(menu, grants.GetRoleMenuById(menu.MenuId, clerk));
        Assert.Null(grants.GetRoleMenuById("none", clerk));

        menu.MakeAvailable = true;
        grants = await grants.SaveAsync();
        grants = RoleMenus.GetRoles("admin", clerk, Portal<RoleMenus>());
        Assert.True(grants.GetRoleMenuById(menu.MenuId, clerk)!.MakeAvailable);

        grants.GetRoleMenuById(menu.MenuId, clerk)!.MakeAvailable = false;
        await grants.SaveAsync();
        grants = RoleMenus.GetRoles("admin", clerk, Portal<RoleMenus>());
        Assert.False(grants.GetRoleMenuById(menu.MenuId, clerk)!.MakeAvailable);

        grants.GetRoleMenuById(menu.MenuId, clerk)!.MakeAvailable = true;
        grants = await grants.SaveAsync();
        // Removing a grant drops it from the list at once. After saving and refetching, the menu
        // is listed again but with MakeAvailable false, so removal withdraws the grant rather than
        // the menu.
        grants.Remove(menu.MenuId, clerk);
        Assert.Null(grants.GetRoleMenuById(menu.MenuId, clerk));
        await grants.SaveAsync();
        grants = RoleMenus.GetRoles("admin", clerk, Portal<RoleMenus>());
        Assert.False(grants.GetRoleMenuById(menu.MenuId, clerk)!.MakeAvailable);
    }

    [Fact]
    public async Task OnlyAdministratorsChangeGrants()
    {
        SignInAs(Roles.CALLARELSystemUsers);
        var clerk = ClerkRoleId();
        var grants = await RoleMenus.GetRoleMenusAsync("admin", clerk, Portal<RoleMenus>());
        Assert.Throws<SecurityException>(() => grants[0].MakeAvailable = true);
        // Remove itself is not checked; the refusal only comes when the save runs.
        grants.Remove(grants[0].MenuId, clerk);
        await Assert.ThrowsAsync<SecurityException>(() => grants.SaveAsync());
    }
}
