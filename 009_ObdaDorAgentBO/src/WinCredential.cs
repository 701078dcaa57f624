/*
 * Holds a Windows username and password as a data-contract object; choosing the system credential
 * type replaces the supplied name with the current process identity and blanks the password.
 */
using System.Security.Principal;
using System.Runtime.Serialization;

namespace ObdaDor.Agent.BO
{
    [DataContract]
    public class WinCredential
    {
        public enum CredentialType
        {
            NT_AUTHORITY_SYSTEM = 1,
            Custom
        }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public CredentialType CredentialTypeValue { get; set; }

        public WinCredential() { }

        public WinCredential(string username, string password, CredentialType credentialType)
            : this(0, username, password, credentialType) { }

        public WinCredential(int id, string username, string password, CredentialType credentialType)
        {
            CredentialTypeValue = credentialType;

            if (credentialType == CredentialType.NT_AUTHORITY_SYSTEM)
            {
                // Disposing the identity after reading Name releases its token, and the copied
                // name string stays usable.
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                    Username = identity.Name;
                Password = string.Empty;
            }
            else
            {
                // The custom type stores the given values unchanged, including null.
                Username = username;
                Password = password;
            }
        }
    }
}
