// Stand-in for System.DirectoryServices.AccountManagement (the Windows sign-in check of the
// machine's or a domain's accounts) on Linux: PrincipalContext.ValidateCredentials checks the
// user and password against the accounts file (out/Windows/accounts.txt, next to out/Agent and
// out/Configurator), one "user:password" line per machine account and "DOMAIN\user:password"
// per domain account. Whatever is not listed is refused.
using System.IO;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine,
        Domain,
        ApplicationDirectory
    }

    public class PrincipalContext : IDisposable
    {
        private readonly ContextType contextType;
        private readonly string name;

        public PrincipalContext(ContextType contextType) : this(contextType, null)
        {
        }

        public PrincipalContext(ContextType contextType, string name)
        {
            this.contextType = contextType;
            this.name = name;
        }

        public bool ValidateCredentials(string userName, string password)
        {
            string file = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Windows", "accounts.txt"));
            string account = contextType == ContextType.Machine ? userName : name + "\\" + userName;
            return File.Exists(file) && File.ReadAllLines(file).Any(line =>
            {
                int colon = line.IndexOf(':');
                return colon > 0 && line.Substring(0, colon).Equals(account, StringComparison.OrdinalIgnoreCase) && line.Substring(colon + 1) == password;
            });
        }

        public void Dispose()
        {
        }
    }
}
