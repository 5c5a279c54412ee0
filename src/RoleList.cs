using System;
using Csla;
using Csla.Security;
using GardeTro.Dal;
namespace GardeTro.Library
{
    /// <summary>
    /// RoleList to handle list available of the systems roles
    /// </summary>
    [Serializable]
    public class RoleList : NameValueListBase<int, string>
    {
        #region Cache mgmt
        /// <summary>
        /// One static cache per process, shared by every caller.
        /// </summary>
        private static RoleList CachedList;

        /// <summary>
        /// The login name the cached list was loaded for; null when it holds all roles.
        /// </summary>
        private static string CachedLoginName;

        public static void InvalidateCache()
        {
            // The next CacheList or CacheListAsync call reloads from the DAL.
            CachedList = null;
        }

        internal static void SetCache(RoleList list, string loginname = null)
        {
            CachedList = list;
            CachedLoginName = loginname;
        }

        internal static bool IsCached
        {
            get { return CachedList != null; }
        }

        public static RoleList GetCachedList()
        {
            if (IsCached)
            {
                // Throws unless one of the CacheList methods has run first.
                return CachedList;
            }
            else
                throw new InvalidOperationException("RoleList must be cached before use");
        }
        #endregion

        /// <summary>
        /// This will return the default role in the role list. The default
        /// role is the first role in the cached list.
        /// </summary>
        public static int DefaultRole()
        {
            RoleList all = GetCachedList();
            if (all.Count > 0)
            {
                // The first entry comes in the order the DAL returned. An empty list throws
                // instead of returning 0.
                return all[0].Key;
                
            }
            else
                throw new InvalidOperationException("No roles available; default role can not be returned");
        }

        #region Data Access

        /// <summary>
        /// Adds the object authorization rules.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [Csla.ObjectAuthorizationRules]
        public static void AddObjectAuthorizationRules()
        {
        }
        /// <summary>
        /// Not cached; every call goes through the portal.
        /// </summary>
        public static async Task<RoleList> GetRoleListAsync(string loginname, IDataPortal<RoleList> dataPortal)
        {
            return await dataPortal.FetchAsync(loginname);
        }

        /// <summary>
        /// Returns a list of NameValuePair objects, which contain the
        /// names and values of the available roles.
        /// </summary>
        public static async Task<RoleList> CacheListAsync(IDataPortal<RoleList> dataPortal)
        {
            // use cached list if available and not loaded for one login
            if (!IsCached || CachedLoginName != null)
            {
                // cache not set, so load data
                SetCache(await dataPortal.FetchAsync());
            }
            return CachedList;
        }
        /// <summary>
        /// The cached list is reloaded when it was loaded for another login, or for all roles.
        /// </summary>
        public static async Task<RoleList> CacheListAsync(string loginname, IDataPortal<RoleList> dataPortal)
        {
            // use cached list if available for this login
            if (!IsCached || CachedLoginName != loginname)
            {
                // cache not set, so load data
                SetCache(await dataPortal.FetchAsync(loginname), loginname);
            }
            return CachedList;
        }

        public static RoleList CacheList(IDataPortal<RoleList> dataPortal)
        {
            // use cached list if available and not loaded for one login
            if (!IsCached || CachedLoginName != null)
            {
                // cache not set, so load data
                SetCache(dataPortal.Fetch());
            }
            return CachedList;
        }
        /// <summary>
        /// Takes no criteria, as the parameterless CacheList calls pass none, and loads all roles.
        /// </summary>
        [Fetch]
        private void Fetch([Inject] IRoleDal dal)
        {
            using (LoadListMode)
            {
                foreach (var dto in dal.Fetch())
                    Add(new NameValuePair(dto.RoleId, dto.RoleName));
            }
        }
        [Fetch]
        void Fetch(string loginname, [Inject] IRoleDal dal)
        {
            using (LoadListMode)
            {
                foreach (var dto in dal.Fetch(loginname))
                    Add(new NameValuePair(dto.RoleId, dto.RoleName));
            }
        }
        #endregion // Data Access
    }
}
