/*
 * Resolves the agent's public key and company identifier, trying the values stored through
 * Repository first and then appSettings, and caches both in static fields. AgentWorker calls into
 * it in a fixed order: BackwardCompibilty and DeleteAllBackUpfiles run at start-up, then
 * AgentMainThread runs on its own thread to send configuration and run the server modules, and
 * StopThread stops them. lastSendData is shared with the worker's pipe listener.
 */
using ObdaDor.Agent.DAL;
using ObdaDor.Utils;
using ObdaDor.Utils.Cache;
using System;
using System.Configuration;
using System.IO;
using System.Management;

namespace ObdaDor.Agent.BL
{
    public class AgentBussiensLogic
    {        
        #region Properties
        /// <summary>
        /// Guid.Empty means "not resolved yet", so a key that no source supplies is looked up again
        /// on every read.
        /// </summary>
        private static Guid _publicKey = Guid.Empty;
        private static string _companyidentifier = string.Empty;

        private static Guid PublicKey
        {
            get
            {
                if (_publicKey == Guid.Empty) {
                    string publicKey = Repository.Instance.GetPublicKey();
                    // When TryParse runs and fails it resets _publicKey to Guid.Empty, so the
                    // "pkey" fallback starts from the same state as a missing value; new Guid
                    // throws FormatException if that setting is malformed.
                    if (string.IsNullOrEmpty(publicKey) || Guid.TryParse(publicKey, out _publicKey) == false){
                        string pk = System.Configuration.ConfigurationManager.AppSettings["pkey"];
                        if (pk != null)
                            _publicKey = new Guid(pk);
                    }
                }
                return _publicKey;
            }            
        }

        public static string CompanyIdentifier
        {
            get {
                // Only string.Empty triggers the lookup: if both the repository and "pm" yield
                // null, null is cached and later reads return it without asking again.
                if (_companyidentifier == string.Empty){
                    _companyidentifier = Repository.Instance.GetIdentifier();
                    if (string.IsNullOrEmpty(_companyidentifier)){
                        string companyidentifier = System.Configuration.ConfigurationManager.AppSettings["pm"];
                        if (companyidentifier != null)
                            _companyidentifier = companyidentifier;
                    }
                }
                return _companyidentifier;
            }
        }

        #endregion

        #region Public Methods


        public static string GetAgentKey()
        {
            return Repository.Instance.GetAgentKey();
        }

        public static bool CheckPublicKey(out Guid publicKey)
        {
            // Reading PublicKey runs the lazy lookup, so false means neither the repository nor
            // "pkey" gave a usable key.
            publicKey = PublicKey;

            if (publicKey == Guid.Empty)
                return false;

            return true;
        }

        public static void AgentMainThread(object cunique)
        {
            Logger.WriteInfo("AgentBussiensLogic", 0, "Agent Business logic Started");
            Logger.WriteInfo("AgentBussiensLogic", 0, "Send configuration");
            // This call sits outside the try, so its exceptions leave the thread; only RunModules
            // failures are caught and logged.
            ServerModulesManage.Instance.SendConfigurationToServer(cunique.ToString());
            try
            {
                try
                {
                    ServerModulesManage.Instance.RunModules(cunique.ToString());

                }
                catch (Exception e)
                {
                    Utils.Logger.WriteError("ObdaDor.Agent.Logic.AgentMainThread", 0, "Failed to RunModules", e);
                }
            }
            finally
            {
            }

        }

        public static void StopThread()
        {
            try
            {
                try
                {
                    ServerModulesManage.Instance.StopModules();
                }
                catch (Exception e)
                {
                    Utils.Logger.WriteError("ObdaDor.Agent.Logic.StopThread", 0, "Failed to StopThread", e);
                }
            }
            finally
            {
            }

        }

        /// <summary>
        /// Read by AgentWorker's pipe listener; it stays DateTime.MinValue, replied as Ticks 0,
        /// until other code assigns it.
        /// </summary>
        internal static DateTime lastSendData = DateTime.MinValue;

        public static void DeleteAllBackUpfiles()
        {
            try
            {
                string mcollectordir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RenbeRa");
                DirectoryInfo dir = new DirectoryInfo(mcollectordir);
                // Any exception, here or in a file delete, stops the rest of the cleanup and is
                // only logged.
                if (dir.Exists) dir.Delete(true);

                FileInfo[] files = FileBackUp.Instance.GetFiles();
                foreach (var file in files)
                    file.Delete();
            }
            catch (Exception e)
            {
                Utils.Logger.WriteError("ObdaDor.ProxyAgent.SendBackUpFiles", 0, "Failed to DeleteAllBackUpfiles ", e);
            }
        }
        public static void BackwardCompibilty()
        {
            // Both properties resolve here, so their fallbacks run before CreateDBVersionOneOfOne
            // receives the key as a Guid string.
            Repository.Instance.CreateDBVersionOneOfOne(PublicKey.ToString(), CompanyIdentifier);
        }

        #endregion
    }
}
