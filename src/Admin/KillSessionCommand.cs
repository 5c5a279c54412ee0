/*
 * Command that carries a login name to the kill-session data access layer and turns the numeric
 * result into a status message. KillSession builds it from a DTO and executes it through the data
 * portal.
 */
using Csla;
using CALLAREL.Common.Modules.Security.Library;
using GardeTro.Dal;

namespace GardeTro.Library.Admin;

[Serializable]
public class KillSessionCommand : CommandBase<KillSessionCommand>
{
    #region Properties

    public static readonly PropertyInfo<string> LogNameProperty = RegisterProperty<string>(p => p.LogName);

    public string LogName
    {
        get => ReadProperty(LogNameProperty);
        // LoadProperty stores the value without running rules or raising change events, which
        // suits a command that only moves data.
        set => LoadProperty(LogNameProperty, value);
    }
    public static readonly PropertyInfo<int> ErrNoProperty = RegisterProperty<int>(p => p.ErrNo);
    public int ErrNo
    {
        get => ReadProperty(ErrNoProperty);
        set => LoadProperty(ErrNoProperty, value);
    }

    public static readonly PropertyInfo<string> KillSessionMsgProperty = RegisterProperty<string>(p => p.KillSessionMsg);


    public string KillSessionMsg
    {
        get => ReadProperty(KillSessionMsgProperty);
        set => LoadProperty(KillSessionMsgProperty, value);
    }

    #endregion

    #region Factory Methods

    [Create]
    [RunLocal]
    void Create(KillSessionDto item)
    {
        LogName = item.LogName;
        ErrNo = item.ErrNo;

     
    }


    #endregion
    /// <summary>
    /// Executes LogOffKillSession logic
    /// Based on the custom type argument that implements IKillSessionDal, calls 
    /// the appropriate prodecure or method.
    /// </summary>
    /// <param name="dal"></param>
    [Execute]
    KillSessionCommand Execute([Inject] IKillSessionDal dal)
    {
        // Only LogName goes to the DAL, and the ErrNo copied in at create time is replaced by
        // whatever the DAL returns.
        var dto = new KillSessionDto { LogName = this.LogName };
        KillSessionDto item = dal.KillSessionCommand(dto);


        ErrNo = item.ErrNo;
        // The returned number is cast to the result enum before the lookup; a cast from int never
        // throws, so a number with no named member still reaches the lookup.
        KillSessionMsg = ExceptionMsgDictionary.GetKillSessionStatusMsg((KILLSESSIONRESULTS)(item.ErrNo));
        return this;
    }
}
