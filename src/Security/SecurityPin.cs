/*
 * Plain holder for a security PIN plus the branch and database settings that a successful
 * verification attaches to it. SessionManager.PinVerify replaces an unverified instance with a
 * populated one.
 */
using System.ComponentModel.DataAnnotations;
using CALLAREL.Common.Modules.Security.Library;
using GardeTro.Dal;
using GardeTro.Dal.Security;

namespace GardeTro.Library.Security
{
    public class SecurityPin : ISecurityPin
    {
        private string _securityPINCode = string.Empty;
        public SecurityPin()
        {

        }

        /// <summary>
        /// A null or empty code leaves the field empty, because the setter ignores such values.
        /// </summary>
        public SecurityPin(string securityPINCode)
        {
            SecurityPINCode = securityPINCode;
            Verified = PinCodeVerification.Unverified;
        }

        public SecurityPin(string securityPINCode, Guid branchIdGuid, string varToken, string varPrivate, string varCat, string varBase, PinCodeVerification verified)
        {
            SecurityPINCode = securityPINCode;
            BranchIdGuid = branchIdGuid;
            VarToken = varToken;
            VarPrivate = varPrivate;
            VarCat = varCat;
            VarBase = varBase;
            Verified = verified;

        }
        [Required]
        public string SecurityPINCode
        {
            get { return _securityPINCode; }
            set
            {
                // Null or empty input keeps the previous value. Otherwise surrounding spaces are
                // trimmed, so " 1234 " is stored as "1234".
                if (!string.IsNullOrEmpty(value))
                    _securityPINCode = value.Trim();
            }
        }

        public Guid BranchIdGuid { get; set; }
        public byte[] SecurityPINCodeBytes
        {
            get
            {
                // Computed on every read. An empty code gives a zero-length array instead of a
                // hash.
                if (_securityPINCode.Length > 0)
                    return CALLARELHashManager.GetSHA512Hash(_securityPINCode);
                else
                    return new byte[0];
            }
        }

        public string VarToken { get; set; }

        public string VarPrivate { get; set; }

        public string VarCat { get; set; }

        public  string VarBase { get; set; }

        /// <summary>
        /// Only the constructors can set this. The parameterless one leaves it at the enum's
        /// default.
        /// </summary>
        public PinCodeVerification Verified { get; private set; }

    }
}
