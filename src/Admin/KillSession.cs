/*
 * Editable object for ending a named login session. A caller creates it through the data portal
 * and sets LogName, then passes it to KillSessionAsync. That method runs KillSessionCommand and
 * copies the resulting error number and message back onto the same instance.
 */
using Csla;
using System.ComponentModel.DataAnnotations;
using GardeTro.Library.CslaBaseTypes;
using GardeTro.Dal;

using CALLAREL.Common.Modules.Security.Library;

namespace GardeTro.Library.Admin;

/// <summary>
/// Kill Session
/// </summary>
[Serializable]
public class KillSession : CslaBaseTypes.BusinessBase<KillSession>
{
    #region Properties

    public static readonly PropertyInfo<string> LogNameProperty = RegisterProperty<string>(p => p.LogName);

    [Required]
    public string LogName
    {
        get => GetProperty(LogNameProperty);
        set => SetProperty(LogNameProperty, value);
    }
    /// <summary>
    /// Set only from the command's result. It stays 0 on a newly created object and is sent along
    /// with LogName in the DTO.
    /// </summary>
    public static readonly PropertyInfo<int> ErrNoProperty = RegisterProperty<int>(p => p.ErrNo);
    public int ErrNo
    {
        get => GetProperty(ErrNoProperty);
        private set => SetProperty(ErrNoProperty, value);
    }

    public static readonly PropertyInfo<string> KillSessionMsgProperty = RegisterProperty<string>(p => p.KillSessionMsg);

    public string KillSessionMsg
    {
        get => GetProperty(KillSessionMsgProperty);
        set => SetProperty(KillSessionMsgProperty, value);
    }

    #endregion

    #region Factory Methods

    public override string ToString()
    {
        return this.LogName;
    }

    //Creates a new instance of KillSession.
    public static async Task<KillSession> NewKillSessionAsync(IDataPortal<KillSession> dataPortal)
    {
        return await dataPortal.CreateAsync();
    }

    /// <summary>
    /// Runs on the client without a trip to the server and sets nothing, so every property keeps
    /// its default until the caller assigns LogName.
    /// </summary>
    [Create]
    [RunLocal]
    private void Create()
    {


    }

    //Executes the command.
    public static async Task<KillSession> KillSessionAsync(KillSession rp, IDataPortal<KillSessionCommand> dataPortal)
    {
        var dto = new GardeTro.Dal.KillSessionDto

        {
            LogName = rp.LogName,
            ErrNo = rp.ErrNo

        };

        // Two portal calls are needed: CreateAsync builds the command from the DTO locally, then
        // ExecuteAsync runs it and returns a new command instance, so results are read from the
        // reassigned cmd.
        var cmd = await dataPortal.CreateAsync(dto);
        cmd = await dataPortal.ExecuteAsync(cmd);
        rp.ErrNo = cmd.ErrNo;
        rp.KillSessionMsg = cmd.KillSessionMsg;

        return rp;
    }

    #endregion
}
