/*
 * Runs the agent's scheduled work. RunModules loops once a second and loads the SERVER_MODULE
 * rows, their schedules and the modules from the Repository. It starts a task for each active row
 * whose schedule is due and whose module and server can be found. RunModule runs the module, wraps
 * its data in a DATA element and hands it to SendReport, which zips it into a ReportData and sends
 * it, or keeps it with FileBackUp for CreateSendBackUpThread to send again later. The loop, the
 * tasks and StopModules share the singleton's running flag, reload flag, in-flight row set and
 * loaded-module map.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using ObdaDor.Agent.BO;
using ObdaDor.Agent.DAL;
using ObdaDor.Agent.Module.Basic;
using ObdaDor.Server.Object;
using ObdaDor.Utils;

namespace ObdaDor.Agent.BL
{
    /// <summary>
    /// Runs the module bound to each server (SERVER_MODULE) when its schedule says so and sends
    /// what the module returns to the central server. A report that could not be sent is kept
    /// with FileBackUp and sent again later.
    /// </summary>
    public class ServerModulesManage
    {
        private const string MODULE_NAME = "ObdaDor.Agent.BL.ServerModulesManage";
        internal const string CONFIGURATION_MODULE_NAME = "Configuration";
        private const int CHECK_INTERVAL_MS = 1000;

        private static readonly ServerModulesManage instance = new ServerModulesManage();

        /// <summary>
        /// StopModules clears this flag; the loop checks it once per pass, so it ends after at most
        /// one more pass and sleep.
        /// </summary>
        private volatile bool isRunning = false;
        /// <summary>
        /// True at start and set again by the configuration-changed callback; the next pass of
        /// RunModules then reloads the rows, schedules and modules.
        /// </summary>
        private volatile bool reloadConfiguration = true;
        /// <summary>
        /// IDs of SERVER_MODULE rows whose module is running. TryAdd in RunModules stops a row from
        /// starting a second run before the first ends, and RunModule removes the ID in its finally
        /// block.
        /// </summary>
        private readonly ConcurrentDictionary<int, bool> runningRows = new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// Keyed by module name, server type and server ID, so StopModules can call Stop on each
        /// module with the server it last ran for; a later run for the same key overwrites the
        /// entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, Tuple<ModuleInfo, IServer>> loadedModules = new ConcurrentDictionary<string, Tuple<ModuleInfo, IServer>>();

        public static ServerModulesManage Instance
        {
            get
            {
                return instance;
            }
        }

        private ServerModulesManage()
        {
            // Subscribed once, when the single instance is built; the cunique argument is ignored
            // and only the reload flag is raised.
            Repository.Instance.configurationChangedDelegate += cunique => reloadConfiguration = true;
        }

        public void SendConfigurationToServer(string cunique)
        {
            try
            {
                XElement configuration = new XElement("DATA", new XAttribute("cunique", cunique));
                Dictionary<string, IServer> servers = Repository.Instance.GetServersList();
                // A null server list still sends a DATA element that carries only cunique.
                if (servers != null)
                    foreach (IServer server in servers.Values)
                        configuration.Add(server.CreateXMLNode());

                // The configuration goes out as a report under the Configuration module name, with
                // this assembly's version.
                SendReport(CONFIGURATION_MODULE_NAME, Assembly.GetExecutingAssembly().GetName().Version, DateTime.UtcNow, configuration);
            }
            catch (Exception ex)
            {
                Logger.WriteError(MODULE_NAME, 0, "Failed to send the configuration", ex);
            }
        }

        /// <summary>
        /// Checks the schedules every second until StopModules is called.
        /// </summary>
        public void RunModules(string cunique)
        {
            isRunning = true;
            List<Tuple<ServerModuleObject, ISchdule>> rows = null;
            Dictionary<int, ModuleObject> modules = null;

            while (isRunning)
            {
                try
                {
                    // rows is null on the first pass, so the data is loaded at least once.
                    if (reloadConfiguration || rows == null)
                    {
                        Dictionary<int, ISchdule> schedules = Repository.Instance.GetSchedules();
                        // ToDictionary throws if two modules share an ID; the catch logs it,
                        // reloadConfiguration stays true, and the load is tried again after the
                        // sleep.
                        modules = Repository.Instance.GetModules().ToDictionary(m => m.ID);
                        // Only active rows with a schedule present and non-null are kept, and each
                        // row gets its own Clone of the schedule rather than the object from the
                        // dictionary.
                        rows = GetServerModules()
                            .Where(r => r.IsActive && schedules.ContainsKey(r.ScheduleID) && schedules[r.ScheduleID] != null)
                            .Select(r => Tuple.Create(r, schedules[r.ScheduleID].Clone()))
                            .ToList();
                        reloadConfiguration = false;
                    }

                    // Setting_AgentStatus 0 is a suspended agent (suspand_monitoring).
                    if (Repository.Instance.Setting_AgentStatus != 0)
                    {
                        // One timestamp is taken per pass, so every row is checked against the
                        // same time, and a started task receives that time as its run time.
                        DateTime now = DateTime.UtcNow;
                        Dictionary<string, IServer> servers = Repository.Instance.GetServersList();
                        foreach (var row in rows)
                        {
                            ModuleObject module;
                            IServer server;
                            // Builds the key used to look up the server: the platform name only
                            // for platforms above Basic, followed by ServerID and ServerType
                            // joined together.
                            string serverKey = (row.Item1.PlatformType > Platform.Basic ? row.Item1.PlatformType.ToString() : string.Empty) + row.Item1.ServerID + row.Item1.ServerType;
                            // ShouldRun is asked first. TryAdd comes last, so a row is marked
                            // running only after every other check has passed; a row that is still
                            // running is skipped on this pass.
                            if (row.Item2.ShouldRun(now) && modules.TryGetValue(row.Item1.ModuleID, out module) && module.IsActive
                                && servers != null && servers.TryGetValue(serverKey, out server) && runningRows.TryAdd(row.Item1.ID, true))
                            {
                                // module and server are declared inside the loop body, so each
                                // task captures its own values.
                                Task.Factory.StartNew(() => RunModule(cunique, module, server, row.Item1, row.Item2, now));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteError(MODULE_NAME, 0, "Failed to run the modules", ex);
                }
                // The sleep also follows an exception, so a failed pass is retried a second later.
                Thread.Sleep(CHECK_INTERVAL_MS);
            }
        }

        private void RunModule(string cunique, ModuleObject module, IServer server, ServerModuleObject row, ISchdule schdule, DateTime runTime)
        {
            try
            {
                // A null ModuleInfo ends the run without a report; the finally block still frees
                // the row.
                ModuleInfo info = Modules.Instance.GetModule(module.Name, server);
                if (info == null)
                    return;
                loadedModules[module.Name + "_" + row.ServerType + "_" + row.ServerID] = Tuple.Create(info, server);

                // The module gets the server, the run time, the row's Options and the schedule's
                // milisecToRun.
                IData data = info.BasicModule.Run(server, runTime, row.Options, schdule.milisecToRun);
                // Nothing is sent when the module returns null or its data has SendData set to
                // false.
                if (data != null && data.SendData)
                {
                    XElement report = new XElement("DATA",
                        new XAttribute("cunique", cunique),
                        new XAttribute("serverid", server.ServerId),
                        new XAttribute("servertype", server.ServerTypeId));
                    if (data.XmElements != null)
                        report.Add(data.XmElements);
                    SendReport(module.Name, info.ModuleVersion, runTime, report);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError(MODULE_NAME, 0, "Failed to run module " + module.Name + " for server " + server.DisplayName, ex);
            }
            finally
            {
                bool removed;
                // Removing the ID here lets the row run again whatever the outcome, including an
                // exception.
                runningRows.TryRemove(row.ID, out removed);
            }
        }

        private List<ServerModuleObject> GetServerModules()
        {
            List<ServerModuleObject> rows = new List<ServerModuleObject>();
            // Opens its own SQLite connection for each load and reads every SERVER_MODULE row
            // through PopulateServerModuleObject; RunModules does the filtering.
            using (SQLiteConnection con = new SQLiteConnection(Repository.Instance.SQLLiteConnectionString))
            {
                con.Open();
                SQLiteCommand command = new SQLiteCommand("select * from SERVER_MODULE", con);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        rows.Add(Repository.Instance.PopulateServerModuleObject(reader));
                }
            }
            return rows;
        }

        public void StopModules()
        {
            // The flag is cleared first so the loop starts no new runs; then each module loaded so
            // far is stopped with its server, and runs already started are not waited for.
            isRunning = false;
            foreach (var module in loadedModules.Values)
                module.Item1.BasicModule.Stop(module.Item2);
        }

        /// <summary>
        /// Packs the report's XML into ReportData and sends it. What cannot be sent is kept
        /// with FileBackUp.
        /// </summary>
        internal bool SendReport(string moduleName, Version version, DateTime runTime, XElement data)
        {
            Guid publicKey;
            // CheckPublicKey supplies the key that goes with every report.
            AgentBussiensLogic.CheckPublicKey(out publicKey);
            // The XML is written without formatting and compressed with ZipDeflate; a null version
            // becomes an empty string.
            ReportData report = new ReportData
            {
                PublicKey = publicKey.ToString(),
                CompanyIdentifier = AgentBussiensLogic.CompanyIdentifier,
                ModuleName = moduleName,
                Data = ObdaDorZip.ZipDeflate(data.ToString(SaveOptions.DisableFormatting)),
                RunTime = runTime,
                Version = version == null ? string.Empty : version.ToString()
            };

            if (Send(report))
                return true;

            // A failed send stores the report as UTF-8 bytes of its DataContract serialization
            // under the module name, the same form SendBackUpFiles reads back.
            FileBackUp.Instance.SaveFile(Encoding.UTF8.GetBytes(Serialize.DataContractSerializer(report)), moduleName);
            return false;
        }

        private bool Send(ReportData report)
        {
            // A new client is made for each send. It is closed after success and aborted after a
            // failure, because a faulted channel cannot be closed normally.
            ReportServiceClient client = new ReportServiceClient();
            try
            {
                client.SendData(report);
                client.Close();
                // Records the local time of the last successful send.
                AgentBussiensLogic.lastSendData = DateTime.Now;
                return true;
            }
            catch (Exception ex)
            {
                client.Abort();
                Logger.WriteWarning(MODULE_NAME, 0, "Failed to send " + report.ModuleName + ", it is kept to be sent later", ex);
                return false;
            }
        }

        /// <summary>
        /// Starts a thread that sends the kept reports, oldest first, unless one is running or
        /// nothing is kept.
        /// </summary>
        public void CreateSendBackUpThread(bool isBackground)
        {
            // The check and the setting of FileBackUpRun happen under one lock, so two callers
            // cannot both start a sender; SendBackUpFiles clears the flag when it ends.
            lock (FileBackUp.Instance)
            {
                if (FileBackUp.Instance.FileBackUpRun || !FileBackUp.Instance.FileExists)
                    return;
                FileBackUp.Instance.FileBackUpRun = true;
            }
            Thread thread = new Thread(SendBackUpFiles);
            // isBackground decides whether this thread keeps the process alive.
            thread.IsBackground = isBackground;
            thread.Start();
        }

        private void SendBackUpFiles()
        {
            try
            {
                // Files are handled in the order GetFiles returns them; a file that cannot be
                // read, or has no data, is skipped.
                foreach (FileInfo file in FileBackUp.Instance.GetFiles())
                {
                    byte[] data;
                    if (!FileBackUp.Instance.ReadFile(file, out data) || data == null)
                        continue;
                    ReportData report = Serialize.DataContractDeSerializer<ReportData>(Encoding.UTF8.GetString(data));
                    // At the first failed send, that report's bytes are saved again and the loop
                    // stops, leaving the remaining files for a later run.
                    if (!Send(report))
                    {
                        FileBackUp.Instance.SaveFile(data, report.ModuleName);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError("ObdaDor.ProxyAgent.SendBackUpFiles", 0, "Failed to send the kept reports", ex);
            }
            finally
            {
                // Cleared in finally so that a later CreateSendBackUpThread can start a new sender
                // even after an exception.
                FileBackUp.Instance.FileBackUpRun = false;
            }
        }
    }
}
