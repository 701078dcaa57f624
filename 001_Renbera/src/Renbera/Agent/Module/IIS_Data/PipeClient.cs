using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Renbera.Agent.Module.IIS_Data
{
    /// <summary>
    /// Sends request batches to the agent over the pipe AimModule.PipeName: one connection per
    /// batch, the batch written as UTF-8 JSON ({"List":[...]}) with nothing around it, so the
    /// agent reads to the end of the connection.
    /// </summary>
    public class PipeClient
    {
        /// <summary>
        /// Set on the first failed connect of an outage and cleared by the next successful send.
        /// The drain loop gives up after 7 days and waits for the agent after 1 hour.
        /// </summary>
        public static DateTime? lastTimeFailedToConnect;

        /// <summary>Keeps repeated write errors to one log line until a send succeeds.</summary>
        static bool ISpipeError = false;

        /// <summary>
        /// Returns false when the pipe cannot be opened, the write fails, or the first recorded
        /// failure is 7 or more days old.
        /// </summary>
        public static bool SendRequest(IISRequestDataList request)
        {
            bool result = true;
            try
            {
                using (NamedPipeStream pipeClient = new NamedPipeStream(AimModule.PipeName, FileAccess.ReadWrite))
                {
                    if (!lastTimeFailedToConnect.HasValue || (DateTime.Now - lastTimeFailedToConnect.Value).TotalDays < 7)
                    {
                        if (request != null && pipeClient.CanWrite)
                        {
                            try
                            {
                                byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request));
                                pipeClient.Write(bytes, 0, bytes.Length);
                                if (lastTimeFailedToConnect.HasValue) AimModule.WriteToEventLog("Renbera module success send data to client");
                                lastTimeFailedToConnect = null;
                                ISpipeError = false;
                            }
                            catch (Exception ex)
                            {
                                result = false;
                                if (!ISpipeError) AimModule.WriteToEventLog("Error on server communication.\r\nDetails:\r\n" + ex.Message);
                                ISpipeError = true;
                            }
                        }
                    }
                    else
                    {
                        AimModule.WriteToEventLog("Renbera module stopped running because it can't connect to the client");
                        result = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the first failure of an outage is logged and timed.
                if (!lastTimeFailedToConnect.HasValue)
                {
                    AimModule.WriteToEventLog("SendRequest error\r\nDetails:\r\n" + ex.Message);
                    lastTimeFailedToConnect = DateTime.Now;
                }
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Opens the pipe and writes the probe text the agent ignores. True only if both succeed.
        /// </summary>
        internal static bool CheckConnection()
        {
            try
            {
                using (NamedPipeStream pipeClient = new NamedPipeStream(AimModule.PipeName, FileAccess.ReadWrite))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes("Test_RenbeRa");
                    pipeClient.Write(bytes, 0, bytes.Length);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
