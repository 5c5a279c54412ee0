/*
 * Read-only list of running sessions, filled in one fetch: the running-session data layer returns
 * rows and each is turned into a RunningSessionInfo through the child data portal.
 */
using Csla;
using GardeTro.Dal;
using GardeTro.Library.Security;

namespace GardeTro.Library.Admin
{
  [Serializable]
  public class RunningSessionList : ReadOnlyListBase<RunningSessionList, RunningSessionInfo>
  {
    #region Factory Methods
    public static async Task<RunningSessionList> GetRunningSessionListAsync([Inject] IDataPortal<RunningSessionList> dataPortal)
    {
      return await dataPortal.FetchAsync();
    }
    #endregion

    #region Data access

    // called to load data from the database
    [Fetch]
    private void Fetch([Inject] IRunningSessionDal dal,
    [Inject] IChildDataPortal<RunningSessionInfo> childDataPortal)
    {
      // LoadListMode lets the otherwise read-only list accept the Add calls below.
      using (LoadListMode)
      {
        var data = dal.Fetch();
        foreach (var item in data)
          Add(childDataPortal.FetchChild(item));
      }
    }
    #endregion
  }
}
