using System;
using ObdaDor.Agent.BL;
using ObdaDor.Utils;

namespace ObdaDor.Agent.Worker
{
    /// <summary>
    /// The agent's worker process: started with the name of its liveness pipe (default
    /// "RenberaAgentWorker"), it answers the configuration app on the AimConfiguration pipe and
    /// runs the agent with its key.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string pipeName = args.Length > 0 ? args[0] : "RenberaAgentWorker";
            string cunique = AgentBussiensLogic.GetAgentKey();
            Logger.WriteInfo("Renbera.Agent.Worker", 0, "Agent key " + cunique + ", liveness pipe " + pipeName);
            ConfigurationPipeServer.Start();
            AgentWorker.Start(new[] { cunique, pipeName });
        }
    }
}
