using System.Collections.Generic;
using ObdaDor.Agent.BO;
using ObdaDor.Agent.DAL;

namespace ObdaDor.Agent.BL.Actions
{
    /// <summary>
    /// suspand_monitoring: sets the agent status to 0, so no module runs until it is set back.
    /// </summary>
    public class SuspandMonitoringAction : IAction
    {
        public bool Execute(Dictionary<string, object> messageProperties, IServer server, string cunique)
        {
            Repository.Instance.Setting_AgentStatus = 0;
            return true;
        }
    }
}
