/*
 * Root editable list of RoleEdit children that loads all roles returned by IRoleDal and saves
 * every change in one transaction. Only the Administrator role may create, edit or delete the
 * list. After a save, and after an update finishes on the server, RoleList's cache is invalidated
 * so later reads see the change. The Saved handler is hooked in the constructor and hooked again
 * once the object is rebuilt from serialization.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Csla;
using Csla.Rules;
using Csla.Rules.CommonRules;
using GardeTro.Dal;
using GardeTro.Library.CslaBaseTypes;
using GardeTro.Library.Security;

namespace GardeTro.Library.Admin
{
    [Serializable]
    public class RoleEditBindingList : BusinessBindingListBase<RoleEditBindingList, RoleEdit>
    {
        /// <summary>
        /// Removes only the first role with this id and does nothing when none matches. A removed
        /// role that was already saved is deleted through its DeleteSelf when the list saves.
        /// </summary>
        public void Remove(int id)
        {
            foreach (var role in this)
            {
                if (role.RoleId == id)
                {
                    Remove(role);
                    break;
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first role with this id, or null when there is none.
        /// </summary>
        public RoleEdit GetRoleById(int id)
        {
            foreach (var role in this)
            {
                if (role.RoleId == id)
                    return role;
            }

            return null;
        }

        [ObjectAuthorizationRules]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void AddObjectAuthorizationRules()
        {
            BusinessRules.AddRule(typeof(RoleEditBindingList), new IsInRole(AuthorizationActions.CreateObject, Roles.Administrator));
            BusinessRules.AddRule(typeof(RoleEditBindingList), new IsInRole(AuthorizationActions.EditObject, Roles.Administrator));
            BusinessRules.AddRule(typeof(RoleEditBindingList), new IsInRole(AuthorizationActions.DeleteObject, Roles.Administrator));
        }

        /// <summary>
        /// Async form of GetRoles; both run the Fetch below through the data portal.
        /// </summary>
        public static async Task<RoleEditBindingList>
          GetRolesAsync([Inject] IDataPortal<RoleEditBindingList> dataPortal)
        {
            return await dataPortal.FetchAsync();
        }

        public RoleEditBindingList() 
        {
            Saved += Roles_Saved;
            // AllowNew lets bound controls add new rows to the list.
            this.AllowNew = true;
        }

        private void Roles_Saved(object sender, Csla.Core.SavedEventArgs e)
        {
            // Runs where Save was called, after the save finished.
            RoleList.InvalidateCache();
        }

        public static RoleEditBindingList GetRoles([Inject] IDataPortal<RoleEditBindingList> dataPortal)
        {
            return dataPortal.Fetch();
        }

        protected override void OnDeserialized()
        {
            base.OnDeserialized();
            Saved += Roles_Saved;
        }

        protected override void DataPortal_OnDataPortalInvokeComplete(DataPortalEventArgs e)
        {
            // Only on the server and only for Update, so the cache held there is also cleared and
            // not just the one on the caller's side.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server
            && e.Operation == DataPortalOperations.Update)
            {
                RoleList.InvalidateCache();
            }
        }

        #region Data Access

        [Fetch]
        private void Fetch([Inject] IRoleDal dal, [Inject] IChildDataPortal<RoleEdit> dataPortal)
        {
            // LoadListMode holds back list change notifications while the children are added; each
            // DTO becomes a RoleEdit through the child data portal.
            using (LoadListMode)
            {
                var items = dal.Fetch();
                foreach (var item in items)
                {
                    Add(dataPortal.FetchChild(item));
                }
            }
        }

        [Update]
        [Transactional(TransactionalTypes.TransactionScope)]
        private void Update()
        {
            // Child_Update saves the removed children first, then inserts or updates the rest, all
            // inside the one TransactionScope set by the attribute.
            using (LoadListMode)
            {
                Child_Update();
            }
        }

        #endregion
    }
}
