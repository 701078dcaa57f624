/*
 * Sends one request to the local "AimConfiguration" pipe served by ConfigurationPipeServer and
 * turns the reply into a ServerActionResult. Start connects, checks the server's greeting string,
 * writes "action|argument" with the same length-prefixed StreamString framing the server uses, and
 * deserializes the answer; an exception comes back as a result whose Result reads "Failed connect
 * to service.". With no arguments it instead respawns its own command line as child processes and
 * waits for them to exit.
 */
using ObdaDor.Agent.BO;
using ObdaDor.Utils;
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;

namespace ObdaDor.Agent.BL
{
    public class ConfigurationPipeClient
    {
        /// <summary>
        /// Number of child processes StartClients spawns and watches.
        /// </summary>
        int numClients = 1;

        //The main function starts a new NamedPipeClient process for each client
        //or creates a new client thread depending on the commandline parameter provided
        public ServerActionResult Start(string[] Args)
        {
            var serverActionResult = new ServerActionResult();
            NamedPipeClientStream pipeClient = null;
            try
            {
                // A non-empty Args whose first entry is null or empty does no work and returns a
                // blank ServerActionResult.
                if (Args.Length != 0)
                {
                    if (!string.IsNullOrEmpty(Args[0]))
                    {
                        pipeClient = new NamedPipeClientStream(".", "AimConfiguration", PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Identification);
                        Logger.WriteInfo("ConfigurationPipeClient", 0, "Connecting to server...");
                        // Waits up to 10000 ms for a free server instance; a TimeoutException
                        // lands in the catch below.
                        pipeClient.Connect(10000);
                        ConfigurationPipeServer.StreamString ss = new ConfigurationPipeServer.StreamString(pipeClient);
                        // Validate the server's signature string
                        if (ss.ReadString() == "I am the one true server!")
                        {
                            // The '|' separator is always sent, so the server's split gives at
                            // least two parts; e.g. {"SQL", connStr} becomes "SQL|" + connStr and
                            // a lone {"ApiHttpRequest"} becomes "ApiHttpRequest|".
                            if (Args.Length == 1)
                                ss.WriteString(Args[0] + "|");
                            else
                                ss.WriteString(Args[0] + "|" + Args[1]);

                            string result = ss.ReadString();    // Wait for the server to read and respond

                            Logger.WriteInfo("Client", 0, Args[0] + "," + result);
                            if (!string.IsNullOrEmpty(result))
                            {
                                serverActionResult = ObdaDor.Utils.Serialize.DataContractDeSerializer<ServerActionResult>(result);
                                // Logged when the server set a message or added DataList entries;
                                // the server adds one entry per WMI query that failed.
                                if (serverActionResult != null && (!string.IsNullOrWhiteSpace(serverActionResult.Result) || serverActionResult.DataList.Count > 0))
                                    Logger.WriteInfo("ConfigurationPipeClient", 0, "Result false -" + serverActionResult.Result);
                            }
                        }
                        else
                        {
                            Logger.WriteInfo("ConfigurationPipeClient", 0, "Server could not be verified.");
                        }

                        pipeClient.Close();
                    }
                }
                else
                {
                    Console.WriteLine("\n*** Named pipe client stream with impersonation example ***\n");
                    StartClients();
                }

            }
            catch (Exception e)
            {
                Logger.WriteInfo("ConfigurationPipeClient", 0, "Failed service connect.", e);
                serverActionResult.Result = "Failed connect to service.";
            }
            finally
            {
                if (pipeClient != null)
                    pipeClient.Close();
            }
            return serverActionResult;
        }



        //Helper function to create a new Process object and start the named pipe client process
        private void StartClients()
        {
            var commandLine = Environment.CommandLine;
            Process[] plist = new Process[numClients];

            Console.WriteLine("Spawning client processes...\n");

            // Strips the working directory, then backslashes and quotes; e.g. "C:\app\tool.exe"
            // run from C:\app becomes "\tool.exe" in quotes, then tool.exe.
            if (commandLine.Contains(Environment.CurrentDirectory))
            {
                commandLine = commandLine.Replace(Environment.CurrentDirectory, string.Empty);
            }

            commandLine = commandLine.Replace("\\", string.Empty);
            commandLine = commandLine.Replace("\"", string.Empty);

            // Spawn the clients.
            int i;
            for (i = 0; i < numClients; i++)
            {
                plist[i] = Process.Start(commandLine, "spawnclient");
            }

            // i equals numClients after the spawn loop and drops by one as each child is seen
            // exited, so this ends once all have exited, sleeping 250 ms per check while one still
            // runs.
            while (i > 0)
            {
                for (int j = 0; j < numClients; j++)
                {
                    if (plist[j] != null)
                    {
                        if (plist[j].HasExited)
                        {
                            Console.WriteLine("Client process[{0}] has exited.",
                                plist[j].Id);
                            plist[j] = null;
                            i--;    // decrement the process watch count
                        }
                        else
                            Thread.Sleep(250);
                    }
                }
            }
            Console.WriteLine("\nClient processes finished, exiting.");
        }
    }
}
