/*
 * Carries a password-reset request from the caller to the data layer and brings back its outcome.
 * A caller first fills the command from a ResetPasswordDto through the local Create, then executes
 * it. Execute sends six of the stored values to IResetPasswordDal, copies LStatus, LogUID and
 * LogLevel from the returned result onto the command, and turns LStatus into a readable text in
 * ResetPassMsg. The caller reads these results from the command instance that the execute call
 * returns.
 */
using System;
using Csla;
using GardeTro.Dal;

namespace GardeTro.Library.Admin
{
    [Serializable]
    public class ResetPasswordCommand : CommandBase<ResetPasswordCommand>
    {
        /// <summary>
        /// Every property here reads with ReadProperty and writes with LoadProperty, so getting or
        /// setting runs no authorization or business rules.
        /// </summary>
        public static readonly PropertyInfo<string> LogNameProperty = RegisterProperty<string>(nameof(LogName));
        public string LogName
        {
            get { return ReadProperty(LogNameProperty); }
            set { LoadProperty(LogNameProperty, value); }
        }

        public static readonly PropertyInfo<string> LogIdProperty = RegisterProperty<string>(nameof(LogId));
        public string LogId
        {
            get { return ReadProperty(LogIdProperty); }
            set { LoadProperty(LogIdProperty, value); }
        }

        public static readonly PropertyInfo<string> LUProperty = RegisterProperty<string>(nameof(LU));
        public string LU
        {
            get { return ReadProperty(LUProperty); }
            set { LoadProperty(LUProperty, value); }
        }

        /// <summary>
        /// Password and Hash are byte arrays handed to the data layer as they are; the command
        /// neither hashes nor checks them.
        /// </summary>
        public static readonly PropertyInfo<byte[]> PasswordProperty = RegisterProperty<byte[]>(nameof(Password));
        public byte[] Password
        {
            get { return ReadProperty(PasswordProperty); }
            set { LoadProperty(PasswordProperty, value); }
        }

        public static readonly PropertyInfo<byte[]> HashProperty = RegisterProperty<byte[]>(nameof(Hash));
        public byte[] Hash
        {
            get { return ReadProperty(HashProperty); }
            set { LoadProperty(HashProperty, value); }
        }

        public static readonly PropertyInfo<string> ModifiedByProperty = RegisterProperty<string>(nameof(ModifiedBy));
        public string ModifiedBy
        {
            get { return ReadProperty(ModifiedByProperty); }
            set { LoadProperty(ModifiedByProperty, value); }
        }

        /// <summary>
        /// LStatus, LogUID and LogLevel act as outputs: Create copies them from the input DTO, but
        /// Execute does not send them and replaces them with the data layer's result.
        /// </summary>
        public static readonly PropertyInfo<int> LStatusProperty = RegisterProperty<int>(nameof(LStatus));
        public int LStatus
        {
            get { return ReadProperty(LStatusProperty); }
            set { LoadProperty(LStatusProperty, value); }
        }

        public static readonly PropertyInfo<int> LogUIDProperty = RegisterProperty<int>(nameof(LogUID));
        public int LogUID
        {
            get { return ReadProperty(LogUIDProperty); }
            set { LoadProperty(LogUIDProperty, value); }
        }

        public static readonly PropertyInfo<int> LogLevelProperty = RegisterProperty<int>(nameof(LogLevel));
        public int LogLevel
        {
            get { return ReadProperty(LogLevelProperty); }
            set { LoadProperty(LogLevelProperty, value); }
        }

        /// <summary>
        /// Set only in Execute, from the status returned by the data layer.
        /// </summary>
        public static readonly PropertyInfo<string> ResetPassMsgProperty = RegisterProperty<string>(nameof(ResetPassMsg));
        public string ResetPassMsg
        {
            get { return ReadProperty(ResetPassMsgProperty); }
            set { LoadProperty(ResetPassMsgProperty, value); }
        }

        /// <summary>
        /// RunLocal keeps this create on the calling side without a data portal trip; it only
        /// copies the DTO's fields onto the command and touches no data store.
        /// </summary>
        [Create, RunLocal]
        private void Create(ResetPasswordDto item)
        {
            LogId = item.LogId;
            LU = item.LU;
            LogName = item.LogName;
            Password = item.Password;
            Hash = item.Hash;
            ModifiedBy = item.ModifiedBy;
            LStatus = item.LStatus;
            LogUID = item.LogUID;
            LogLevel = item.LogLevel;
        }

        [Execute]
        private ResetPasswordCommand Execute([Inject] IResetPasswordDal dal)
        {
            // Only LogId, LU, LogName, Password, Hash and ModifiedBy go into the DTO sent, so its
            // three integer fields stay at their defaults of zero.
            var resetresult = dal.ResetPasswordCommand(
                new ResetPasswordDto 
                    { LogId = this.LogId, LU = this.LU, LogName = this.LogName, 
                        Password = this.Password, Hash = this.Hash, ModifiedBy = this.ModifiedBy });
            this.LStatus = resetresult.LStatus;
            this.LogUID = resetresult.LogUID;
            this.LogLevel = resetresult.LogLevel;
            // LStatus from the result is cast to RESETPASSRESULTS to pick the message, so it must
            // hold a value of that enum.
            this.ResetPassMsg = 
                CALLAREL.Common.Modules.Security.Library.ExceptionMsgDictionary.
                GetResetPassStatusMsg((CALLAREL.Common.Modules.Security.Library.RESETPASSRESULTS)resetresult.LStatus);
            // Returning this hands the updated command back to the data portal as the result of
            // the execute call.
            return this;
        }
    }
}
