/*
 * Editable object that prepares a password reset for one account. Create fills the login name, LU,
 * password bytes and hash from an injected IResetPassAttrib and records who made the change, and
 * the caller then sets LogId. ResetPasswordAsync sends everything to ResetPasswordCommand and
 * copies the status, user id, level and message back onto the same instance.
 */
using Csla;

using System.ComponentModel.DataAnnotations;
using GardeTro.Library.CslaBaseTypes;
using GardeTro.Dal;

using CALLAREL.Common.Modules.Security.Library;



namespace GardeTro.Library.Admin;

[Serializable]
public class ResetPassword : CslaBaseTypes.BusinessBase<ResetPassword>
{

    #region Properties


    public static readonly PropertyInfo<string> LogNameProperty = RegisterProperty<string>(p => p.LogName);
    public string LogName
    {
        get => GetProperty(LogNameProperty);
        // Private setters that use LoadProperty fill values without running rules or marking the
        // object dirty, whereas the SetProperty setters below do both.
        private set => LoadProperty(LogNameProperty, value);
    }


    public static readonly PropertyInfo<string> LogIdProperty = RegisterProperty<string>(p => p.LogId);
    /// <summary>
    /// Under the DataAnnotations Required rule an empty string counts as missing, so a freshly
    /// created object is invalid until the caller assigns a non-empty LogId.
    /// </summary>
    [Required]
    public string LogId
    {
        get => GetProperty(LogIdProperty);
        set => SetProperty(LogIdProperty, value);
    }

    public static readonly PropertyInfo<string> LUProperty = RegisterProperty<string>(p => p.LU);
    public string LU
    {
        get => GetProperty(LUProperty);
        private set => LoadProperty(LUProperty, value);
    }
    public static readonly PropertyInfo<byte[]> PasswordProperty = RegisterProperty<byte[]>(p => p.Password);
    public byte[] Password
    {
        get => GetProperty(PasswordProperty);
        private set => SetProperty(PasswordProperty, value);
    }

    public static readonly PropertyInfo<byte[]> HashProperty = RegisterProperty<byte[]>(p => p.Hash);
    public byte[] Hash
    {
        get => GetProperty(HashProperty);
        private set => LoadProperty(HashProperty, value);
    }



    public static readonly PropertyInfo<string> ModifiedByProperty = RegisterProperty<string>(p => p.ModifiedBy);
    public string ModifiedBy
    {
        get => GetProperty(ModifiedByProperty);
        set => SetProperty(ModifiedByProperty, value);
    }

    public static readonly PropertyInfo<int> LStatusProperty = RegisterProperty<int>(p => p.LStatus);
    public int LStatus
    {
        get => GetProperty(LStatusProperty);
        private set => SetProperty(LStatusProperty, value);
    }

    public static readonly PropertyInfo<int> LogUIDProperty = RegisterProperty<int>(p => p.LogUID);
    public int LogUID
    {
        get => GetProperty(LogUIDProperty);
        private set => SetProperty(LogUIDProperty, value);
    }

    public static readonly PropertyInfo<int> LogLevelProperty = RegisterProperty<int>(p => p.LogLevel);
    public int LogLevel
    {
        get => GetProperty(LogLevelProperty);
        private set => SetProperty(LogLevelProperty, value);
    }

    public static readonly PropertyInfo<string> ResetPassMsgProperty = RegisterProperty<string>(p => p.ResetPassMsg);
    public string ResetPassMsg
    {
        get => GetProperty(ResetPassMsgProperty);
        set => SetProperty(ResetPassMsgProperty, value);
    }

    #endregion

    #region Factory Methods
    /// <summary>
    /// Held so Create can call the attribute provider, and nothing else in the class reads it.
    /// </summary>
    IResetPassAttrib _resetPassAttrib;

    public override string ToString()
    {
        // Returns the LogId text, which is empty right after Create.
        return this.LogId.ToString();
    }

    //Creates a new instance of ResetPassword.
    public static async Task<ResetPassword> NewResetPasswordAsync(string username, IDataPortal<ResetPassword> dataPortal)
    {
        return await dataPortal.CreateAsync(username);
    }


    [Create]
    [RunLocal]
    void Create([Inject] IResetPassAttrib resetPassAttrib, string username)
    {

       

        _resetPassAttrib = resetPassAttrib;
        LogId = string.Empty;
        // LU must be set before the next line, because GetLogNameString derives LogName from it.
        LU = _resetPassAttrib.GetLUString();
        LogName = _resetPassAttrib.GetLogNameString(LU);
        Password = _resetPassAttrib.GetPasswordString();
        Hash = _resetPassAttrib.GetHashString();
   
   
        // ModifiedBy comes from the username passed to NewResetPasswordAsync, not from the
        // attribute provider.
        ModifiedBy = username;
    }


    //Executes the command.
    public static async Task<ResetPassword> ResetPasswordAsync(ResetPassword rp, IDataPortal<ResetPasswordCommand> dataPortal)
    {
        // LStatus, LogUID and LogLevel are sent as they stand, and on an object that has not been
        // through a reset they are still 0.
        var dto = new GardeTro.Dal.ResetPasswordDto
        {
            LogName = rp.LogName,
            LogId = rp.LogId,
            LU = rp.LU,
            Password = rp.Password,
            Hash = rp.Hash,
            ModifiedBy = rp.ModifiedBy,
            LStatus = rp.LStatus,
            LogUID = rp.LogUID,
            LogLevel = rp.LogLevel
        };

        var cmd = await dataPortal.CreateAsync(dto);
        // ExecuteAsync returns a new command instance, so results are read from the reassigned cmd
        // rather than the one created above.
        cmd = await dataPortal.ExecuteAsync(cmd);

        // rp itself is changed and also returned, so the caller's reference and the result are the
        // same object.
        rp.LStatus = cmd.LStatus;
        rp.LogUID = cmd.LogUID;
        rp.LogLevel = cmd.LogLevel;

        rp.ResetPassMsg = cmd.ResetPassMsg;
  

        return rp;
    }


    #endregion
}
