using System;
using Csla;
using Csla.Security;
using GardeTro.Dal;
namespace GardeTro.Library
{
    /// <summary>
    /// Name/value list of role types, keyed by RoleTypeId with Descript as the text.
    /// </summary>
    [Serializable]
    public class RoleTypeList : NameValueListBase<int, string>
    {
        #region Cache mgmt
        /// <summary>
        /// A single static cache per process, kept separate from RoleList's cache.
        /// </summary>
        private static RoleTypeList CachedList;

        public static void InvalidateCache()
        {
            CachedList = null;
        }

        internal static void SetCache(RoleTypeList list)
        {
            CachedList = list;
        }

        internal static bool IsCached
        {
            get { return CachedList != null; }
        }

        public static RoleTypeList GetCachedList()
        {
            if (IsCached)
            {
                return CachedList;
            }
            else
                throw new InvalidOperationException("RoleTypeList must be cached before use");
        }
        #endregion
        /// <summary>
        /// This will return the default role type in the list. The default
        /// role type is the first one in the cached list.
        /// </summary>
        public static int DefaultRole()
        {
            RoleTypeList all = GetCachedList();
            if (all.Count > 0)
            {
                // Picks the first role type in DAL order. An empty list throws.
                return all[0].Key;

            }
            else
                throw new InvalidOperationException("No roletypes available; default role can not be returned");
        }

        #region Data Access

        /// <summary>
        /// Loads only on the first call, or after InvalidateCache. Later calls return the same
        /// instance.
        /// </summary>
        public static async Task<RoleTypeList> CacheListAsync([Inject] IDataPortal<RoleTypeList> dataPortal)
        {
            // use cached list if available
            if (!IsCached)
            {
                // cache not set, so load data
                SetCache(await dataPortal.FetchAsync());
            }
            return CachedList;
        }

        public static RoleTypeList CacheList([Inject] IDataPortal<RoleTypeList> dataPortal)
        {
            // use cached list if available
            if (!IsCached)
            {
                // cache not set, so load data
                SetCache(dataPortal.Fetch());
            }
            return CachedList;
        }

        /// <summary>
        /// Returns a list of NameValuePair objects, which contain the
        /// names and values of the available role types.
        /// </summary>
        [Fetch]
        private void Fetch([Inject] IRoleTypeDal dal)
        {
            // LoadListMode allows Add on the read-only list while it loads.
            using (LoadListMode)
            {
                foreach (var dto in dal.Fetch())
                    Add(new NameValuePair(dto.RoleTypeId, dto.Descript));
            }
        }
        #endregion // Data Access
    }
}
