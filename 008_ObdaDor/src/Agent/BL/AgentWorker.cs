/*
 * Boots the agent worker from two arguments: args[0] is handed to both worker threads and args[1]
 * names the pipe this process answers on. Start first makes sure the exe config holds an
 * "agent_db" connection string, then starts the pipe listener as a task, runs the database
 * backward-compatibility step, clears backup files, and only then starts the main agent thread and
 * the message polling thread. The listener reports AgentBussiensLogic.lastSendData to any local
 * client that connects.
 */
using ObdaDor.Agent.DAL;
using ObdaDor.Agent.BL;
using System;
using System.Linq;
using System.Threading;
using System.Reflection;
using ObdaDor.Utils;
using System.ServiceProcess;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Configuration;
using System.IO.Pipes;
using System.Management;
using ObdaDor.Agent.BO;
using System.IO;

namespace ObdaDor.Agent.BL
{
    public class AgentWorker
    {
        private static string _ProcessName = "Renbera.Agent.Worker";
        private static Thread rptClientThread = null;
        private static Thread msgClientThread = null;

        static public void Start(string[] args)
        {

            Logger.WriteInfo("Main", 0, "Worker up ");
            try
            {
                Logger.WriteInfo("Main", 0, "Worker up ConnectionStrings");
                // When the setting is absent it is built from the entry assembly's folder, e.g. an
                // exe in C:\Agent gives "data source=C:\Agent\data\agent.bs", and written into the
                // exe's config file, saving only modified sections.
                if (ConfigurationManager.ConnectionStrings["agent_db"] == null)
                {
                    Logger.WriteInfo("Main", 0, "Worker up ConnectionStrings get path" + System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));

                    var agentDbConnectionString = "data source=" + System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\data\\agent.bs";
                    Logger.WriteInfo("Main", 0, "Worker up libDirectory-" + agentDbConnectionString);

                    Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    var agentDbSetting = configuration.ConnectionStrings.ConnectionStrings["agent_db"];
                    if (agentDbSetting == null)
                    {
                        configuration.ConnectionStrings.ConnectionStrings.Add(
                            new System.Configuration.ConnectionStringSettings()
                            {
                                Name = "agent_db",
                                ConnectionString = agentDbConnectionString
                            });
                    }
                    else
                    {
                        agentDbSetting.ConnectionString = agentDbConnectionString;
                    }
                    configuration.Save(ConfigurationSaveMode.Modified);
                }
                Logger.WriteInfo("Main", 0, "Worker up ConnectionStrings");

                // The listener starts before the slower set-up steps; since args[1] is read inside
                // the task, a missing second argument fails there rather than in the catch below.
                Task.Factory.StartNew(() =>
                {
                    waitForMessage(args[1]);
                });

                BackwardCompitability();

                // Delete Backup Files
                AgentBussiensLogic.DeleteAllBackUpfiles();
                var cunique = args[0];
                Logger.WriteInfo("Main", 0, "specificValue-" + cunique);

                // Both threads receive the same args[0] value as their object parameter;
                // AgentMainThread turns it back into a string with ToString.
                StartAgentMainThread(cunique);
                StartMessagePollingThread(cunique);
            }
            catch (Exception ex)
            {
                // Any failure before this point, including a missing args[0], means neither worker
                // thread is started.
                Logger.WriteInfo("Main", 0, "Failed Worker up", ex);
            }

        }

        private static void BackwardCompitability()
        {
            AgentBussiensLogic.BackwardCompibilty();
        }

        private static void StartAgentMainThread(object cunique)
        {
            rptClientThread = new Thread(new ParameterizedThreadStart(AgentBussiensLogic.AgentMainThread));
            rptClientThread.Start(cunique);
        }

        private static void StartMessagePollingThread(object cunique)
        {
            try
            {
                MessagePollingBusinessLogic messagePollingBusinessLogic = new MessagePollingBusinessLogic();
                // A failure to create or start the polling thread is logged and does not touch the
                // main thread already running.
                msgClientThread = new Thread(messagePollingBusinessLogic.StartPollingLoop);
                msgClientThread.Start(cunique);
            }
            catch (Exception ex)
            {
                Logger.WriteError("StartMessagePollingThread", 0, "Failed StartPollingLoop", ex);
            }
        }


        private static void waitForMessage(String pipeName)
        {
            Logger.WriteInfo("Renbera.Agent.Worker pipeClient", 0, "Start Renbera.Agent.Worker pipeClient");
            // Up to 4 instances may share this pipe name, but this loop serves one client at a
            // time on a single instance.
            NamedPipeServerStream pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 4);

            StreamReader reader = new StreamReader(pipeServer);
            StreamWriter writer = new StreamWriter(pipeServer);
            string request;

            // Runs for the life of the process: each pass waits for one client, reads one line,
            // replies with the ticks of lastSendData as a decimal string, and disconnects so the
            // same instance can accept the next client.
            while (true)
            {
                pipeServer.WaitForConnection();
                try
                {
                    //Read the request from the client.
                    request = reader.ReadLine();
                    writer.WriteLine(AgentBussiensLogic.lastSendData.Ticks.ToString());
                    writer.Flush();
                    // Wait for the client to read.
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT) pipeServer.WaitForPipeDrain();

                }
                catch (Exception ex)
                {
                    Logger.WriteError("Renbera.Agent.Worker pipeClient", 0, "Failed to answer the pipe client", ex);
                }
                finally
                {
                    // A broken pipe must be disconnected too before it can wait for the next client.
                    if (pipeServer.IsConnected && Environment.OSVersion.Platform == PlatformID.Win32NT) pipeServer.WaitForPipeDrain();
                    pipeServer.Disconnect();
                }
            }
        }

    }
}
