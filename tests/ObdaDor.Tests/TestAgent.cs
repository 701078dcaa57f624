using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml.Linq;
using ObdaDor.Agent.BL;
using ObdaDor.Agent.DAL;
using ObdaDor.Utils;
using ObdaDor.Utils.Cache;
using Xunit;

namespace ObdaDor.Tests
{
    /// <summary>Tests that share the agent's process-wide singletons run one at a time.</summary>
    [CollectionDefinition("Agent")]
    public class AgentCollection
    {
    }

    /// <summary>
    /// Points the agent's singletons at a temporary folder: in tests the entry assembly, from which
    /// they derive their folders, is null.
    /// </summary>
    internal static class TestAgent
    {
        /// <summary>The central-server stand-in's address in this project's app.config.</summary>
        public const string CentralServerPrefix = "http://127.0.0.1:19101/";

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "obdador-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>A new agent.bs with the base schema, as a new database gets it.</summary>
        public static string UseNewDatabase()
        {
            string connectionString = "data source=" + Path.Combine(NewFolder(), "agent.bs");
            Repository repository = (Repository)FormatterServices.GetUninitializedObject(typeof(Repository));
            SetField(repository, "_sqlLiteConnectionString", connectionString);
            SetField(repository, "_settings_AgentStatus", -1);
            SetField(typeof(Repository), "instance", repository);
            SetField(typeof(AgentBussiensLogic), "_publicKey", Guid.Empty);
            SetField(typeof(AgentBussiensLogic), "_companyidentifier", string.Empty);
            using (SQLiteConnection con = new SQLiteConnection(connectionString))
            {
                con.Open();
                typeof(Repository).GetMethod("CreateBaseSchema", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { con });
            }
            ObdaDorCache.Instance.ClearCache(ClearCacheType.ALL, null);
            return connectionString;
        }

        /// <summary>A FileBackUp that keeps its files in a new folder, or starts anew on the given one.</summary>
        public static FileBackUp UseNewBackUpFolder(string folder = null)
        {
            folder = folder ?? NewFolder();
            FileBackUp backUp = (FileBackUp)FormatterServices.GetUninitializedObject(typeof(FileBackUp));
            SetField(backUp, "FolderPath", folder);
            SetField(backUp, "hdDirectory", new DirectoryInfo(folder));
            SetField(backUp, "fileKeyNumOfCount", new Dictionary<string, FileNumbers>());
            SetField(backUp, "fileNumbersLock", new object());
            SetField(typeof(FileBackUp), "_instance", backUp);
            return backUp;
        }

        public static void Execute(string connectionString, string sql)
        {
            using (SQLiteConnection con = new SQLiteConnection(connectionString))
            {
                con.Open();
                new SQLiteCommand(sql, con).ExecuteNonQuery();
            }
        }

        /// <summary>Waits for the stand-in to keep a report of the module; null when none comes.</summary>
        public static XElement WaitForReport(string reportsFolder, string module, int seconds)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            do
            {
                foreach (string file in Directory.GetFiles(reportsFolder, "*.xml").OrderBy(f => f))
                {
                    XElement report = XElement.Load(file);
                    if ((string)report.Attribute("module") == module)
                        return report;
                }
                Thread.Sleep(200);
            }
            while (DateTime.UtcNow < end);
            return null;
        }

        private static void SetField(object target, string name, object value)
        {
            Type type = target as Type ?? target.GetType();
            type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).SetValue(target is Type ? null : target, value);
        }
    }
}
