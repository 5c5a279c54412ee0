/*
 * Tests the role lookups and the role editor. RoleList and RoleTypeList fill a cache that
 * GetCachedList reads and InvalidateCache empties. RoleEditBindingList saves added, renamed,
 * retyped and removed roles in a single save, and that save also clears the RoleList cache. A
 * stale rename must undo the whole save, and non-administrators are refused.
 */
using Csla.Security;
using GardeTro.Library;
using GardeTro.Library.Admin;
using GardeTro.Library.Security;

namespace GardeTro.Tests;

public class RoleTests : LibraryTest
{
    [Fact]
    public async Task RoleListsLoadCacheAndGiveTheirDefault()
    {
        var mine = await RoleList.GetRoleListAsync("admin", Portal<RoleList>());
        // The admin login holds two roles, one of them Administrator.
        Assert.Equal(2, mine.Count);
        Assert.Contains(mine, r => r.Value == Roles.Administrator);

        RoleList.InvalidateCache();
        // After InvalidateCache, GetCachedList throws rather than loading. Only CacheList and
        // CacheListAsync fill the cache, and both then hand back the same instance.
        Assert.Throws<InvalidOperationException>(() => RoleList.GetCachedList());
        var all = await RoleList.CacheListAsync(Portal<RoleList>());
        Assert.Same(all, RoleList.CacheList(Portal<RoleList>()));
        Assert.Same(all, RoleList.GetCachedList());
        Assert.True(all.Count >= 4);
        // DefaultRole is the key of the first cached entry.
        Assert.Equal(all[0].Key, RoleList.DefaultRole());
        Assert.True(all.ContainsKey(RoleList.DefaultRole()));
        // The overloads taking a login filter by user: admin gives 2 and the unknown "nobody"
        // gives an empty list. Afterwards the full cached list still has its earlier count.
        Assert.Equal(2, (await RoleList.CacheListAsync("admin", Portal<RoleList>())).Count);
        Assert.Empty(await RoleList.CacheListAsync("nobody", Portal<RoleList>()));
        Assert.Equal(all.Count, RoleList.CacheList(Portal<RoleList>()).Count);

        RoleTypeList.InvalidateCache();
        var types = await RoleTypeList.CacheListAsync(Portal<RoleTypeList>());
        Assert.Same(types, RoleTypeList.CacheList(Portal<RoleTypeList>()));
        Assert.True(types.ContainsKey(4));
        Assert.Equal(types[0].Key, RoleTypeList.DefaultRole());
    }

    [Fact]
    public async Task AdministratorAddsRenamesAndRemovesRolesInOneSave()
    {
        await SignInAdminAsync();
        // The role cache is filled first so the save below can be seen to clear it.
        RoleList.CacheList(Portal<RoleList>());
        var roles = await RoleEditBindingList.GetRolesAsync(Portal<RoleEditBindingList>());
        var added = ChildPortal<RoleEdit>().CreateChild(0, "admin");
        // A new child role is invalid until it has a name.
        Assert.False(added.IsValid);
        added.RoleName = Unique("Waiter");
        Assert.True(added.IsValid);
        roles.Add(added);
        // A role created with a first argument of 0 has RoleType 4 here.
        Assert.Equal(4, added.RoleType);
        roles = await roles.SaveAsync();
        // Saving the role list clears the RoleList cache, so GetCachedList throws again.
        Assert.Throws<InvalidOperationException>(() => RoleList.GetCachedList());
        Assert.True(added.RoleId > 0);
        Assert.True(added.RoleRank > 0);

        roles = RoleEditBindingList.GetRoles(Portal<RoleEditBindingList>());
        var stored = roles.GetRoleById(added.RoleId)!;
        Assert.Equal(added.RoleName, stored.RoleName);
        stored.RoleName = Unique("Runner");
        roles = await roles.SaveAsync();
        // The rename shows up once the RoleList cache is reloaded.
        Assert.Equal(stored.RoleName,
            (await RoleList.CacheListAsync(Portal<RoleList>())).GetItemByKey(added.RoleId)!.Value);
        roles.GetRoleById(added.RoleId)!.RoleType = 3;
        roles = await roles.SaveAsync();
        roles = RoleEditBindingList.GetRoles(Portal<RoleEditBindingList>());
        Assert.Equal(3, roles.GetRoleById(added.RoleId)!.RoleType);

        roles.Remove(added.RoleId);
        // Removing a role by id marks the list dirty, and the save then deletes the row.
        Assert.True(roles.IsDirty);
        roles = await roles.SaveAsync();
        Assert.Null(RoleEditBindingList.GetRoles(Portal<RoleEditBindingList>()).GetRoleById(added.RoleId));
    }

    [Fact]
    public async Task StaleRenameRollsBackTheWholeSave()
    {
        await SignInAdminAsync();
        // kept and stale are inserted together. A second copy then renames stale, which leaves
        // this list's copy of stale with an outdated token. The next save both deletes kept and
        // renames stale; the rename must fail and the delete must be undone with it, so kept still
        // exists.
        var roles = await RoleEditBindingList.GetRolesAsync(Portal<RoleEditBindingList>());
        var kept = ChildPortal<RoleEdit>().CreateChild(1, "admin");
        var stale = ChildPortal<RoleEdit>().CreateChild(1, "admin");
        kept.RoleName = Unique("Host");
        stale.RoleName = Unique("Cook");
        roles.Add(kept);
        roles.Add(stale);
        roles = await roles.SaveAsync();

        var other = RoleEditBindingList.GetRoles(Portal<RoleEditBindingList>());
        other.GetRoleById(stale.RoleId)!.RoleName = Unique("Chef");
        await other.SaveAsync();

        roles.Remove(kept.RoleId);
        roles.GetRoleById(stale.RoleId)!.RoleName = Unique("Late");
        await Assert.ThrowsAnyAsync<Exception>(() => roles.SaveAsync());
        Assert.NotNull(RoleEditBindingList.GetRoles(Portal<RoleEditBindingList>()).GetRoleById(kept.RoleId));
    }

    [Fact]
    public async Task OnlyAdministratorsEditRoles()
    {
        // The new role is created while signed in as Administrator, so that later, under a
        // non-administrator, the list has a child to refuse on save.
        SignInAs(Roles.Administrator);
        var added = ChildPortal<RoleEdit>().CreateChild(1, "clerk");
        SignInAs(Roles.CALLARELSystemUsers);
        var roles = await RoleEditBindingList.GetRolesAsync(Portal<RoleEditBindingList>());
        // A non-administrator can load the list, but property writes, creating a child and saving
        // all throw SecurityException.
        Assert.Throws<SecurityException>(() => roles[0].RoleName = "Renamed");
        Assert.Throws<SecurityException>(() => roles[0].RoleType = 3);
        Assert.Throws<SecurityException>(() => ChildPortal<RoleEdit>().CreateChild(1, "clerk"));
        roles.Add(added);
        await Assert.ThrowsAsync<SecurityException>(() => roles.SaveAsync());
    }
}
