/*
 * Read-only holder for one DAL lookup keyed by a menu string: Fetch passes that string to
 * IMenuCardJSONInfoDal and keeps the JsonResult text and PathAndFile it returns.
 */
using Csla;
using GardeTro.Dal;

namespace GardeTro.Library
{
    [Serializable]
    public class MenuCardJSONInfo : ReadOnlyBase<MenuCardJSONInfo>
    {
        public string JsonResult
        {
            get => GetProperty(JsonResultProperty);
            private set => LoadProperty(JsonResultProperty, value);
        }

        public static readonly PropertyInfo<string> JsonResultProperty = RegisterProperty<string>(nameof(JsonResult));
        public string PathAndFile
        {
            get => GetProperty(PathAndFileProperty);
            private set => LoadProperty(PathAndFileProperty, value);
        }

        public static readonly PropertyInfo<string> PathAndFileProperty = RegisterProperty<string>(nameof(PathAndFile));

        public override string ToString()
        {
            return PathAndFile;
        }
        #region Data Access

        public static async Task<MenuCardJSONInfo> GetMenuCardJSONAsync(string menu, [Inject] IDataPortal<MenuCardJSONInfo> dataPortal)
        {
            // The menu string is the only criteria and selects the Fetch(string) handler below.
            return await dataPortal.FetchAsync(menu);
        }

        [Fetch]
        void Fetch(string menu, [Inject] IMenuCardJSONInfoDal dal)
        {
            // If the DAL returns null, the next line throws NullReferenceException.
            var result = dal.Fetch(menu);
            JsonResult = result.JsonResult;
            PathAndFile = result.PathAndFile;
        }
        #endregion

    }
}
