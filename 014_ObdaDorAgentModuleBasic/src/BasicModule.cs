/*
 * Base class for agent modules that keep per-server run state in small text files under the user's
 * application-data folder. Each server's file path comes from the subclass's FILE_NAME_TEMPLATE,
 * filled in with the server type and id. SaveLastRuns and LoadLastRuns store a table of key|value
 * lines. SaveCurrentRunTime and GetLastRun store a single value at that same path, so the two
 * styles overwrite each other. UpdateLastRun moves a table entry forward using the header of a
 * command result, and CreateErrorMsg turns an exception into an ERROR element string. I/O errors
 * inside each method's try are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObdaDor.Agent.BO;
using ObdaDor.Utils;
using ObdaDor.Utils.Cache;
using System.Web;
using System.Xml.Linq;
using ObdaDor.Agent.DAL;
using System.Data.SqlClient;
using ObdaDor.Agent.Module.Basic.Properties;
using System.Collections.Concurrent;
using System.IO;

namespace ObdaDor.Agent.Module.Basic
{
    /// <summary>
    /// Contract the agent calls for each server. Run returns an IData batch for one run time, and
    /// Stop takes the same server object.
    /// </summary>
    public interface IBasicModule
    {
        /// <param name="options">Module Options</param>
        /// <param name="currentRunTime">Run Time</param>
        /// <param name="cycleRunInMiliSec">execution time in miliseconds. Used to override the agent module primary setting</param>
        /// <returns>Data</returns>
        IData Run(IServer server, DateTime currentRunTime, Dictionary<string, string> options, int? cycleRunInMiliSec = null);

        bool Stop(IServer server);
    }

    public abstract class BasicModule
    {
        protected string _baseFolder;

        /// <summary>
        /// Formatted with {0} as ServerTypeId and {1} as ServerId, so each server gets its own
        /// state file.
        /// </summary>
        protected abstract string FILE_NAME_TEMPLATE { get; }

        protected abstract string MoudleName { get; }

        protected bool KeepRunning = false;

        protected BasicModule()
        {
        }

        protected string BaseFolder
        {
            get
            {
                // Only a blank value triggers the default, so a subclass can preassign _baseFolder
                // to use another location.
                if (string.IsNullOrWhiteSpace(_baseFolder))
                {
                    // The folder is created on first use so that later file writes do not fail
                    // because it is missing.
                    _baseFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RenbeRa");
                    if (!Directory.Exists(_baseFolder))
                        Directory.CreateDirectory(_baseFolder);
                }
                return _baseFolder;
            }
        }

        protected void SaveLastRuns(IServer server, Dictionary<string, string> lastTimeTable)
        {
            // For example, a template "{0}_{1}.txt" with ServerTypeId 3 and ServerId 12 gives
            // "3_12.txt" in BaseFolder. The formatting and the BaseFolder lookup run outside the
            // try, so their exceptions reach the caller.
            string fileName = Path.Combine(BaseFolder, string.Format(FILE_NAME_TEMPLATE, server.ServerTypeId, server.ServerId));
            try
            {
                List<string> lines = new List<string>();
                foreach (KeyValuePair<string, string> kvp in lastTimeTable)
                {
                    // LoadLastRuns splits on '|' and keeps only the first two pieces, so a '|'
                    // inside a value cuts that value short on reload.
                    lines.Add(kvp.Key + "|" + kvp.Value);
                }
                // Replaces the whole file, including any single value written by
                // SaveCurrentRunTime.
                File.WriteAllLines(fileName, lines.ToArray());
            }
            catch (Exception ex)
            {
                Logger.WriteError("SaveLastRuns", 0, "Error saving last runs from file -" + fileName, ex);
            }
        }

        protected void SaveCurrentRunTime(IServer server, string lastRun)
        {
            string fileName = Path.Combine(BaseFolder, string.Format(FILE_NAME_TEMPLATE, server.ServerTypeId, server.ServerId));
            try
            {
                // Writes to the same file SaveLastRuns uses; GetLastRun reads back only its first
                // line.
                File.WriteAllText(fileName, lastRun);
            }
            catch (Exception ex)
            {
                Logger.WriteError("SaveCurrentRunTime", 0, "Error writing last run to file -" + fileName, ex);
            }
        }

        /// <summary>
        /// Returns the first non-blank line. It returns null when the file is missing, unreadable,
        /// or has no non-blank lines, because ReadAllLines drops blank lines.
        /// </summary>
        protected string GetLastRun(IServer server)
        {
            string fileName = Path.Combine(BaseFolder, string.Format(FILE_NAME_TEMPLATE, server.ServerTypeId, server.ServerId));
            try
            {
                if (File.Exists(fileName))
                {
                    string[] lines = Utilites.ReadAllLines(fileName);
                    if (lines.Length != 0)
                        return lines[0];
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                Logger.WriteError("GetLastRun", 0, "Error retrieving last run from file -" + fileName, ex);
                return null;
            }
            return null;
        }

        protected void LoadLastRuns(IServer server, out Dictionary<string, string> lastTimeTable)
        {
            // Assigned before the try, so callers always get a dictionary, empty if the file is
            // missing. On a read error or a repeated key (Add throws), the entries parsed so far
            // are kept and the error is logged.
            lastTimeTable = new Dictionary<string, string>();
            string fileName = Path.Combine(BaseFolder, string.Format(FILE_NAME_TEMPLATE, server.ServerTypeId, server.ServerId));
            try
            {
                if (File.Exists(fileName))
                {
                    string[] lines = Utilites.ReadAllLines(fileName);
                    for (int i = 0; i < lines.Length; i++)
                    {
                        string[] parts = lines[i].Split(new char[] { '|' });
                        // Lines without a '|' are skipped.
                        if (parts != null && parts.Length > 1)
                            lastTimeTable.Add(parts[0], parts[1]);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError("LoadLastRuns", 0, "Error retrieving last runs from file -" + fileName, ex);
            }
        }

        /// <summary>
        /// Only results that begin with "&lt;HEADER" change the table. If the header has the
        /// attribute named by lastrun, its value is stored as is. Otherwise, when the key already
        /// exists and a curenttime attribute is present, the stored time is pulled forward to nine
        /// minutes before curenttime if it lags by more than ten minutes.
        /// </summary>
        protected void UpdateLastRun(Dictionary<string, string> lastTimeTable, string commandResult, string key, string lastrun = "lastrun")
        {
            try
            {
                if (commandResult.StartsWith("<HEADER"))
                {
                    // Takes the text up to the first '>', so the header must be a self-closing
                    // element such as <HEADER lastrun='...'/>. An unclosed start tag fails to
                    // parse, and that failure is only logged.
                    string header = commandResult.Substring(0, commandResult.IndexOf('>') + 1);
                    XElement headerElement = XElement.Parse(header);
                    if (headerElement.HasAttributes && headerElement.Attribute(lastrun) != null)
                        lastTimeTable[key] = headerElement.Attribute(lastrun).Value;
                    else if (headerElement.HasAttributes && lastTimeTable.ContainsKey(key) && headerElement.Attribute("curenttime") != null)
                    {
                        DateTime lastRunTime = General.ParseDateTimeDB(lastTimeTable[key]);
                        DateTime currentTime = General.ParseDateTimeDB(headerElement.Attribute("curenttime").Value);
                        // Example: stored 10:00 and curenttime 10:15 give 15 > 10, so the entry
                        // becomes 10:06. A stored 10:07 lags only 8 minutes and is left alone.
                        if (currentTime.Subtract(lastRunTime).TotalMinutes > 10)
                        {
                            currentTime = currentTime.AddMinutes(-9);
                            lastTimeTable[key] = General.ParseDateTimeDB(currentTime);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError("QueueUserWorkItem", 0, "failed to save last run for: " + key, ex);
            }
        }

        protected string CreateErrorMsg(string Module, Exception ex, string subModule, string SeverName, int serverid, int sevrerType, string optional = "")
        {
            // Each value is HTML-encoded so that quotes in messages or stack traces cannot break
            // the single-quoted attributes.
            string errorMsg = "<ERROR ex.msg='" + HttpUtility.HtmlEncode(ex.Message) +
                "' ex.stack='" + HttpUtility.HtmlEncode(ex.StackTrace) +
                "' module='" + HttpUtility.HtmlEncode(Module) +
                "' submodule = '" + HttpUtility.HtmlEncode(subModule) +
                "' serverid='" + HttpUtility.HtmlEncode(serverid) +
                "' servertype='" + HttpUtility.HtmlEncode(sevrerType) +
                "' optional='" + HttpUtility.HtmlEncode(optional) + "'  />";
            // Logging failures are swallowed, so the message string is returned either way.
            try
            {
                Logger.WriteInfo(Module, 0, optional, ex);
            }
            catch (Exception)
            {
            }
            return errorMsg;
        }
    }
}
