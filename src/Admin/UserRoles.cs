/*
 * Editable list of a user's UserRole children, loaded by user id through the user-role data layer
 * and searched by role id.
 */
using Csla;

using GardeTro.Dal;
using GardeTro.Library.Security;

namespace GardeTro.Library.Admin
{
  [Serializable]
  public class UserRoles : BusinessListBase<UserRoles, UserRole>
  {
    public void Remove(int id)
    {
      foreach (var prop in this)
      {
        if (prop.RoleId == id)
        {
          // Only the first entry with this role id is removed; the break ends the loop once the
          // list has changed.
          Remove(prop);
          break;
        }
      }
    }

    public bool Contains(int roleId)
    {
      return this.Where(r => r.RoleId == roleId).Count() > 0;
    }

    public UserRole GetRoleById(int id)
    {
      foreach (var prop in this)
        if (prop.RoleId == id)
          return prop;
      // Returns null when no role matches.
      return null;
    }

    #region Data Access

    [FetchChild]
    private void Fetch(int userid, [Inject] IUserRoleDal dal,
    [Inject] IChildDataPortal<UserRole> childDataPortal)
    {
      using (LoadListMode)
      {
        var data = dal.Fetch(userid);
        foreach (var item in data)
          Add(childDataPortal.FetchChild(item));
      }
    }
    #endregion
  }
}
