/*
 * Tests the user editor and its child role list. A user is saved with roles, its roles are
 * swapped, its type is changed, and it is deleted both by Delete plus save and by id. A duplicate
 * role breaks a rule on the user and blocks saving, and only system users may create users or
 * roles.
 */
using Csla.Security;
using GardeTro.Library;
using GardeTro.Library.Admin;
using GardeTro.Library.Security;

namespace GardeTro.Tests;

public class UserTests : LibraryTest
{
    /// <summary>
    /// Finds a role id by name in the cached RoleList; First throws if no role has that name.
    /// </summary>
    int RoleId(string name) => RoleList.CacheList(Portal<RoleList>()).First(r => r.Value == name).Key;

    /// <summary>
    /// Creates a child UserRole for that role with "admin" as creator.
    /// </summary>
    UserRole NewRole(string name) => ChildPortal<UserRole>().CreateChild(RoleId(name), "admin");

    async Task<UserEdit> NewUserAsync() => Filled(await UserEdit.NewUserAsync("admin", Portal<UserEdit>()));

    /// <summary>
    /// Asserts that the blank user is invalid, then sets every field the user's rules need, taking
    /// the login from Unique.
    /// </summary>
    static UserEdit Filled(UserEdit user)
    {
        Assert.False(user.IsValid);
        user.LoginName = Unique("u");
        user.Firstname = "Ann";
        user.Lastname = "Lee";
        user.Displayname = "Ann Lee";
        user.IsActive = true;
        return user;
    }

    [Fact]
    public async Task UserIsSavedWithItsRolesEditedAndDeleted()
    {
        await SignInAdminAsync();
        var user = await NewUserAsync();
        user.UserRolesCollection.Add(NewRole(Roles.Clerk));
        var support = ChildPortal<UserRole>().CreateChild("admin");
        // The overload taking only a creator gives a role named "none" until RoleId is set. The
        // fetch below shows the name follows the id.
        Assert.Equal("none", support.RoleName);
        support.RoleId = RoleId(Roles.Support);
        user.UserRolesCollection.Add(support);
        Assert.True(user.IsValid);
        user = await user.SaveAsync();
        Assert.True(await UserEdit.ExistsAsync(user.UserId, Portal<UserExistsCommand>()));

        var fetched = await UserEdit.GetUserAsync(user.UserId, Portal<UserEdit>());
        Assert.Equal(user.LoginName, fetched.LoginName);
        Assert.Equal(2, fetched.UserRolesCollection.Count);
        Assert.Equal(Roles.Support, fetched.UserRolesCollection.GetRoleById(RoleId(Roles.Support))!.RoleName);
        Assert.All(fetched.UserRolesCollection, r => Assert.Equal("admin", r.CreatedBy));

        // Removing Clerk, adding Administrator and changing Lastname all go in one save, and the
        // refetch shows the child list changed to match.
        fetched.UserRolesCollection.Remove(RoleId(Roles.Clerk));
        fetched.UserRolesCollection.Add(NewRole(Roles.Administrator));
        fetched.Lastname = "Lim";
        fetched = await fetched.SaveAsync();
        var again = UserEdit.GetUser(user.UserId, Portal<UserEdit>());
        Assert.Equal("Lim", again.Lastname);
        Assert.False(again.UserRolesCollection.Contains(RoleId(Roles.Clerk)));
        Assert.True(again.UserRolesCollection.Contains(RoleId(Roles.Support)));
        Assert.True(again.UserRolesCollection.Contains(RoleId(Roles.Administrator)));

        // A change to UserType alone is saved.
        again.UserType = 2;
        again = await again.SaveAsync();
        Assert.Equal(2, UserEdit.GetUser(user.UserId, Portal<UserEdit>()).UserType);

        // Delete marks the user, the save removes it, and ExistsAsync then gives false.
        again.Delete();
        await again.SaveAsync();
        Assert.False(await UserEdit.ExistsAsync(user.UserId, Portal<UserExistsCommand>()));
    }

    [Fact]
    public async Task UserWithRolesIsDeletedById()
    {
        await SignInAdminAsync();
        var user = Filled(UserEdit.NewUser("admin", Portal<UserEdit>()));
        user.UserRolesCollection.Add(NewRole(Roles.Clerk));
        user = await user.SaveAsync();
        // Deleting by id works for a user who still has a role.
        await UserEdit.DeleteUserAsync(user.UserId, Portal<UserEdit>());
        Assert.False(await UserEdit.ExistsAsync(user.UserId, Portal<UserExistsCommand>()));
    }

    [Fact]
    public async Task SameRoleTwiceIsInvalidAndNotSaved()
    {
        await SignInAdminAsync();
        var user = await NewUserAsync();
        user.UserRolesCollection.Add(NewRole(Roles.Clerk));
        Assert.True(user.IsValid);
        // A second Clerk role breaks the "Duplicate role not allowed" rule on the user. The save
        // throws, UserId stays 0, and removing Clerk by id makes the user valid again.
        user.UserRolesCollection.Add(NewRole(Roles.Clerk));
        Assert.False(user.IsValid);
        Assert.Contains(user.BrokenRulesCollection, r => r.Description == "Duplicate role not allowed");
        await Assert.ThrowsAnyAsync<Exception>(() => user.SaveAsync());
        Assert.Equal(0, user.UserId);
        user.UserRolesCollection.Remove(RoleId(Roles.Clerk));
        Assert.True(user.IsValid);
    }

    [Fact]
    public async Task OnlySystemUsersEditUsers()
    {
        SignInAs(Roles.Support);
        // Support users may not create users, delete them or create user roles. System users may,
        // and a new role's CreatedBy is the creator passed in.
        await Assert.ThrowsAsync<SecurityException>(() => UserEdit.NewUserAsync("clerk", Portal<UserEdit>()));
        await Assert.ThrowsAsync<SecurityException>(() => UserEdit.DeleteUserAsync(1, Portal<UserEdit>()));
        Assert.Throws<SecurityException>(() => NewRole(Roles.Clerk));
        SignInAs(Roles.CALLARELSystemUsers);
        Assert.Equal("admin", NewRole(Roles.Clerk).CreatedBy);
    }
}
