/*
 * Polls a messaging service on a fixed interval for queued commands and runs each one on the
 * thread pool. StartPollingLoop blocks its calling thread, stores the identifier passed as state
 * and reuses it for every fetch and every action, while StopPollingLoop clears the flag that loop
 * checks. Each received message is matched by action name to an IAction and executed against the
 * server entry whose key equals the message's server id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ObdaDor.Agent.BL.Properties;
using ObdaDor.Agent.BL.Actions;
using ObdaDor.Agent.BO;
using ObdaDor.Server.Object;
using ObdaDor.Utils;

namespace ObdaDor.Agent.BL
{
    public class MessagePollingBusinessLogic
    {
        /// <summary>
        /// Read only at the top of each loop pass, so after StopPollingLoop the loop still finishes
        /// its current pass and sleep before exiting.
        /// </summary>
        private bool isRunning = false; //loops will stop on this bool
        /// <summary>
        /// Set from the state argument when the loop starts; while it is blank no messages are
        /// fetched, and it is handed to every executed action.
        /// </summary>
        private string cunique = string.Empty;
        public Dictionary<string, IServer> Servers
        {
            get
            {
                // Fetched from the repository on every read, so each access may return a different
                // list.
                return ObdaDor.Agent.DAL.Repository.Instance.GetServersList();
            }
        }
        /// <summary>
        /// Stops the loop thats polls the server for commands
        /// </summary>
        public void StopPollingLoop()
        {
            isRunning = false;
        }
        
        public void StartPollingLoop(Object state)
        {
            Logger.WriteInfo("MessagePollingBusinessLogic", 0, "Agent Polling Business logic Started");
            // A null state throws here, before the try block, so the exception leaves this method
            // and the loop never starts.
            cunique = state.ToString();
            isRunning = true;
            while (isRunning)
            {
                // a new service client for each loop interation
                MessagingServiceClient messagingClient = new MessagingServiceClient();
                MessageQueueObject[] messages = null;

                try
                {
                     Guid key;
                     // If the key check fails or the identifier is blank, the pass does nothing
                     // but sleep.
                     if (AgentBussiensLogic.CheckPublicKey(out key) && !String.IsNullOrWhiteSpace(cunique))
                    {
                        ServerModulesManage.Instance.CreateSendBackUpThread(true);
                        messages = messagingClient.GetMessages(cunique, key.ToString(), AgentBussiensLogic.CompanyIdentifier);
                        messagingClient = null;
                        if (messages != null && messages.Length > 0)
                        {
                            foreach (MessageQueueObject mqo in messages)
                            {
                                Logger.WriteInfo("MessagePollingBusinessLogic", 0, "New message received from proxy, action name: " + mqo.ActionName +
                                       " ,server id: " + mqo.ServerID);
                                // Each message becomes its own pool work item, so messages from
                                // one batch may run concurrently and finish in any order.
                                ThreadPool.QueueUserWorkItem(new WaitCallback(RunDynamicMessageOnThread), mqo);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    messagingClient = null;
                    Logger.WriteError("MessagePollingBusinessLogic", 0, "Exception in MessagePollingBusinessLogic polling loop", ex);
                }
                finally
                {
                    // A zero or negative setting falls back to 10000 ms, so 0 gives a 10 s wait
                    // and 5000 gives 5 s; being in finally, the wait also follows a failed pass,
                    // so repeated errors do not spin the loop.
                    int interval = Settings.Default.AgentPollingInterval_ms > 0 ? Settings.Default.AgentPollingInterval_ms : 10000;
                    Thread.Sleep(interval);
                }

                
            }
        }

        private void RunDynamicMessageOnThread(Object data)
        {
            try
            {
                MessageQueueObject mqo = data as MessageQueueObject;
                // Work items not carrying a MessageQueueObject are dropped without logging.
                if (mqo == null) return;

                //find the action name and pass it to a dedicated finction

                IAction actionRequest = null;
                // Names not listed here leave actionRequest null, which is logged below instead of
                // executed.
                switch (mqo.ActionName)
                {
                   case "query_db":
                      actionRequest = new RunQueryAction();
                      break;
                   case "reconfigure":
                       actionRequest = new ReConfigureAction();
                       break;
                   case "stop_agent":
                       actionRequest = new StopAgentServiceAction();
                       break;                    
                   case "suspand_monitoring":
                       actionRequest = new SuspandMonitoringAction();
                       break;
                   case "get_agent_configuration":
                       actionRequest = new GetConfigurationFileAction();
                       break;
                }
                Logger.WriteError("MessagePollingBusinessLogic", 0, 
                    "ServerId: " + mqo.ServerID);
                foreach (var x in Servers)
                    Logger.WriteError("MessagePollingBusinessLogic", 0,
                   "List ServerId: " + x.Key);
                // The indexer throws when the server id is not a key in the list; that is caught
                // below and logged as a generic error, even when the action name was also unknown.
                IServer server = Servers[mqo.ServerID];

                if (actionRequest != null)
                    actionRequest.Execute(mqo.MessageProperties, server, cunique);
                else
                {
                    Logger.WriteError("MessagePollingBusinessLogic", 0,
                    "Invalid action name parameter: " + mqo.ActionName);
                }
            }
            catch (Exception ex)
            {
                // Any failure in lookup or execution ends with this log entry, so no exception
                // escapes the pool thread.
                Logger.WriteError("MessagePollingBusinessLogic", 0, "Error executing dynamic query", ex);
            }
        }
    }
}
