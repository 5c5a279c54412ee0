/*
 * Read-only list of menu entries for a user. The factory methods fetch through the data portal,
 * and a role rule limits fetching to system users. Each Fetch asks the menu DAL for rows and turns
 * each row into a MenuInfo child. The parameterless fetch first reads database settings from the
 * current user's UserData claims and hands them to the DAL before reading rows.
 */
using Csla;
using Csla.Reflection;
using Csla.Rules;
using System.ComponentModel;
using GardeTro.Dal.Security;

namespace GardeTro.Library.Security;

[Serializable]
public class MenuList : ReadOnlyListBase<MenuList, MenuInfo>
{


    /// <summary>
    /// Routes to Fetch(string name, ...) with the given name.
    /// </summary>
    public static async Task<MenuList> GetMenuListAsync(string username,
        [Inject] IDataPortal<MenuList> dataPortal)
    {
        return await dataPortal.FetchAsync(username);
    }

    /// <summary>
    /// Routes to the Fetch that takes no criteria and reads the name and settings from the current
    /// user.
    /// </summary>
    public static  async Task<MenuList> GetMenuListAsync([Inject] IDataPortal<MenuList> dataPortal)
    {
        return await dataPortal.FetchAsync();
    }

    public static MenuList GetMenuList(string name, [Inject] IDataPortal<MenuList> dataPortal)
    {
        return dataPortal.Fetch(name);
    }

    #region Expand/Collapse

    /// <summary>
    /// Determines if parent menu item has sub-menu items 
    /// </summary>
    /// <param name="parentmenuId">Id of parent menu item</param>
    /// <returns>True if menu item has any sub-menu items</returns>
    public bool HasExpand(string parentmenuId)
    {
        // Returns the flag stored on the first entry whose MenuId matches. As loaded, that flag is
        // false until someone sets it.
        return this.Where(p => p.MenuId == parentmenuId).FirstOrDefault()
            .HasExpand;
    }
    #endregion Expand/Collapse

    #region Authorization Rules

    [EditorBrowsable(EditorBrowsableState.Never)]
    [ObjectAuthorizationRules]
    public static void AddObjectAuthorizationRules()
    {
        // Only principals in the Roles.CALLARELSystemUsers role may fetch this list, and the check
        // applies to every factory method above.
        BusinessRules.AddRule(typeof(MenuList),
          new Csla.Rules.CommonRules.IsInRole(AuthorizationActions.GetObject,
            Roles.CALLARELSystemUsers));
    }

    [Fetch]
    void Fetch(string name, [Inject] IMenuDal dal, [Inject] IChildDataPortal<MenuInfo> childDataPortal)
    {

        // LoadListMode lets Add work on a read-only list and holds back list change events until
        // the block ends.
        using (LoadListMode)
        {
            var items = new List<MenuDto>();
            // A null name fetches through the DAL's parameterless Fetch. Any other value, even an
            // empty one, is passed to Fetch(name).
            if (name == null)
            {
                items = dal.Fetch();
            }
            else
            {
                items = dal.Fetch(name);
            }
            foreach (var item in items)
            {
                Add(childDataPortal.FetchChild(item));
            }
        }
    }
    [Fetch]
    void Fetch([Inject] ApplicationContext applicationContext, [Inject] IMenuDal dal, [Inject] IChildDataPortal<MenuInfo> childDataPortal)
    {   

            string? name = applicationContext.User.Identity.Name ;
            System.Collections.Generic.IEnumerable<System.Security.Claims.Claim>? claims = ((System.Security.Claims.ClaimsPrincipal)applicationContext.User).Claims;
            string? VarBaseString = string.Empty;
            string? VarCatString = string.Empty;
            string? VarPrivateString = string.Empty;
            string? VarTokenString = string.Empty;

            // Only UserData claims count, and they are matched by Issuer. If several share an
            // issuer the last one wins, and a missing one leaves its setting empty.
            foreach (System.Security.Claims.Claim? claim in claims)
            {
                if (claim.Type == System.Security.Claims.ClaimTypes.UserData)

                {
                    if (claim.Issuer == "VarBase")
                    { VarBaseString = claim.Value; }
                    if (claim.Issuer == "VarCat")
                    { VarCatString = claim.Value; }
                    if (claim.Issuer == "VarPrivate")
                    { VarPrivateString = claim.Value; }
                    if (claim.Issuer == "VarToken")
                    { VarTokenString = claim.Value; }
                }

            }

            CALLAREL.Common.Modules.Security.Library.DatabaseSettings dbsett = new() { VerBase = VarBaseString, VerCat = VarCatString, VerPrivate = VarPrivateString, VerToken = VarTokenString };
            // This must happen before the fetch below so the DAL reads with these settings.
            dal.setDBSett(dbsett);



            using (LoadListMode)
        {
            var items = new List<MenuDto>();
            if (name == null)
            {
                items = dal.Fetch();
            }
            else
            {
                items = dal.Fetch(name);
            }
            foreach (var item in items)
            {
                Add(childDataPortal.FetchChild(item));
            }

        }

    }
    #endregion

}
