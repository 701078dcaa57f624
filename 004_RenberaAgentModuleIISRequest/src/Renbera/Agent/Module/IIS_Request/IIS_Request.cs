/*
 * Gathers the current IIS requests from IISRequestManager, stamps each with this machine's first
 * IPv4 address, and adds each one as a node under a single Report root element. Run wraps that
 * document in XMLData and sets SendData only when at least one request was found. A failed or
 * empty collection still returns a document, but one that is not flagged for sending. A failure is
 * logged and also written into the same Report element as an error node.
 */
using Renbera.Agent.Module.IIS_Request.Models;
using ObdaDor.Agent.BL;
using ObdaDor.Agent.BO;
using ObdaDor.Agent.Module.Basic;
using ObdaDor.Utils;
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Xml.Linq;
namespace Renbera.Agent.Module.IIS_Request
{
    public class IIS_Request : BasicModule, IBasicModule
    {
        protected override string MoudleName
        {
            get
            {
                return "RenbeRa.Agent.Module.IIS_Request";
            }
        }
        protected override string FILE_NAME_TEMPLATE
        {
            get
            {
                return string.Empty;
            }
        }

        public IIS_Request() { }
        public IData Run(IServer server, DateTime currentRunTime, Dictionary<string, string> options, int? cycleMilliSec)
        {
            
            XDocument xmlDoc;
            // GetRequestInfo assigns xmlDoc before its try block, so Run always has a document to
            // wrap, even after an exception.
            var recordExist = GetRequestInfo(out xmlDoc, server);
                        
            XMLData xmlData = new XMLData(xmlDoc);
            xmlData.SendData = recordExist;
            return xmlData;
        }

        private bool GetRequestInfo(out XDocument xmlDoc, IServer server)
        {
            bool bHaveRecord = false;//判斷是否有需要上報的資料容器
            xmlDoc = new XDocument();
            XElement report = new XElement("Report");
            List<IISRequestData> requests=null;
            xmlDoc.Add(report);
            try
            {
                requests = IISRequestManager.GetCurrentRequests();
                if (requests!=null&&requests.Count > 0)
                {
                    bHaveRecord = true;//有獲取要上報的資料
                    foreach (var req in requests)
                    {
                        req.ServerIp= GetLocalIPAddress();
                        report.Add(req.CreateXMLNode());                        
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteError("IIS_REQUEST", 0, "GetRequestInfo Failed", e);
                report.Add(CreateErrorMsg(MoudleName, e, MoudleName, server.DisplayName, server.ServerId, server.ServerTypeId, "GetRequestInfo"));
                
            }
            return bHaveRecord;
        }

        public static string GetLocalIPAddress()
        {
            try
            {
                // 獲取本機DNS的名字
                IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());

                // Returns the first IPv4 address in the order the lookup lists them, skipping
                // IPv6. It returns an empty string when there is none or the lookup throws.
                foreach (IPAddress ipAddress in hostEntry.AddressList)
                {
                    // 只考慮IPv4的地址
                    if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return ipAddress.ToString();
                    }
                }
            }
            catch(Exception e)
            {
                Logger.WriteError("IIS_REQUEST", 0, "GetLocalIPAddress Failed", e);
            }

            return "";
        }
        /// <summary>
        /// Does nothing and always returns true.
        /// </summary>
        public bool Stop(IServer server)
        {
            return true;
        }
    }
}
