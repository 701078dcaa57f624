using System.Collections.Generic;
using ObdaDor.Agent.BO;
using ObdaDor.Agent.DAL;
using ObdaDor.Utils.Cache;

namespace ObdaDor.Agent.BL.Actions
{
    /// <summary>
    /// reconfigure: applies the message's "query" to agent.bs, then the agent reloads its servers
    /// and modules.
    /// </summary>
    public class ReConfigureAction : IAction
    {
        public bool Execute(Dictionary<string, object> messageProperties, IServer server, string cunique)
        {
            bool ok = Repository.Instance.ChangeConfiguration(messageProperties["query"].ToString());
            ObdaDorCache.Instance.ClearCache(ClearCacheType.SPECIFIC_KEY, "ObdaDorAgentServersList");
            if (Repository.Instance.configurationChangedDelegate != null)
                Repository.Instance.configurationChangedDelegate(cunique);
            return ok;
        }
    }
}
