/*
 * Handles a request for the agent's configuration by asking ServerModulesManage to send it, tagged
 * with cunique, and always returns true; messageProperties and server are not read.
 */
using System.Collections.Generic;
using ObdaDor.Agent.BO;

namespace ObdaDor.Agent.BL.Actions
{
    /// <summary>
    /// get_agent_configuration: sends the agent's configuration again.
    /// </summary>
    public class GetConfigurationFileAction : IAction
    {
        public bool Execute(Dictionary<string, object> messageProperties, IServer server, string cunique)
        {
            ServerModulesManage.Instance.SendConfigurationToServer(cunique);
            return true;
        }
    }
}
