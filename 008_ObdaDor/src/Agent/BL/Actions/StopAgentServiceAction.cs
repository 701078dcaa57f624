/*
 * Logs the stop, asks AgentBussiensLogic to stop its thread, and then ends the whole process with
 * exit code 0, so Environment.Exit does not return to this method.
 */
using System;
using System.Collections.Generic;
using ObdaDor.Agent.BO;
using ObdaDor.Utils;

namespace ObdaDor.Agent.BL.Actions
{
    /// <summary>
    /// stop_agent: stops the modules and ends the agent's worker.
    /// </summary>
    public class StopAgentServiceAction : IAction
    {
        public bool Execute(Dictionary<string, object> messageProperties, IServer server, string cunique)
        {
            Logger.WriteInfo("ObdaDor.Agent.BL.Actions.StopAgentServiceAction", 0, "Stopping the agent");
            AgentBussiensLogic.StopThread();
            Environment.Exit(0);
            return true;
        }
    }
}
