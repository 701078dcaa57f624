/*
 * Finds SNMP agents on the network and reports them as XML. Run resets the shared netdevices bag,
 * then RunDiscovery sends SNMPv1, v2 and v3 discovery probes to UDP port 161. Each agent that
 * answers raises DiscovererAgentFound, which adds one NetworkDevice per distinct ip, name and OID
 * to that bag. After the probes return, Run writes one DEVICE element per entry under a DEVICES
 * root, adds any ERROR element, and clears the bag.
 */
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using ObdaDor.Agent.BO;
using ObdaDor.Agent.Module.Basic;
using ObdaDor.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web;
using System.Xml.Linq;


namespace ObdaDor.Agent.Module.DeviceDiscovery
{
    public class DeviceDiscoverer : IBasicModule
    {
        /// <summary>
        /// Shared between Run and the AgentFound callback; it is null outside a Run call, so the
        /// callback only works while discovery is running.
        /// </summary>
        private ConcurrentBag<NetworkDevice> netdevices = null;

        public IData Run(IServer server, DateTime currentRunTime, System.Collections.Generic.Dictionary<string, string> options, int? cycleMilliSec)
        {
            string errorMsg = "";
            // The wait for each Discover call, in milliseconds: 6000 ms, so the three probe rounds
            // can take about 18 seconds in all.
            int timeout = 6 * 1000; 
            XDocument doc = new XDocument();
            doc.Add(new XElement("DEVICES"));           
            // A new bag for each run, so devices from an earlier run are never reported again.
            netdevices = new ConcurrentBag<NetworkDevice>();
            

            XMLData results = null;

            try
            {


                errorMsg = RunDiscovery(timeout, server, options);

                foreach (NetworkDevice nd in netdevices)
                {
                    XElement device = new XElement("DEVICE");

                    device.Add(new XAttribute("name", nd.Name));
                    device.Add(new XAttribute("ip", nd.Ip));
                    // The oid attribute gets DisplayName, which holds the Id of the variable the
                    // agent returned, not a readable name.
                    device.Add(new XAttribute("oid", nd.DisplayName));
                    doc.Root.Add(device);                    
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError("ObdaDor.Agent.Module.DeviceDiscovery", 0, "Failed to retrieve devices information by SNMP", ex);
                errorMsg = CreateErrorMsg("ObdaDor.Agent.Module.DeviceDiscovery", ex, "Run", server.DisplayName, server.ServerId, server.ServerTypeId, "");
            }

            finally
            {
                // Here errorMsg holds an ERROR element from RunDiscovery or from the catch above.
                // It is added after any DEVICE elements, so devices found before a failure are
                // still reported.
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    // Attribute values in the error string are HTML-encoded, so quotes or angle
                    // brackets in an exception message do not break this parse.
                    XElement errorXml = XElement.Parse(errorMsg);
                    doc.Root.Add(errorXml);
                }

                results = new XMLData(doc);
                // The result is flagged for sending even when no devices were found or an error
                // occurred.
                results.SendData = true;
                // Drops the bag so a late callback cannot add to a finished result.
                netdevices = null;
            }

            return results;
        }

        public bool Stop(IServer server)
        {
            try
            {
                Logger.WriteInfo("Stop DeviceDiscovery", 0, "Stop DeviceDiscovery", null);
            }
            catch (Exception ex)
            {
                Logger.WriteError("ObdaDor.Agent.Module.DeviceDiscovery", 0, "Failed to Stop", ex);
            }
            // Always reports success; a logging failure is only logged.
            return true;
        }

        private string RunDiscovery(int timeout, IServer server, Dictionary<string, string> options)
        {
            string errorMsg = "";
            try
            {
                // Create SNMP discoverer instance
                Discoverer discoverer = new Discoverer();

                // Register DiscovererAgentFound as callback
                discoverer.AgentFound += DiscovererAgentFound;
                // The handler for this event does nothing.
                discoverer.ExceptionRaised += discoverer_ExceptionRaised;

                // The probes go to the broadcast address unless the module's options name another ("address=...").
                IPAddress address = options != null && options.ContainsKey("address") ? IPAddress.Parse(options["address"]) : IPAddress.Broadcast;

                // Start a discover process for SNMPv1 devices listening on port 161
                discoverer.Discover(VersionCode.V1, new IPEndPoint(address, 161), new OctetString("public"), timeout);
                // Start a discover process for SNMPv2 devices listening on port 161
                discoverer.Discover(VersionCode.V2, new IPEndPoint(address, 161), new OctetString("public"), timeout);

                // Start a discover process for SNMPv3 devices listening on port 161
                discoverer.Discover(VersionCode.V3, new IPEndPoint(address, 161), null, timeout);
            }
            catch (Exception ex)
            {                
                Logger.WriteError("ObdaDor.Agent.Module.DeviceDiscovery", 0, "Error running discovery", ex);
                errorMsg = CreateErrorMsg("ObdaDor.Agent.Module.DeviceDiscovery", ex, "RunDiscovery", server.DisplayName, server.ServerId, server.ServerTypeId, "");
            }
            return errorMsg;
        }

        void discoverer_ExceptionRaised(object sender, ExceptionRaisedEventArgs e)
        {

        }

        /// <summary>
        /// Returns a self-closing ERROR element as text, with each value HTML-encoded into a
        /// single-quoted attribute. The SeverName argument is not written into the element.
        /// </summary>
        protected string CreateErrorMsg(string Module, Exception ex, string subModule, string SeverName, int serverid, int sevrerType, string optional = "")
        {
            string error = "<ERROR ex.msg='" + HttpUtility.HtmlEncode(ex.Message) + "' ex.stack='" + HttpUtility.HtmlEncode(ex.StackTrace) +
              "' module='" + HttpUtility.HtmlEncode(Module) + "' submodule = '" + HttpUtility.HtmlEncode(subModule) +
              "' serverid='" + HttpUtility.HtmlEncode(serverid) + "' servertype='" + HttpUtility.HtmlEncode(sevrerType) +
              "' optional='" + HttpUtility.HtmlEncode(optional) + "'  />";

            try
            {
                // A logging failure here is swallowed, so building the error string always
                // succeeds.
                Logger.WriteInfo(Module, 0, optional, ex);

            }
            catch (Exception)
            {
                //internal error
            }
            return error;
        }

        void DiscovererAgentFound(object sender, AgentFoundEventArgs e)
        {
            try
            {
                NetworkDevice nd = new NetworkDevice();
                nd.Ip = e.Agent.Address.ToString();
                // An agent that returns no variable data is listed under the name NA.
                if (e.Variable != null && e.Variable.Data != null)
                    nd.Name = e.Variable.Data.ToString();
                else
                    nd.Name = "NA";
                if (e.Variable != null && e.Variable.Id != null)
                    nd.DisplayName = e.Variable.Id.ToString();
                else
                    nd.DisplayName = String.Empty;

                // Skips an agent that matches an existing entry on all three fields, so an agent
                // that answers both the v1 and v2 probes with the same variable is listed once. An
                // answer that differs in any one field is added as a new device.
                NetworkDevice res = netdevices.FirstOrDefault(i => i.Ip == nd.Ip && nd.Name == i.Name && nd.DisplayName == i.DisplayName);
                if (res == null)
                    netdevices.Add(nd);
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
