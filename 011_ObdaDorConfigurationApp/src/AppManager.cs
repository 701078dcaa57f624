/*
 * Manages the local agent Windows service and checks connectivity for a configuration application.
 * The service is found through a WMI query on the loopback address. Its properties are copied into
 * LocalAgent, and its logon account and running state can be changed through WMI methods. Remote
 * hosts are checked by ping, WMI, SQL and API probes, either directly or through a pipe client.
 * Account licenses are validated against a web service and then saved as JSON through Repository.
 * Hosts is cached on first read and replaced by LoadData, and LocalAgent is re-read after each
 * account change and after each successful start or stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObdaDor.Agent.BO;
using ObdaDor.Utils;
using ObdaDor.Agent.BL;
using ObdaDor.Agent.DAL;
using System.Net;
using System.Management;
using System.Net.NetworkInformation;
using System.Web.Script.Serialization;
using System.Configuration;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;

namespace ObdaDor.Configuration.App
{
    public class AppManager
    {
        /// <summary>
        /// The service is looked up under this name first and under the older name below only as a
        /// fallback.
        /// </summary>
        private const string AGENT_SERVICE_NAME = "RenbeRaAgentService";
        private const string AGENT_SERVICE_NAME_OLD = "ObdaDorAgentService";

        public static bool ShouldReload { get; set; }

        /// <summary>
        /// Snapshot of the agent service's properties, replaced on each LoadLocalAgent call; it is
        /// null when the service was not found or its properties could not be read.
        /// </summary>
        public static ServiceInstalltion LocalAgent
        {
            get;
            set;
        }
        private static List<HostServer> _hosts = null;

        /// <summary>
        /// Loads from the repository on first access and returns the same list afterwards until
        /// LoadData replaces it.
        /// </summary>
        public static List<HostServer> Hosts
        {
            get
            {
                if (_hosts == null)
                    _hosts = Repository.Instance.GetHostServers();
                return _hosts;
            }
        }        

        internal static bool Closing = false;
        internal static object ClosingLock = new object();

        /// <summary>
        /// Returns the first Win32_Service instance with the current service name, otherwise one
        /// with the old name, otherwise null. The old name is queried only when the first query
        /// call returns false, not when it succeeds with no rows. Any exception is logged and gives
        /// null.
        /// </summary>
        public static ManagementObject GetServiceObject()
        {
            try
            {
                ConnectionOptions connoptions = new ConnectionOptions();
                connoptions.Impersonation = ImpersonationLevel.Impersonate;

                string serverMachine = "127.0.0.1";

                WMI wmi = new WMI(connoptions, serverMachine, string.Empty, -1);
                ManagementObjectCollection moc = null;

                if (wmi.QueryWMI_CIMV2(string.Format("SELECT * FROM Win32_Service WHERE Name='{0}'", AGENT_SERVICE_NAME), out moc, string.Empty, "CIMV2"))
                {
                    foreach (ManagementObject service in moc)
                    {
                        // Only the first matching service is used; WMI service names are unique on
                        // a machine.
                        return service;
                    }
                }
                else if (wmi.QueryWMI_CIMV2(string.Format("SELECT * FROM Win32_Service WHERE Name='{0}'", AGENT_SERVICE_NAME_OLD), out moc, string.Empty, "CIMV2"))
                {
                    foreach (ManagementObject service in moc)
                    {
                        return service;
                    }
                }
            }
            catch (Exception ex)
            {
                ObdaDor.Utils.Logger.WriteError("AppManager", 0, "Failed to read the agent service", ex);
            }

            return null;
        }

        private static void SplitUserName(string userdomain, out string username, out string domain)
        {
            username = string.Empty;
            domain = string.Empty;

            if (!userdomain.Contains("\\"))
                userdomain = ".\\" + userdomain;

            int index = userdomain.IndexOf("\\");

            domain = userdomain.Substring(0, index);
            index++;
            username = userdomain.Substring(index, userdomain.Length - index);
        }

        /// <summary>
        /// Returns -1 when the service is missing or an exception is thrown, -2 when the
        /// credentials are rejected, and otherwise the ReturnValue of Win32_Service.Change, where 0
        /// means success. With an empty password the name is not split, validation is skipped and
        /// the name is passed through unchanged.
        /// </summary>
        public static int ChangeServiceSettings(string userdomain, string password)
        {
            int result = -1;

            ManagementObject mo = GetServiceObject();
            if (mo != null)
            {
                try
                {
                    string domain = string.Empty;
                    string username = userdomain;
                    if (!string.IsNullOrEmpty(password))
                        SplitUserName(userdomain, out username, out domain);

                    bool validated = true;
                    if (!string.IsNullOrEmpty(domain))
                    {
                        validated = false;

                        // "." selects the local machine account store; any other domain is
                        // validated against that domain.
                        if (domain == ".")
                        {
                            using (PrincipalContext context = new PrincipalContext(ContextType.Machine))
                            {
                                validated = context.ValidateCredentials(username, password);
                            }
                        }
                        else
                        {
                            using (PrincipalContext context = new PrincipalContext(ContextType.Domain, domain))
                            {
                                validated = context.ValidateCredentials(username, password);
                            }
                        }

                        username = domain + "\\" + username;
                    }

                    if (validated)
                    {
                        // Change takes positional arguments; a null leaves that setting unchanged,
                        // so only the logon name and password, the 7th and 8th arguments, are
                        // altered.
                        object res = mo.InvokeMethod("Change", new object[] { 
                          null,             //   DisplayName, 
                          null,             //   PathName,
                          null,             //   ServiceType,
                          null,             //   ErrorControl,
                          null,             //   StartMode ,
                          null,             //   DesktopInteract,
                          username,
                          password,
                          null,             //   LoadOrderGroup,
                          null,             //   LoadOrderGroupDependencies,
                          null,             //   Dependencies,
                          });
                        result = int.Parse(res.ToString());
                    }
                    else result = -2;
                }
                catch (Exception ex)
                {
                    ObdaDor.Utils.Logger.WriteError("AppManager", 0, "Failed to change the agent service account", ex);
                }
                // LocalAgent is refreshed whether the change succeeded or failed, so StartName
                // reflects the account the service actually uses.
                LoadLocalAgent();
            }
            return result;
        }

        /// <summary>
        /// Missing properties become "" or false. Any exception while reading leaves LocalAgent
        /// null, and the method returns true on every path.
        /// </summary>
        public static bool LoadLocalAgent()
        {
            bool res = false;
            ServiceInstalltion s = null;
            ManagementObject mo = GetServiceObject();
            if (mo != null)
            {
                try
                {
                    s = new ServiceInstalltion();
                    s.DisplayName = mo["DisplayName"] == null ? "" : mo["DisplayName"].ToString();
                    s.Name = mo["Name"] == null ? "" : mo["Name"].ToString();
                    // Quotes around the executable path are removed, so "\"C:\x\a.exe\"" becomes
                    // C:\x\a.exe.
                    s.PathName = mo["PathName"] == null ? "" : mo["PathName"].ToString().Trim('"').TrimEnd('"');
                    s.State = mo["State"] == null ? "" : mo["State"].ToString();
                    // Started is parsed from its string form, "True" or "False".
                    s.Started = mo["Started"] == null ? false : bool.Parse(mo["Started"].ToString());
                    s.StartName = mo["StartName"] == null ? "" : mo["StartName"].ToString();

                }
                catch
                {
                    s = null;
                    res = false;
                }
            }

            LocalAgent = s;
            res = true;
            return res;
        }

        /// <summary>
        /// Forces a reload of the host list, replacing whatever the Hosts getter cached.
        /// </summary>
        public static bool LoadData()
        {
            _hosts = Repository.Instance.GetHostServers();
            return true;
        }

        public static bool IsAcountActive()
        {
            return Repository.Instance.IsAccountActivated;
        }

        public static bool SaveCredentials(string identifier, string publicKey)
        {
            return Repository.Instance.SaveCredentials(identifier, publicKey);
        }

        /// <summary>
        /// When both a user name and a password are given, a CPU counter query is run directly
        /// against the remote machine; only an exception changes res, putting its message in
        /// Result. Otherwise the check is delegated to the pipe client with the "WMI" command, and
        /// that client's result is returned.
        /// </summary>
        public static ServerActionResult CheckRemoteWMI(string remoteAddress, string userName, string password)
        {
            ServerActionResult res = new ServerActionResult();
            try
            {
                ConnectionOptions connoptions = new ConnectionOptions();
                connoptions.Impersonation = System.Management.ImpersonationLevel.Impersonate;
                // if we use username and password
                if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                {
                    connoptions.Username = userName;
                    connoptions.Password = password;
                    WMI wmi = new WMI(connoptions, remoteAddress, password);

                    ManagementObjectCollection moc = null;

                    // The query's rows and its return value are not examined; only whether the
                    // call completes without throwing matters.
                    if (wmi.QueryWMI_CIMV2(@"SELECT PercentProcessorTime,Name,Timestamp_Sys100NS FROM  Win32_PerfRawData_PerfOS_Processor", out moc, string.Empty, "CIMV2"))
                    {
                        foreach (ManagementObject cpu in moc)
                        {

                        }
                    }
                }
                else
                {
                    ConfigurationPipeClient conf = new ConfigurationPipeClient();
                    res = conf.Start(new string[] { "WMI", remoteAddress });
                }
            }
            catch (Exception ex)
            {
                ObdaDor.Utils.Logger.WriteError("ConfigurationForm_v2", 0, "Error WMI check", ex);
                res.Result = ex.Message;
            }

            return res;
        }

        /// <summary>
        /// Returns the Result text of the pipe client's "ApiHttpRequest" probe, or "" when that
        /// client returns null or an exception is thrown.
        /// </summary>
        public static string CheckRemoteApiAccess()
        {
            string res = "";
            try
            {
                ConfigurationPipeClient conf = new ConfigurationPipeClient();
                ServerActionResult val = conf.Start(new string[] { "ApiHttpRequest" });
                if (val != null)
                {
                    res = val.Result;
                }
            }
            catch (Exception ex)
            {
                ObdaDor.Utils.Logger.WriteError("ConfigurationForm_v2", 0, "Error Api check", ex);
            }

            return res;
        }

        /// <summary>
        /// Sends one ping with a 5000 ms timeout and returns true only on IPStatus.Success; an
        /// exception gives false.
        /// </summary>
        public static bool CheckRemotePing(string remoteAddress)
        {
            bool res = false;
            try
            {
                Ping pingSender = new Ping();

                PingReply reply = pingSender.Send(remoteAddress, 5000);
                pingSender.Dispose();
                if (reply.Status == IPStatus.Success)
                    res = true;

            }
            catch (Exception ex)
            {
                ObdaDor.Utils.Logger.WriteError("ConfigurationForm_v2", 0, "Error ping", ex);
            }

            return res;
        }

        #region --Check DB Server--
        /// <summary>
        /// Connects directly when the database uses Windows authentication or its host has custom
        /// Windows credentials. Otherwise the connection string is sent to the pipe client, and a
        /// null result or a blank Result counts as success. Exceptions are logged at info level and
        /// give false.
        /// </summary>
        public static bool CheckRemoteSQL(DBServer db)
        {
            bool res = false;
            try
            {
                // HostServer is tested with an "as" cast, so a host of another type, or none,
                // skips the custom credential branch.
                if (db.DBConnection.DBConnectionType == DBConnection.ConnectionType.Win
                || ((db.HostServer as HostServer) != null && (db.HostServer as HostServer).WinCredentials.CredentialTypeValue == WinCredential.CredentialType.Custom))
                {
                    if ((db.HostServer as HostServer) != null && (db.HostServer as HostServer).WinCredentials.CredentialTypeValue == WinCredential.CredentialType.Custom)
                    {
                        string dom = string.Empty;
                        string user = string.Empty;
                        ObdaDor.Utils.General.ParserDomainFromUser((db.HostServer as HostServer).WinCredentials.Username, out dom, out user);
                        // Impersonation lasts only for the using block, so only the connection and
                        // login check run under the host's custom account.
                        using (Impersonator credentials = new Impersonator(dom, user, (db.HostServer as HostServer).WinCredentials.Password))
                        {
                            res = ConnectToSQL(db);
                        }
                    }
                    else
                    {
                        res = ConnectToSQL(db);
                    }
                }
                else
                {
                    ConfigurationPipeClient conf = new ConfigurationPipeClient();
                    ServerActionResult val = conf.Start(new string[] { "SQL", db.DBConnection.ConnectionString });
                    res = val == null || string.IsNullOrWhiteSpace(val.Result);
                }
            }
            catch (Exception ex)
            {
                ObdaDor.Utils.Logger.WriteInfo("CheckRemoteSQL", 0, " CheckRemoteSQL", ex);
            }

            return res;
        }

        /// <summary>
        /// Opens the connection, runs the login-check script from resources and returns true only
        /// when the first row's "admin" column equals 1. No rows gives false, and connection or
        /// query errors propagate to CheckRemoteSQL.
        /// </summary>
        private static bool ConnectToSQL(DBServer db)
        {
            bool res = false;
            using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(db.DBConnection.ConnectionString))
            {
                con.Open();

                string sSQL = ObdaDor.Configuration.App.Properties.Resources.RenbeRa_Login_check;
                System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand(sSQL, con);
                command.CommandType = System.Data.CommandType.Text;

                using (System.Data.SqlClient.SqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                        res = ObdaDor.Agent.DAL.DataRecordHelper.GetInt32(reader, "admin") == 1;
                }
                command.Dispose();

                con.Close();
            }
            return res;
        }
        #endregion --Check DB Server--

        /// <summary>
        /// Reads the stored identifier and public key and validates them through the overload
        /// below; a repository error is logged and gives null.
        /// </summary>
        public static AccountLicenseInfo ValidateAccount()
        {
            AccountLicenseInfo res = null;
            try
            {
                string identifier = Repository.Instance.GetIdentifier();
                string publicKey = Repository.Instance.GetPublicKey();
                res = ValidateAccount(identifier, publicKey);
            }
            catch (Exception ex)
            {
                ObdaDor.Utils.Logger.WriteError("AppManager", 0, "Error loading license data", ex);
            }

            return res;
        }

        public static AccountLicenseInfo ValidateAccount(string identifier, string publicKey)
        {
            AccountLicenseInfo res = null;
            try
            {
                // The auth_service_address setting from the application configuration is used when
                // present, otherwise a built-in local default.
                string server_address = ConfigurationManager.AppSettings["auth_service_address"] != null ? ConfigurationManager.AppSettings["auth_service_address"] : "http://localhost:19036/WebSiteService.svc";

                // The key and identifier are placed into the query string exactly as given.
                string url = string.Format("{0}/ValidateAccount?publicKey={1}&accountIdentifier={2}", server_address, publicKey, identifier);

                using (WebClient client = new WebClient())
                {
                    JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();

                    string result = client.DownloadString(url);
                    if (!string.IsNullOrWhiteSpace(result))
                    {

                        // A non-null result causes the license and credentials to be saved, so the
                        // parameterless overload reuses them later. A blank response returns null
                        // and saves nothing, and network or JSON errors are logged and give null.
                        res = jsonSerializer.Deserialize<AccountLicenseInfo>(result);

                        if (res != null)
                        {
                            SaveAccountLicense(res);
                            SaveCredentials(identifier, publicKey);
                            SaveAccountLicense(res);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ObdaDor.Utils.Logger.WriteError("AppManager", 0, "Error loading license data", ex);
            }

            return res;
        }

        /// <summary>
        /// Stores the license as JSON; GetAccountLicense reverses this, so the two form a round
        /// trip through the repository.
        /// </summary>
        public static bool SaveAccountLicense(AccountLicenseInfo lic)
        {
            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();

            string result = jsonSerializer.Serialize(lic);
            Repository.Instance.SaveLicense(result);

            return true;
        }

        public static AccountLicenseInfo GetAccountLicense()
        {
            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();

            string result = Repository.Instance.GetLicense();

            // A missing or blank stored license gives null instead of a deserialization error.
            if (string.IsNullOrWhiteSpace(result))
                return null;

            return jsonSerializer.Deserialize<AccountLicenseInfo>(result);

        }

        /// <summary>
        /// Invokes StartService or StopService on the agent service. A missing service or an
        /// exception gives false with an empty message.
        /// </summary>
        public static bool StartStopService(bool start, out string errorMessage)
        {
            bool res = false;
            errorMessage = "";

            ManagementObject mo = GetServiceObject();
            if (mo != null)
            {
                try
                {
                    string action = start ?
                        "StartService" :
                        "StopService";

                    ManagementBaseObject result = mo.InvokeMethod(action, null, null);
                    string retValue = result["ReturnValue"].ToString();

                    // A non-zero code is looked up as a resource named "errorCode_" plus the code,
                    // so ReturnValue 2 reads "errorCode_2". A missing resource yields null, which
                    // leaves the message's text empty.
                    if (retValue != "0")
                    {
                        res = false;
                        string errorCode = Configuration.App.Properties.Resources.ResourceManager.GetString("errorCode_" + retValue);
                        errorMessage = "Failed to " + action + " the service. error code: " + retValue + ". \r\nError message: " + errorCode;
                    }
                    else
                        res = true;

                }
                catch (Exception ex)
                {
                    res = false;
                    ObdaDor.Utils.Logger.WriteError("AppManager", 0, "Failed to start/stop agent service request: " + start.ToString(), ex);
                }
            }

            if (res)
            {
                // LocalAgent is re-read only after a successful start or stop, so State and
                // Started stay current.
                LoadLocalAgent();
            }
            return res;
        }

        /// <summary>
        /// Process.GetProcessesByName expects the name without ".exe". The result is true when any
        /// local process has that name.
        /// </summary>
        public static bool IsRunning(string processName)
        {
            Process[] agentProcess = Process.GetProcessesByName(processName);

            return agentProcess != null && agentProcess.Length > 0;
        }

    }
}
