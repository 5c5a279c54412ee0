/*
 * Holds the editable list of RoleMenu children, each matched by a menu id and role id pair. A
 * fetch asks the role-menu data layer for rows by login name and the role being edited, and turns
 * each row into a child through the child data portal. A save then walks the children with
 * Child_Update. Only the Administrator role may create, edit or delete the list.
 */
using Csla;
using Csla.Rules;
using Csla.Rules.CommonRules;

using GardeTro.Dal;
using GardeTro.Library.Security;

using System.ComponentModel;

namespace GardeTro.Library.Admin
{
  [Serializable]
  public class RoleMenus : BusinessListBase<RoleMenus, RoleMenu>
  {
    public void Remove(string menuid, int roleid)
    {
      foreach (var prop in this)
      {
        if (prop.MenuId == menuid && prop.RoleId == roleid)
        {
          // Stops after the first match, since removing an item changes the list being enumerated
          // and the loop must not go on over it.
          Remove(prop);
          break;
        }
      }
    }

    public bool Contains(int roleId)
    {
      // True when any entry has this role, whatever its menu id.
      return this.Where(r => r.RoleId == roleId).Count() > 0;
    }

    public RoleMenu GetRoleMenuById(string menuid, int roleid)
    {
      foreach (var prop in this)
        if (prop.MenuId == menuid && prop.RoleId == roleid)
          return prop;
      return null;
    }

    #region Authorization Rules

    [EditorBrowsable(EditorBrowsableState.Never)]
    [ObjectAuthorizationRules]
    public static void AddObjectAuthorizationRules()
    {
      BusinessRules.AddRule(typeof(RoleMenus), new IsInRole(AuthorizationActions.CreateObject, Roles.Administrator));
      BusinessRules.AddRule(typeof(RoleMenus), new IsInRole(AuthorizationActions.DeleteObject, Roles.Administrator));
      BusinessRules.AddRule(typeof(RoleMenus), new IsInRole(AuthorizationActions.EditObject, Roles.Administrator));
    }

    #endregion

    #region Factory Methods

    public static async Task<RoleMenus> GetRoleMenusAsync(string loginname, int role2edit, [Inject] IDataPortal<RoleMenus> dataPortal)
    {
      return await dataPortal.FetchAsync(loginname, role2edit);
    }

    #endregion

    public RoleMenus()
    {
      // New items can't be added through the list's own add-new support.
      AllowNew = false;
    }

    #region Data Access

    // called to load data from the database
    [Fetch]
    private void Fetch(string loginname, int role2edit, [Inject] IRoleMenuDal dal, [Inject] IChildDataPortal<RoleMenu> childDataPortal)
    {
      using (LoadListMode)
      {
        var data = dal.Fetch(loginname, role2edit);
        foreach (var item in data)
          Add(childDataPortal.FetchChild(item));
      }
    }

    [Update]
    [Transactional(TransactionalTypes.Manual)]
    private void Update()
    {
      using (LoadListMode)
      {
        // Runs inside LoadListMode and under a manual transaction, so any transaction is left to
        // the data layer.
        Child_Update();
      }
    }
    #endregion

    public static RoleMenus GetRoles(string loginname, int role2edit, [Inject] IDataPortal<RoleMenus> dataPortal)
    {
      return dataPortal.Fetch(loginname, role2edit);
    }
  }
}
