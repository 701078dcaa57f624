using System.Collections.Generic;
using ObdaDor.Agent.BO;

namespace ObdaDor.Agent.BL.Actions
{
    /// <summary>
    /// What the agent does for a message from the central server.
    /// </summary>
    public interface IAction
    {
        bool Execute(Dictionary<string, object> messageProperties, IServer server, string cunique);
    }
}
