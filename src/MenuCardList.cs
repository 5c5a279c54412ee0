using Csla;
using GardeTro.Dal;
using System.ComponentModel;

namespace GardeTro.Library
{
    /// <summary>
    /// Read-only list of all menu items, one MenuCardInfo per DTO.
    /// </summary>
    [Serializable]
    public class MenuCardList : ReadOnlyListBase<MenuCardList, MenuCardInfo>
    {
        /// <summary>
        /// branchid is passed to the portal and taken by the Fetch handler below.
        /// </summary>
        public static async Task<MenuCardList> GetMenuCardListAsync(int branchid, IDataPortal<MenuCardList> dataPortal)
        {
            return await dataPortal.FetchAsync(branchid);
        }
        public bool HasExpand(int parentmenucardId)
        {
            // If no item has that id, FirstOrDefault returns null and reading HasExpand throws
            // NullReferenceException.
            return this.Where(p => p.MenuCardId == parentmenucardId).FirstOrDefault().HasExpand;
        }

        #region Data Access

        /// <summary>
        /// Adds the object authorization rules.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Csla.ObjectAuthorizationRules]
        public static void AddObjectAuthorizationRules()
        {
        }
        // This is the server-side data access code - it is safe to reference DAL assemblies

        [Fetch]
        void Fetch(int branchid, [Inject] IMenuCardDal dal, [Inject] IChildDataPortal<MenuCardInfo> dataPortal)
        {
            // LoadListMode allows Add on a read-only list and suppresses change notifications
            // during the load.
            using (LoadListMode)
            {
                foreach (MenuCardDto item in dal.Fetch())
                {
                    Add(dataPortal.FetchChild(item));
                }
            }
        }

        #endregion // Data Access
    }
}
