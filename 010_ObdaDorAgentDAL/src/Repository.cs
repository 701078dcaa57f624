/*
 * Keeps the agent's configuration in a local SQLite database and an optional XML file, and turns
 * their rows into server, schedule and module objects. One shared instance, reached through
 * Instance, works out the database path on first use, applies the embedded base schema to a new
 * file, and keeps a lazily loaded copy of the SYSTEM_SETTING key/value table that UpdateSetting
 * changes in step with the database. CreateDBVersionOneOfOne brings an existing database up to the
 * layout the readers expect. The Get methods each open a short-lived connection and pass every row
 * to a Populate helper. The two GetServersList overloads build the dictionary of monitored
 * servers, one from the database and one from Configuration.xml, and both store it under the same
 * cache key, so whichever fills it first serves later calls of either until it expires.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using ObdaDor.Agent.BO;
using System.Reflection;

using System.Xml.Linq;
using System.Xml;

using ObdaDor.Utils;
using ObdaDor.Utils.Cache;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;


namespace ObdaDor.Agent.DAL
{
    /// <summary>
    /// Holds per-process state: the settings copy, the connection string and the agent key. The
    /// constructor is private, so callers share that state through Instance.
    /// </summary>
    public class Repository
    {
        public delegate void ConfigurationChanged(string cunique);
        public ConfigurationChanged configurationChangedDelegate;
        public string ExePath;
        private string configurationFileName;
        /// <summary>
        /// Created on the first read of Instance and kept for the life of the process.
        /// </summary>
        private static Repository instance;
        private FileDependency configurationFileDependency;

        /// <summary>
        /// Agent key returned by GetAgentKey; it stays null until a call works out a non-null
        /// value.
        /// </summary>
        private String _cunique = null;

        /// <summary>
        /// Only fixes where the XML configuration lives. The database path is worked out separately
        /// and later, in SQLLiteConnectionString.
        /// </summary>
        private Repository()
        {
            configurationFileName = "Configuration.xml";
            // The folder is joined with a literal backslash, so BuildFileNamePath yields, for
            // example, C:\App\Agent\Configuration\Configuration.xml.
            ExePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Configuration";
        }

        private Dictionary<string, string> _systemSettings = null;
        /// <summary>
        /// Loaded from SYSTEM_SETTING on first access and then kept. UpdateSetting writes each
        /// change to both the table and this dictionary. Rows changed in the table by any other
        /// route, such as ChangeConfiguration(string) or CreateDBVersionOneOfOne, are not seen here
        /// once the dictionary is loaded.
        /// </summary>
        private Dictionary<string, string> SystemSettings
        {
            get
            {
                if (_systemSettings == null)
                    _systemSettings = GetSystemSettings();

                return _systemSettings;
            }
        }

        /// <summary>
        /// A missing key counts as activated. A stored value goes through bool.Parse, which accepts
        /// True or False in any letter case and throws FormatException on anything else.
        /// SetAccountActivation writes bool.ToString output, which always parses back.
        /// </summary>
        public bool IsAccountActivated
        {
            get
            {
                bool res = false;
                if (SystemSettings.ContainsKey("is_account_activated"))
                    res = bool.Parse(SystemSettings["is_account_activated"]);
                else
                    res = true;
                return res;
            }
        }

        /// <summary>
        /// -1 means not read yet, so a stored agent_status of -1 would be read from the settings
        /// again on every access.
        /// </summary>
        int _settings_AgentStatus = -1; //-1=wasnt initiated yet
        /// <summary>
        /// Defaults to 1 when SYSTEM_SETTING has no agent_status row; int.Parse throws on a stored
        /// value that is not a whole number.
        /// </summary>
        public int Setting_AgentStatus
        {
            get
            {
                if (_settings_AgentStatus == -1)
                {
                    if (SystemSettings.ContainsKey("agent_status"))
                    {
                        _settings_AgentStatus = int.Parse(SystemSettings["agent_status"]);
                    }
                    else
                        _settings_AgentStatus = 1;
                }
                return _settings_AgentStatus;
            }
            set
            {
                // UpdateSetting either returns true or throws, so the field changes only after the
                // database write went through.
                if (UpdateSetting("agent_status", value.ToString()))
                    _settings_AgentStatus = value;
            }
        }

        /// <summary>
        /// Stays null until one attempt succeeds; a failed attempt leaves it null, so the next
        /// access tries again from scratch.
        /// </summary>
        string _sqlLiteConnectionString = null;
        public string SQLLiteConnectionString
        {
            get
            {
                if (_sqlLiteConnectionString == null)
                {
                    // The database path is derived from the entry assembly's folder, in which
                    // "configurator" (in any case) is replaced with "Agent", so both programs
                    // open the same file. For example "C:\App\Configurator" gives
                    // "C:\App\Agent\data\agent.bs".
                    string sqllitestring = "data source=" + Path.Combine(Regex.Replace(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "configurator", "Agent", RegexOptions.IgnoreCase), "data", "agent.bs");
                    try
                    {
                        // System.Data.SQLite creates the database file when it is absent, but the
                        // data folder must already exist. Any failure here, including a missing
                        // schema resource, is rethrown below with the path in its message.
                        SQLiteConnection con = new SQLiteConnection(sqllitestring);
                        con.Open();
                        // Runs before the string is cached, so every later connection opens a file
                        // that has at least the base tables.
                        CreateBaseSchema(con);
                        con.Close();
                        _sqlLiteConnectionString = sqllitestring;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Cannot create sqlite connection to db file at: " + sqllitestring + ", ex: " + ex);
                    }
                }
                return _sqlLiteConnectionString;
            }
        }

        /// <summary>
        /// Applies the base schema (agent.sql) to a new database, one without a SYSTEM_SETTING
        /// table.
        /// </summary>
        private static void CreateBaseSchema(SQLiteConnection con)
        {
            // SYSTEM_SETTING acts as the marker: when that table exists, the file counts as set up
            // and no other table is checked.
            SQLiteCommand command = new SQLiteCommand("select count(*) from sqlite_master where type='table' and name='SYSTEM_SETTING'", con);
            if (Convert.ToInt32(command.ExecuteScalar()) > 0)
                return;
            // The script is an embedded resource of this assembly. A wrong resource name makes
            // GetManifestResourceStream return null, and the StreamReader constructor then throws,
            // which SQLLiteConnectionString wraps.
            using (StreamReader reader = new StreamReader(typeof(Repository).Assembly.GetManifestResourceStream("ObdaDor.Agent.DAL.agent.sql")))
            {
                // The whole script goes in as one command text, so it can hold several statements
                // separated by semicolons.
                command = new SQLiteCommand(reader.ReadToEnd(), con);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates the single instance on the first read and returns that same object afterwards.
        /// </summary>
        public static Repository Instance
        {
            get
            {
                if (instance == null)
                    instance = new Repository();

                return instance;
            }
        }

        /// <summary>
        /// Upgrades an existing database in up to three batches. It returns false only when a batch
        /// fails with an error whose message names neither mapped_driver nor platform_type. The two
        /// arguments are used only in the second batch, and only for keys that have no row yet.
        /// </summary>
        public bool CreateDBVersionOneOfOne(string publickey, string CompanyIdentifier)
        {

            try
            {
                using (SQLiteConnection con = new SQLiteConnection(SQLLiteConnectionString))
                {
                    con.Open();
                    StringBuilder query = new StringBuilder();
                    query.Append(@"select value from SYSTEM_SETTING where key='version'");

                    SQLiteCommand command = new SQLiteCommand(query.ToString(), con);
                    object result = command.ExecuteScalar();
                    // ExecuteScalar returns null when there is no version row. That row is written
                    // only at the end of this method, so its absence means the first batch has not
                    // finished on this file before.
                    if (result == null)
                    {
                        try
                        {
                            query.Clear();
                            // Tables are created with IF NOT EXISTS and seed rows use INSERT OR
                            // IGNORE on fixed ids, so running this batch again leaves existing
                            // rows as they are.
                            query.Append(@"
                        CREATE TABLE IF NOT EXISTS DEVICES ( 
                            id           INTEGER PRIMARY KEY AUTOINCREMENT
                                                 NOT NULL
                                                 UNIQUE,
                            display_name VARCHAR,
                            ip           VARCHAR NOT NULL 
                        );

                        CREATE TABLE IF NOT EXISTS WEB_SERVER ( 
                            id           INTEGER PRIMARY KEY AUTOINCREMENT
                                                 NOT NULL
                                                 UNIQUE,
                            display_name VARCHAR NOT NULL,
                            ip           VARCHAR NOT NULL,
                            url          VARCHAR 
                        );

                        CREATE TABLE IF NOT EXISTS CUSTOM_QUERIES ( 
                            id           INTEGER PRIMARY KEY AUTOINCREMENT
                                            NOT NULL
                                            UNIQUE,
                            dbserver_id  INTEGER,
                            display_name VARCHAR,
                            [query]      VARCHAR 
                            );
                    ");
                            // Schedules 5, 6 and 7 get intervals of 86400, 60 and 3600.
                            // CreateUpdateDBServer later links each new database server to
                            // schedules 5 and 6.
                            query.Append(@" 
                                insert OR IGNORE into SCHEDULE (id,name,type,is_repeat,once_at,interval,from_date)
                                values(5,'once a day',1,1,null,86400,'2015-03-03');");

                            query.Append(@"
                                insert OR IGNORE into SCHEDULE (id,name,type,is_repeat,once_at,interval,from_date)
                                values(6,'Every Minute and few sec',1,1,null,60,'2015-03-03');");

                            // Sets the interval to 60 even where row 6 already existed with
                            // another value, because the insert above is ignored for an existing
                            // id.
                            query.Append(@"
                                update SCHEDULE                        
                                set interval = 60
                                where id = 6;");

                            query.Append(@" 
                                insert OR IGNORE into SCHEDULE (id,name,type,is_repeat,once_at,interval,from_date)
                                values(7,'1 Hour',1,1,null,3600,'2015-03-03');");



                            // Module ids are fixed because the SERVER_MODULE statements below, and
                            // CreateUpdateDBServer, refer to modules 13, 14 and 15 by number.
                            query.Append(@" 
                               insert OR IGNORE into Module (id,name,is_active,additional_properties)
                               Values(10,'ObdaDor.Agent.Module.DeviceVitality',1,null);");

                            query.Append(@" 
                               insert OR IGNORE into Module (id,name,is_active,additional_properties)
                                Values(11,'ObdaDor.Agent.Module.DeviceDiscovery',1,null);");

                            query.Append(@" 
                               insert OR IGNORE into Module (id,name,is_active,additional_properties)
                               Values(12,'ObdaDor.Agent.Module.Web',1,null);");

                            query.Append(@" 
                               insert OR IGNORE into Module (id,name,is_active,additional_properties)
                                Values(13,'ObdaDor.Agent.Module.Software',1,null);");

                            query.Append(@" 
                               insert OR IGNORE into Module (id,name,is_active,additional_properties)
                               Values(14,'RenbeRa.Agent.Module.MSSQLQueryStats',1,null);");

                            query.Append(@" 
                               insert OR IGNORE into Module (id,name,is_active,additional_properties)
                                Values(15,'RenbeRa.Agent.Module.MSSQLQueries',1,null);");

                            query.Append(@" 
                               insert OR IGNORE into Module (id,name,is_active,additional_properties)
                               Values(16,'RenbeRa.Agent.Module.IIS7',1,null);");

                            query.Append(@" 
                               insert OR IGNORE into Module (id,name,is_active,additional_properties)
                               Values(17,'RenbeRa.Agent.Module.CustomQuery',1,null);");

                            query.Append(@" 
                               insert OR IGNORE into Module (id,name,is_active,additional_properties)
                               Values(18,'Renbera.Agent.Module.AWS_RDS',1,null);");


                            // Links every DB_SERVER row (server_type 2) to module 15 on schedule
                            // 5, but only when no server_type 2 row for that module exists yet.
                            // For example, with DB servers 1 and 2 and no module-15 rows, two rows
                            // are inserted; once any such row exists, nothing is added for newer
                            // servers here.
                            query.Append(@"
                                 insert into SERVER_MODULE (server_type,server_id,schedule_id,module_id,is_active)
                                 SELECT DISTINCT 2,DB_SERVER.id,5,15,1 FROM DB_SERVER
                                 WHERE NOT EXISTS(SELECT * FROM SERVER_MODULE WHERE server_type = 2 AND module_id = 15 );");

                            // Same pattern for module 14 on schedule 6, which CreateUpdateDBServer
                            // also gives to each new DB server.
                            query.Append(@"
                                 insert into SERVER_MODULE (server_type,server_id,schedule_id,module_id,is_active)
                                 SELECT DISTINCT 2,DB_SERVER.id,6,14,1 FROM DB_SERVER
                                 WHERE NOT EXISTS(SELECT * FROM SERVER_MODULE WHERE server_type = 2 AND module_id = 14 );");

                            // Host servers (server_type 1) get module 13 on schedule 4. Schedule 4
                            // is not among the schedules seeded in this method.
                            query.Append(@"
                                  insert into SERVER_MODULE (server_type,server_id,schedule_id,module_id,is_active)
                                  SELECT DISTINCT 1,HOST_SERVER.id,4,13,1 FROM HOST_SERVER
                                  WHERE NOT EXISTS(SELECT * FROM SERVER_MODULE WHERE server_type = 1 AND module_id = 13 );");


                            // Changes every '=model' in stored connection strings to '=tempdb'.
                            // For example, 'Database=model;Server=x' becomes
                            // 'Database=tempdb;Server=x'.
                            query.Append(@"
                            UPDATE db_server 
                            SET connection_string = replace(connection_string ,'=model', '=tempdb' ) 
                            WHERE connection_string LIKE '%=model%';");



                            // All statements of the batch go in one command. A statement that
                            // throws stops the ones after it in the text.
                            command = new SQLiteCommand(query.ToString(), con);
                            command.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {

                            // An error that names either column is logged only as info, and the
                            // method goes on. Any other error returns false before the version row
                            // is written, so the next call runs the first batch again.
                            if (ex.Message.Contains("mapped_driver") || ex.Message.Contains("platform_type"))
                            {
                                Logger.WriteInfo("ObdaDor.Agent.Logic.DAL.Repository", 0, "CreateDBVersionOneOfOne - mapped_driver", null);
                            }
                            else
                            {
                                Logger.WriteError("ObdaDor.Agent.Logic.DAL.Repository", 0, "CreateDBVersionOneOfOne", ex);
                                return false;
                            }
                        }
                    }
                    query.Clear();
                    query.Append(@"select value from SYSTEM_SETTING where key='account_identifier'");

                    command = new SQLiteCommand(query.ToString(), con);
                    // Despite the variable name, this holds the stored account identifier. The
                    // second batch runs only when a non-empty identifier is already stored.
                    string version = (string)command.ExecuteScalar();
                    Logger.WriteInfo("account_identifier", 0, "account_identifier - " + version, null);
                    if (!string.IsNullOrEmpty(version))
                    {
                        query.Clear();
                        // INSERT OR IGNORE keeps existing values, so the arguments only fill keys
                        // that are missing. A null argument is stored as an empty string through
                        // the parameters below.
                        query.Append(@"
                                insert OR IGNORE into system_setting (key,value)
                                values('account_identifier',@companyIdentifier);");

                        query.Append(@" 
                                insert OR IGNORE into system_setting (key,value)
                                Values('account_public_key',@publicKey);");

                        query.Append(@"
                                insert OR IGNORE into system_setting (key,value)
                                Values('is_account_activated','True');
                                ");

                        // Switches module 9 off and drops WEB_SERVER, which the first batch may
                        // have created. GetWebServers reads CONNECTIONS, which is created next.
                        query.Append(@"
                                    update module
                                    set is_active = 0
                                    where id = 9;");

                        query.Append(@"
                                    DROP TABLE IF EXISTS WEB_SERVER;");

                        query.Append(@"                                    
                                CREATE TABLE IF NOT EXISTS CONNECTIONS ( 
                                    id           INTEGER PRIMARY KEY AUTOINCREMENT
                                                            NOT NULL
                                                            UNIQUE,
                                    display_name VARCHAR NOT NULL,
                                    ip           VARCHAR,
                                    url          VARCHAR,
                                    folder       VARCHAR,
                                    dbconnection VARCHAR,
                                    host_id      INT,
                                    options      VARCHAR

                                );");

                        // Each AIM_SERVER row holds one JSON document in data. GetAimServerNew
                        // turns it back into an object chosen by platform_type.
                        query.Append(@"
                                    CREATE TABLE  IF NOT EXISTS AIM_SERVER (id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL UNIQUE,host_id INTEGER NULL,  data  VARCHAR NOT NULL,platform_type INTEGER NOT NULL);");

                        // SQLite has no ADD COLUMN IF NOT EXISTS, so on a database that already
                        // has these columns the ALTER fails with a message naming the column. The
                        // mapped_driver and platform_type checks in both catch blocks match that
                        // message. Since these two statements come last, everything before them in
                        // this batch has already run by then.
                        query.Append(@"
                                     ALTER TABLE SERVER_MODULE ADD COLUMN platform_type INT;");

                        query.Append(@"
                                     ALTER TABLE HOST_SERVER ADD COLUMN mapped_driver VARCHAR;");

                        command = new SQLiteCommand(query.ToString(), con);
                        command.Parameters.AddWithValue("@companyIdentifier", (object)CompanyIdentifier ?? string.Empty);
                        command.Parameters.AddWithValue("@publicKey", (object)publickey ?? string.Empty);
                        command.ExecuteNonQuery();
                    }
                    query.Clear();
                    // INSERT OR REPLACE writes or overwrites the version row, so later calls skip
                    // the first batch. When the second batch throws, even with an ignored column
                    // error, control jumps to the catch and this write does not happen.
                    query.Append(@"
                        insert or replace into SYSTEM_SETTING (key,value)
                        values('version','1.0.0.0')");

                    command = new SQLiteCommand(query.ToString(), con);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {

                // Same filter as the inner catch, so a column error from the second batch still
                // ends with true.
                if (ex.Message.Contains("mapped_driver") || ex.Message.Contains("platform_type"))
                {
                    Logger.WriteInfo("ObdaDor.Agent.Logic.DAL.Repository", 0, "CreateDBVersionOneOfOne - mapped_driver", null);
                }
                else
                {
                    Logger.WriteError("ObdaDor.Agent.Logic.DAL.Repository", 0, "CreateDBVersionOneOfOne", ex);
                    return false;
                }
            }

            return true;
        }

        #region DB methods


        /// <summary>
        /// Builds the monitored-server dictionary from the database and caches it for 604800
        /// seconds, which is seven days. Keys are the id plus a type name, such as 3Host,
        /// 7DBServer, 2Device, 4Connection or 5Query. A call with no arguments binds to this
        /// overload, not to GetServersList(bool reload = false), because C# prefers the candidate
        /// that needs no default arguments.
        /// </summary>
        public Dictionary<string, IServer> GetServersList()
        {
            Dictionary<string, IServer> serversOut = null;

            string key = "ObdaDorAgentServersList";
            try
            {

                object val;
                // Checked once without the lock and again inside it, so a caller that waited for
                // the lock picks up the dictionary another caller has just cached instead of
                // building it again.
                if (ObdaDorCache.Instance.TryGetValue(key, out val))
                    serversOut = val as Dictionary<string, IServer>;
                else
                {
                    lock (ObdaDorCache.Instance.GetSyncObject(key))
                    {
                        if (ObdaDorCache.Instance.TryGetValue(key, out val))
                            serversOut = val as Dictionary<string, IServer>;
                        else
                        {
                            // Host servers are read before DB servers and connections, which link
                            // to them by host id. Custom queries link to the DB servers read just
                            // before them.
                            var _aimServers = GetAimServerNew();
                            var _hostServers = GetHostServers();
                            var _dbServers = GetDBServers(_hostServers);
                            var _networkDevices = GetNetworkDevices();
                            var _webServers = GetWebServers(_hostServers);
                            var _customQueries = GetQueries(_dbServers);

                            // Created before any Add call. If two sources produce the same key,
                            // Add throws partway through, the catch logs it, and this partly
                            // filled dictionary is returned without being cached.
                            serversOut = new Dictionary<string, IServer>();

                            // GetAimServerNew only yields AWS and MSSQL entries, so in
                            // practice only those two cases add anything here. The platform name
                            // is put in front of the key so AIM ids cannot clash with HOST_SERVER
                            // ids, for example "AWS3Host" next to "3Host".
                            foreach (MonServer s in _aimServers)
                            {
                                switch (s.PlatformType)
                                {
                                    case Platform.Windows:
                                    case Platform.AWS:
                                        serversOut.Add(s.PlatformType.ToString() + s.Id + ServerType.Host.ToString(), s);
                                        break;
                                    case Platform.MSSQL:
                                    case Platform.Queue:
                                        serversOut.Add(s.PlatformType.ToString() + s.Id + ServerType.DBServer.ToString(), s);
                                        break;
                                }

                            }

                            // HOST_SERVER keys carry no platform prefix. Ids may repeat across
                            // tables because the type suffix keeps the keys apart, for example
                            // 3Host and 3DBServer.
                            foreach (HostServer s in _hostServers)
                                serversOut.Add(s.Id + ServerType.Host.ToString(), s);

                            foreach (DBServer s in _dbServers)
                                serversOut.Add(s.Id + ServerType.DBServer.ToString(), s);

                            foreach (MonServer s in _networkDevices)
                                serversOut.Add(s.Id + ServerType.Device.ToString(), s);

                            foreach (MonServer s in _webServers)
                                serversOut.Add(s.Id + ServerType.Connection.ToString(), s);

                            foreach (MonServer s in _customQueries)
                                serversOut.Add(s.Id + ServerType.Query.ToString(), s);

                            // Stored under the same key the XML overload uses, so a later call of
                            // either overload returns whatever was cached first.
                            ObdaDorCache.Instance.Insert(key, serversOut,
                               604800,
                               true, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                // Errors are only logged. When the failure came before the dictionary was created,
                // the caller gets null.
                Logger.WriteError("ObdaDor.Agent.Logic.DAL.Repository", 0, "Exception on GetServersList", ex);
            }


            return serversOut;
        }

        /// <summary>
        /// Turns each AIM_SERVER row into a server by deserialising its data JSON according to
        /// platform_type: AWS rows become RDSService and MSSQL rows become DBServer. Rows with an
        /// undefined platform number, with Platform.Basic or with any other platform add nothing. A
        /// row whose JSON or columns fail to read is logged and skipped, and the loop goes on.
        /// </summary>
        public List<MonServer> GetAimServerNew()
        {
            List<MonServer> hosts = new List<MonServer>();

            using (SQLiteConnection con = new SQLiteConnection(SQLLiteConnectionString))
            {
                con.Open();
                // ORDER BY host_id decides which rows are already in the list when an MSSQL row
                // looks up its host.
                string query = "select * from AIM_SERVER ORDER BY Host_id";
                SQLiteCommand command = new SQLiteCommand(query, con);
                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    String Json = DataRecordHelper.GetString(reader, "data");
                    try
                    {
                        int platform = DataRecordHelper.GetInt32(reader, "platform_type");
                        if (Enum.IsDefined(typeof(Platform), platform))
                        {
                            Platform pType = (Platform)platform;
                            if (pType != Platform.Basic)
                            {
                                MonServer ms = null;

                                Int32 HostServerID = DataRecordHelper.GetInt32(reader, "host_id");

                                switch (pType)
                                {

                                    case Platform.AWS:
                                        ms = Serialize.DeserializeObject<RDSService>(Json);
                                        break;

                                    case Platform.MSSQL:
                                        // Searches the AIM entries read so far, not HOST_SERVER.
                                        // It finds a match only when an earlier AIM row has an id
                                        // equal to this row's host_id; otherwise HostServer is set
                                        // to null.
                                        MonServer resultHost = hosts.Where(host => host.Id == HostServerID).FirstOrDefault();
                                        ms = Serialize.DeserializeObject<DBServer>(Json);
                                        (ms as DBServer).HostServer = resultHost;

                                        break;
                                }
                                if (ms != null)
                                {
                                    // Id, platform and host id come from the table columns and
                                    // replace whatever the JSON carried.
                                    ms.Id = DataRecordHelper.GetInt32(reader, "id");
                                    ms.PlatformType = pType;
                                    ms.HostServerID = HostServerID;
                                    hosts.Add(ms);
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteError("GetNewAimServer", 0, "Error DeserializeObject Rds ", ex);
                    }

                }

                return hosts;

            }
        }

        /// <summary>
        /// Reads every HOST_SERVER row through PopulateHostServer; an empty table gives an empty
        /// list.
        /// </summary>
        public List<HostServer> GetHostServers()
        {
            bool isfirst = false;
            List<HostServer> hosts = new List<HostServer>();
            using (SQLiteConnection con = new SQLiteConnection(SQLLiteConnectionString))
            {
                con.Open();
                string query = "select * from HOST_SERVER";
                SQLiteCommand command = new SQLiteCommand(query, con);
                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    HostServer hs = PopulateHostServer(reader);
                    // Only the first row returned gets pingurl set to true. The query has no ORDER
                    // BY, so which host that is depends on the order in which SQLite returns the
                    // rows.
                    if (!isfirst)
                    {
                        hs.pingurl = true;
                        isfirst = true;
                    }
                    else
                        hs.pingurl = false;
                    hosts.Add(hs);
                }

                return hosts;
            }
        }

        /// <summary>
        /// Every DEVICES row becomes a NetworkDevice, with display_name used as both Name and
        /// DisplayName.
        /// </summary>
        public List<MonServer> GetNetworkDevices()
        {
            List<MonServer> devices = new List<MonServer>();

            using (SQLiteConnection con = new SQLiteConnection(SQLLiteConnectionString))
            {
                con.Open();
                string query = "select * from DEVICES";
                SQLiteCommand command = new SQLiteCommand(query, con);
                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    devices.Add(PopulateNetworkDevice(reader));
                }

                return devices;
            }
        }

        /// <summary>
        /// Reads CONNECTIONS, not WEB_SERVER, and links each row to its host from the given list. A
        /// null list leaves every host link unset and logs one info line per row.
        /// </summary>
        public List<MonServer> GetWebServers(List<HostServer> hosts)
        {
            List<MonServer> connections = new List<MonServer>();

            using (SQLiteConnection con = new SQLiteConnection(SQLLiteConnectionString))
            {
                con.Open();
                string query = "select * from CONNECTIONS";
                SQLiteCommand command = new SQLiteCommand(query, con);
                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    connections.Add(PopulateConnection(reader, hosts));
                }

                return connections;
            }
        }

        /// <summary>
        /// Each CUSTOM_QUERIES row is linked to the DB server whose id matches its dbserver_id, so
        /// the list passed in should already hold the DB servers.
        /// </summary>
        public List<MonServer> GetQueries(List<DBServer> dbservers)
        {
            List<MonServer> queries = new List<MonServer>();

            using (SQLiteConnection con = new SQLiteConnection(SQLLiteConnectionString))
            {
                con.Open();
                string query = "select * from CUSTOM_QUERIES";
                SQLiteCommand command = new SQLiteCommand(query, con);
                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    queries.Add(PopulateQueryServer(reader, dbservers));
                }

                return queries;
            }
        }



        /// <summary>
        /// Returns every MODULE row, including inactive ones.
        /// </summary>
        public List<ModuleObject> GetModules()
        {
            List<ModuleObject> modules = new List<ModuleObject>();

            using (SQLiteConnection con = new SQLiteConnection(SQLLiteConnectionString))
            {
                con.Open();
                string query = "select * from MODULE";
                SQLiteCommand command = new SQLiteCommand(query, con);
                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    modules.Add(PopulateModule(reader));
                }

                return modules;
            }
        }

        /// <summary>
        /// A null or empty host list makes the method read HOST_SERVER again. With an empty host
        /// table, that second read also comes back empty and no DB server gets a host.
        /// </summary>
        public List<DBServer> GetDBServers(List<HostServer> hosts)
        {
            if (hosts == null || hosts.Count == 0)
                hosts = GetHostServers();

            List<DBServer> servers = new List<DBServer>();

            using (SQLiteConnection con = new SQLiteConnection(SQLLiteConnectionString))
            {
                con.Open();
                string query = "select * from DB_SERVER";
                SQLiteCommand command = new SQLiteCommand(query, con);
                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    servers.Add(PopulateDBServer(reader, hosts));
                }

                return servers;
            }
        }

        /// <summary>
        /// Rows with id 0 are skipped. PopulateSchedule returns null for any type other than Daily,
        /// and such a row is still added with a null value. A repeated id would make Add throw.
        /// </summary>
        public Dictionary<int, ISchdule> GetSchedules()
        {
            Dictionary<int, ISchdule> schedules = new Dictionary<int, ISchdule>();

            using (SQLiteConnection con = new SQLiteConnection(SQLLiteConnectionString))
            {
                con.Open();
                string query = "select * from SCHEDULE";
                SQLiteCommand command = new SQLiteCommand(query, con);
                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    int id = 0;
                    ISchdule s = PopulateSchedule(reader, out id);
                    if (id != 0) schedules.Add(id, s);
                }

                return schedules;
            }
        }

        /// <summary>
        /// Each key/value row goes straight into the dictionary, so a key stored twice would make
        /// Add throw and the settings could not load.
        /// </summary>
        public Dictionary<string, string> GetSystemSettings()
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();

            using (SQLiteConnection con = new SQLiteConnection(SQLLiteConnectionString))
            {
                con.Open();
                string query = "select * from SYSTEM_SETTING";
                SQLiteCommand command = new SQLiteCommand(query, con);
                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    string key = DataRecordHelper.GetString(reader, "key");
                    string val = DataRecordHelper.GetString(reader, "value");
                    settings.Add(key, val);
                }

                return settings;
            }
        }

        /// <summary>
        /// Chooses UPDATE or INSERT by looking at the cached settings, not the table, and then
        /// mirrors the change into the cache. It always returns true, and a database error throws
        /// instead. A null value is written as an empty string but cached as null; for example,
        /// UpdateSetting("x", null) stores '' in the table and null in the dictionary.
        /// </summary>
        public bool UpdateSetting(string key, string value)
        {
            using (SQLiteConnection con = new SQLiteConnection(SQLLiteConnectionString))
            {
                con.Open();

                string query = null;
                // The first access loads the settings through a second connection while this one
                // is open. A null key makes ContainsKey throw here, before anything is written.
                if (SystemSettings.ContainsKey(key))
                    query = @"Update SYSTEM_SETTING set value=@value where key=@key;";
                else
                    query = @"Insert into SYSTEM_SETTING (key, value) values (@key,@value);";

                SQLiteCommand command = new SQLiteCommand(query, con);
                command.Parameters.AddWithValue("@key", (object)key ?? string.Empty);
                command.Parameters.AddWithValue("@value", (object)value ?? string.Empty);
                command.ExecuteNonQuery();
                con.Close();

                if (SystemSettings.ContainsKey(key))
                    SystemSettings[key] = value;
                else
                    SystemSettings.Add(key, value);

                return true;
            }
        }

        /// <summary>
        /// Id 0 inserts a new row, and any other id updates that row. Either way the command ends
        /// with a SELECT of the row, which is read back through PopulateDBServer without a host
        /// list. The returned object therefore has no HostServer, and an info line is logged.
        /// </summary>
        public DBServer CreateUpdateDBServer(DBServer dbServer)
        {
            DBServer newServer = null;

            using (SQLiteConnection con = new SQLiteConnection(SQLLiteConnectionString))
            {
                con.Open();

                string query = "";

                // The host id and connection type are formatted into the text as numbers. The
                // display name and connection string go in as parameters, and last_insert_rowid()
                // gives the id just assigned on this connection.
                if (dbServer.Id == 0)
                    query = string.Format(@"Insert into DB_SERVER (host_id, display_name, connection_string, connection_string_type) 
                                            values ({0},@displayName,@connectionString,{1}); SELECT * from DB_SERVER where id= last_insert_rowid();",
                                        dbServer.HostServerID, (int)dbServer.DBConnection.DBConnectionType);
                else
                    query = string.Format(@"Update DB_SERVER set display_name=@displayName, connection_string=@connectionString, connection_string_type={0} where Id={1}; SELECT * from DB_SERVER where id={1}",
                                        (int)dbServer.DBConnection.DBConnectionType, dbServer.Id);
                SQLiteCommand command = new SQLiteCommand(query, con);
                command.Parameters.AddWithValue("@displayName", (object)dbServer.DisplayName ?? string.Empty);
                command.Parameters.AddWithValue("@connectionString", dbServer.DBConnection.ConnectionString);

                SQLiteDataReader reader = command.ExecuteReader();

                if (reader.Read())
                    newServer = PopulateDBServer(reader);

                reader.Close();

                // A new DB server gets seven SERVER_MODULE rows as (schedule, module) pairs:
                // (2,2), (3,3) with options mode=2;runningfor=2, (2,4), (2,5), (2,6), (6,14) and
                // (5,15). If the SELECT returned no row, newServer is null and reading its Id here
                // throws.
                if (dbServer.Id == 0)
                {
                    command.Parameters.Clear();
                    command.CommandText = string.Format(@"Insert into SERVER_MODULE (server_type, server_id, schedule_id, module_id, is_active, options) values (2, {0}, 2, 2, 1, NULL);
                                                      Insert into SERVER_MODULE (server_type, server_id, schedule_id, module_id, is_active, options) values (2, {0}, 3, 3, 1, 'mode=2;runningfor=2');
                                                      Insert into SERVER_MODULE (server_type, server_id, schedule_id, module_id, is_active, options) values (2, {0}, 2, 4, 1, NULL);
                                                      Insert into SERVER_MODULE (server_type, server_id, schedule_id, module_id, is_active, options) values (2, {0}, 2, 5, 1, NULL);
                                                      Insert into SERVER_MODULE (server_type, server_id, schedule_id, module_id, is_active, options) values (2, {0}, 2, 6, 1, NULL);
                                                      Insert into SERVER_MODULE (server_type, server_id, schedule_id, module_id, is_active, options) values (2, {0}, 6, 14, 1, NULL);
                                                      Insert into SERVER_MODULE (server_type, server_id, schedule_id, module_id, is_active, options) values (2, {0}, 5, 15, 1, NULL);", newServer.Id);

                    command.ExecuteNonQuery();
                }

                con.Close();
            }

            return newServer;
        }

        /// <summary>
        /// Inserts when Id is 0 and updates otherwise, then returns the row as read back by
        /// PopulateHostServer, which marks it as Platform.Windows.
        /// </summary>
        public HostServer CreateUpdateHostServer(HostServer hostServer)
        {
            HostServer newServer = null;

            using (SQLiteConnection con = new SQLiteConnection(SQLLiteConnectionString))
            {
                con.Open();

                string query = "";

                // win_credential_type is formatted into the text as a number. Name, ip, user name
                // and password go in as parameters, with null sent as an empty string. Neither
                // statement writes mapped_driver, so an update keeps its stored value.
                if (hostServer.Id == 0)
                {
                    query = string.Format(@"Insert into HOST_SERVER (display_name, ip, win_credential_type, win_credential_user_name, win_credential_password) 
                                            values (@displayName,@ip,{0},@userName,@password); 
                                        SELECT * from HOST_SERVER where id= last_insert_rowid();",
                                        (int)hostServer.WinCredentials.CredentialTypeValue);
                }
                else
                    query = string.Format(@"Update HOST_SERVER set display_name=@displayName, ip=@ip, win_credential_type={0}, win_credential_user_name=@userName, win_credential_password=@password where Id={1}; SELECT * from HOST_SERVER where id={1}",
                                        (int)hostServer.WinCredentials.CredentialTypeValue, hostServer.Id);
                SQLiteCommand command = new SQLiteCommand(query, con);
                command.Parameters.AddWithValue("@displayName", (object)hostServer.DisplayName ?? string.Empty);
                command.Parameters.AddWithValue("@ip", (object)hostServer.Ip ?? string.Empty);
                command.Parameters.AddWithValue("@userName", (object)hostServer.WinCredentials.Username ?? string.Empty);
                command.Parameters.AddWithValue("@password", (object)hostServer.WinCredentials.Password ?? string.Empty);

                SQLiteDataReader reader = command.ExecuteReader();

                if (reader.Read())
                    newServer = PopulateHostServer(reader);

                reader.Close();

                // A new host gets three SERVER_MODULE rows with server_type 1: module 1 on
                // schedule 2, and modules 7 and 8 on schedule 4.
                if (hostServer.Id == 0)
                {
                    command.Parameters.Clear();
                    command.CommandText = string.Format(@"Insert into SERVER_MODULE (server_type, server_id, schedule_id, module_id, is_active, options) values (1, {0}, 2, 1, 1, NULL);
                                                      Insert into SERVER_MODULE (server_type, server_id, schedule_id, module_id, is_active, options) values (1, {0}, 4, 7, 1, NULL);
                                                      Insert into SERVER_MODULE (server_type, server_id, schedule_id, module_id, is_active, options) values (1, {0}, 4, 8, 1, NULL);", newServer.Id);

                    command.ExecuteNonQuery();
                }

                con.Close();
            }

            return newServer;
        }

        /// <summary>
        /// Deletes the DB_SERVER row and then its server_type 2 SERVER_MODULE rows. It returns true
        /// whenever no statement throws, including when no row had that id.
        /// </summary>
        public bool DeleteDBServer(int id)
        {
            bool isOk = false;

            using (SQLiteConnection con = new SQLiteConnection(SQLLiteConnectionString))
            {
                con.Open();

                string query = @"delete from DB_SERVER where id =" + id;
                SQLiteCommand command = new SQLiteCommand(query, con);
                command.ExecuteNonQuery();

                query = @"delete from SERVER_MODULE where server_id =" + id + " and server_type=2";
                command = new SQLiteCommand(query, con);
                command.ExecuteNonQuery();

                isOk = true;
            }

            return isOk;
        }

        /// <summary>
        /// Deletes the host and its server_type 1 module rows, then the DB servers on that host
        /// with their module rows. It returns true unless a statement throws.
        /// </summary>
        public bool DeleteHostServer(int id)
        {
            bool isOk = false;

            using (SQLiteConnection con = new SQLiteConnection(SQLLiteConnectionString))
            {
                con.Open();

                string query = @"delete from HOST_SERVER where id =" + id;
                SQLiteCommand command = new SQLiteCommand(query, con);
                command.ExecuteNonQuery();

                query = @"delete from SERVER_MODULE where server_id =" + id + " and server_type=1";
                command = new SQLiteCommand(query, con);
                command.ExecuteNonQuery();

                // Every DB_SERVER row that belongs to this host is deleted as well, with its module rows.
                query = @"delete from SERVER_MODULE where server_type=2 and server_id in (select id from DB_SERVER where host_id = @id)";
                command = new SQLiteCommand(query, con);
                command.Parameters.AddWithValue("@id", id);
                command.ExecuteNonQuery();

                // Runs after the SERVER_MODULE delete above, whose subquery needs these DB_SERVER
                // rows to still exist.
                query = @"delete from DB_SERVER where host_id =" + id;
                command = new SQLiteCommand(query, con);
                command.ExecuteNonQuery();

                isOk = true;
            }

            return isOk;
        }

        /// <summary>
        /// Executes the given SQL text as it is, with no parameters, and returns true or throws. It
        /// does not refresh the cached settings or the cached server list.
        /// </summary>
        public bool ChangeConfiguration(string nonQuery)
        {
            bool isOk = false;

            using (SQLiteConnection con = new SQLiteConnection(SQLLiteConnectionString))
            {
                con.Open();

                SQLiteCommand command = new SQLiteCommand(nonQuery, con);
                command.ExecuteNonQuery();

                isOk = true;
            }

            return isOk;
        }

        /// <summary>
        /// Stores True or False, which IsAccountActivated parses back.
        /// </summary>
        public bool SetAccountActivation(bool isActive)
        {
            return UpdateSetting("is_account_activated", isActive.ToString());
        }

        /// <summary>
        /// &amp;= still runs the second update when the first returns false. Since UpdateSetting
        /// returns true or throws, the result is true whenever the method returns.
        /// </summary>
        public bool SaveCredentials(string identifier, string publicKey)
        {
            bool res = true;

            res &= UpdateSetting("account_identifier", identifier);
            res &= UpdateSetting("account_public_key", publicKey);

            return res;
        }

        /// <summary>
        /// Gives an empty string when the key is missing, whereas GetLicense gives null in that
        /// case.
        /// </summary>
        public string GetIdentifier()
        {
            string res = string.Empty;

            if (SystemSettings.ContainsKey("account_identifier"))
            {
                res = SystemSettings["account_identifier"].ToString();
            }

            return res;
        }

        public string GetPublicKey()
        {
            string res = string.Empty;
            if (SystemSettings.ContainsKey("account_public_key"))
            {
                res = SystemSettings["account_public_key"].ToString();
            }

            return res;
        }

        public string GetLicense()
        {
            if (SystemSettings.ContainsKey("account_license_info"))
                return (SystemSettings["account_license_info"]);
            else
                return null;

        }

        public bool SaveLicense(string lic)
        {
            return UpdateSetting("account_license_info", lic);

        }

        #endregion

        #region PopulateModules DB

        /// <summary>
        /// Every host read from HOST_SERVER is marked Platform.Windows, and display_name fills both
        /// Name and DisplayName. The credential type number is cast straight to the enum, so an
        /// unlisted number gives an unnamed enum value rather than an error.
        /// </summary>
        private HostServer PopulateHostServer(SQLiteDataReader reader)
        {
            HostServer hs = new HostServer();
            hs.Id = DataRecordHelper.GetInt32(reader, "id");
            hs.Name = DataRecordHelper.GetString(reader, "display_name");
            hs.Ip = DataRecordHelper.GetString(reader, "ip");
            hs.DisplayName = DataRecordHelper.GetString(reader, "display_name");
            hs.mapped_driver = DataRecordHelper.GetString(reader, "mapped_driver");
            hs.PlatformType = Platform.Windows;

            string user = DataRecordHelper.GetString(reader, "win_credential_user_name");
            string password = DataRecordHelper.GetString(reader, "win_credential_password");
            WinCredential.CredentialType type = (WinCredential.CredentialType)DataRecordHelper.GetInt32(reader, "win_credential_type");

            hs.WinCredentials = new WinCredential(user, password, type);

            return hs;
        }

        private NetworkDevice PopulateNetworkDevice(SQLiteDataReader reader)
        {
            NetworkDevice device = new NetworkDevice();
            device.Id = DataRecordHelper.GetInt32(reader, "id");
            device.Name = DataRecordHelper.GetString(reader, "display_name");
            device.DisplayName = DataRecordHelper.GetString(reader, "display_name");
            device.Ip = DataRecordHelper.GetString(reader, "ip");

            return device;
        }



        /// <summary>
        /// The host link is optional. When no host matches host_id, HostServer is null and
        /// HostServerName stays unset.
        /// </summary>
        private AimConnection PopulateConnection(SQLiteDataReader reader, List<HostServer> hosts = null)
        {
            AimConnection conn = new AimConnection();
            conn.Id = DataRecordHelper.GetInt32(reader, "id");
            conn.Name = DataRecordHelper.GetString(reader, "display_name");
            conn.DisplayName = DataRecordHelper.GetString(reader, "display_name");
            conn.Ip = DataRecordHelper.GetString(reader, "ip");
            conn.Url = DataRecordHelper.GetString(reader, "url");
            conn.Folder = DataRecordHelper.GetString(reader, "folder");
            conn.DBconnection = DataRecordHelper.GetString(reader, "dbconnection");
            conn.HostServerID = DataRecordHelper.GetInt32(reader, "host_id");
            conn.options = DataRecordHelper.GetString(reader, "options");

            if (hosts != null)
            {
                var host = hosts.Where(h => h.Id == conn.HostServerID).FirstOrDefault();
                conn.HostServer = host;

                if (host != null)
                    conn.HostServerName = host.DisplayName;
            }
            else
                Logger.WriteInfo("PopulateWebServer", 0, "PopulateWebServer not found host");

            return conn;
        }
        /// <summary>
        /// dbserver stays null when no DB server in the list has this row's dbserver_id.
        /// </summary>
        private Query PopulateQueryServer(SQLiteDataReader reader, List<DBServer> dbservers = null)
        {
            Query q = new Query();
            q.Id = DataRecordHelper.GetInt32(reader, "id");
            q.Name = DataRecordHelper.GetString(reader, "display_name");
            q.DisplayName = DataRecordHelper.GetString(reader, "display_name");
            q.querydata = DataRecordHelper.GetString(reader, "query");

            int dbserverid = DataRecordHelper.GetInt32(reader, "dbserver_id");
            if (dbservers != null)
                q.dbserver = dbservers.Where(dbserver => dbserver.Id == dbserverid).FirstOrDefault();

            return q;
        }
        /// <summary>
        /// The DBConnection gets id 0, while the XML path gives each connection the Id from the
        /// file.
        /// </summary>
        private DBServer PopulateDBServer(SQLiteDataReader reader, List<HostServer> hosts = null)
        {
            DBServer server = new DBServer();
            server.Id = DataRecordHelper.GetInt32(reader, "id");
            server.DisplayName = DataRecordHelper.GetString(reader, "display_name");
            server.HostServerID = DataRecordHelper.GetInt32(reader, "host_id");
            if (hosts != null)
            {
                HostServer host = hosts.Where(h => h.Id == server.HostServerID).FirstOrDefault();
                // PopulateHostServer always sets Platform.Windows, so every host found here
                // qualifies.
                if (host != null && host.PlatformType == Platform.Windows)
                    server.HostServer = host;

            }
            else
                Logger.WriteInfo("PopulateDBServer", 0, "PopulateDBServer not found host");

            string connectionString = DataRecordHelper.GetString(reader, "connection_string");
            DBConnection.ConnectionType type = (DBConnection.ConnectionType)DataRecordHelper.GetInt32(reader, "connection_string_type");

            server.DBConnection = new DBConnection(0, connectionString, type);

            return server;
        }

        /// <summary>
        /// Only Daily rows produce an object. Other types return null with id still set, which
        /// GetSchedules stores as a null value.
        /// </summary>
        private ISchdule PopulateSchedule(SQLiteDataReader reader, out int id)
        {
            ISchdule s = null;

            id = DataRecordHelper.GetInt32(reader, "id");
            string name = DataRecordHelper.GetString(reader, "name");
            SchduleType type = (SchduleType)DataRecordHelper.GetInt32(reader, "type");
            bool isRepeat = DataRecordHelper.GetBoolean(reader, "is_repeat");
            int interval = DataRecordHelper.GetInt32(reader, "interval", 0);
            string onceAt = DataRecordHelper.GetString(reader, "once_at");
            DateTime fromDate = DataRecordHelper.GetDateTime(reader, "from_date");

            TimeSpan onceAtTimeSpan = new TimeSpan();

            switch (type)
            {
                case SchduleType.Daily:
                    {
                        // A non-repeating row needs once_at as hours:minutes; for example '14:30'
                        // gives 14 h 30 min, and anything after a second colon is ignored. A value
                        // without a colon throws. A repeating row leaves the time at zero and
                        // passes interval on, such as 3600 for schedule 7.
                        if (!isRepeat)
                        {
                            string[] onceAtParsed = onceAt.Split(':');
                            onceAtTimeSpan = new TimeSpan(int.Parse(onceAtParsed[0]), int.Parse(onceAtParsed[1]), 0);
                        }

                        s = new DailySchdule(id, onceAtTimeSpan, interval, isRepeat ? DailySchdule.DailyType.Every : DailySchdule.DailyType.OnceAt, fromDate);
                        break;
                    }
            }

            return s;
        }

        /// <summary>
        /// additional_properties holds key=value pairs separated by semicolons; for example
        /// 'a=1;b=2' becomes a→1 and b→2. Pieces that do not split into exactly two parts, such as
        /// 'x' or 'x=y=z', are dropped, and a repeated key makes Add throw.
        /// </summary>
        private ModuleObject PopulateModule(SQLiteDataReader reader)
        {
            ModuleObject module = new ModuleObject();
            module.ID = DataRecordHelper.GetInt32(reader, "id");
            module.Name = DataRecordHelper.GetString(reader, "name");
            module.IsActive = DataRecordHelper.GetBoolean(reader, "is_active");

            string addProp = DataRecordHelper.GetString(reader, "additional_properties");
            module.AdditionalProperties = new Dictionary<string, string>();

            if (!string.IsNullOrWhiteSpace(addProp))
            {
                string[] props = addProp.Split(';');
                if (props != null && props.Length > 0)
                {
                    foreach (string prop in props)
                    {
                        string[] kvp = prop.Split('=');

                        if (kvp.Length == 2)
                            module.AdditionalProperties.Add(kvp[0], kvp[1]);
                    }
                }
            }

            return module;
        }

        /// <summary>
        /// Reads the SERVER_MODULE row the reader is on. options uses the same key=value;key=value
        /// form as module properties, so 'mode=2;runningfor=2' from CreateUpdateDBServer gives
        /// mode→2 and runningfor→2. Numbers for server type and platform are cast straight to their
        /// enums.
        /// </summary>
        public ServerModuleObject PopulateServerModuleObject(SQLiteDataReader reader)
        {
            ServerModuleObject sModuleObj = new ServerModuleObject();
            sModuleObj.ID = DataRecordHelper.GetInt32(reader, "id");
            sModuleObj.ServerType = (ServerType)DataRecordHelper.GetInt32(reader, "server_type");
            sModuleObj.PlatformType = (Platform)DataRecordHelper.GetInt32(reader, "platform_type", -1);
            sModuleObj.IsActive = DataRecordHelper.GetBoolean(reader, "is_active");
            sModuleObj.ServerID = DataRecordHelper.GetInt32(reader, "server_id");
            sModuleObj.ScheduleID = DataRecordHelper.GetInt32(reader, "schedule_id");
            sModuleObj.ModuleID = DataRecordHelper.GetInt32(reader, "module_id");

            string options = DataRecordHelper.GetString(reader, "options");
            sModuleObj.Options = new Dictionary<string, string>();

            if (!string.IsNullOrWhiteSpace(options))
            {
                string[] opts = options.Split(';');
                if (opts != null && opts.Length > 0)
                {
                    foreach (string opt in opts)
                    {
                        string[] kvp = opt.Split('=');

                        if (kvp.Length == 2)
                            sModuleObj.Options.Add(kvp[0], kvp[1]);
                    }
                }
            }

            return sModuleObj;
        }

        #endregion

        #region Configuration File

        /// <summary>
        /// Plain concatenation with a backslash, so the path has Windows form.
        /// </summary>
        private string BuildFileNamePath()
        {
            return ExePath + "\\" + configurationFileName;
        }

        /// <summary>
        /// Returns null when the file does not exist. A malformed file makes XDocument.Load throw
        /// to the caller.
        /// </summary>
        public XDocument GetConfigFileXML()
        {
            string filePath = BuildFileNamePath();
            XDocument doc = null;

            if (!String.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                doc = XDocument.Load(filePath);
            }

            return doc;
        }

        /// <summary>
        /// Sets the value of the single node the XPath selects and saves the whole file. The node
        /// must be one whose Value can be set, such as an attribute or text node. An element, or no
        /// match at all, throws; that is logged and reported as false. A missing file also gives
        /// false, but without a log entry.
        /// </summary>
        public bool ChangeConfiguration(string xPathSingleNode, string value)
        {
            bool res = false;

            try
            {

                string filePath = BuildFileNamePath();

                if (!String.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(filePath);

                    doc.SelectSingleNode(xPathSingleNode).Value = value;

                    doc.Save(filePath);

                    res = true;
                }
            }
            catch (Exception ex)
            {

                Logger.WriteError("ObdaDor.Agent.Logic.DAL.Repository", 0, "Exception on ChangeConfiguration", ex);
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Reads the servers from Configuration.xml instead of the database. With reload true, both
        /// cache checks are skipped and the dictionary is rebuilt under the lock. Only a call that
        /// passes an argument reaches this overload. When the file is missing, the result is null
        /// and the cache is left as it was.
        /// </summary>
        public Dictionary<string, IServer> GetServersList(bool reload = false)
        {
            Dictionary<string, IServer> serversOut = null;

            string key = "ObdaDorAgentServersList";
            try
            {
                object val;
                if (!reload && ObdaDorCache.Instance.TryGetValue(key, out val))
                {
                    serversOut = val as Dictionary<string, IServer>;
                }
                else
                {
                    lock (ObdaDorCache.Instance.GetSyncObject(key))
                    {
                        if (!reload && ObdaDorCache.Instance.TryGetValue(key, out val))
                        {
                            serversOut = val as Dictionary<string, IServer>;
                        }
                        else
                        {
                            string filePath = BuildFileNamePath();

                            if (!String.IsNullOrEmpty(filePath) && File.Exists(filePath))
                            {
                                XmlDocument doc = new XmlDocument();
                                doc.Load(filePath);

                                // Each SelectSingleNode path must exist. A null node makes the
                                // matching Fill method throw, and the whole load then ends in the
                                // catch with null.
                                Dictionary<int, ISchdule> schdules = FillSchdules(doc.SelectSingleNode("/ObdaDor/Schedules"));
                                Dictionary<int, DBConnection> dbConnections = FillDBConnections(doc.SelectSingleNode("/ObdaDor/DBConnections"));
                                Dictionary<int, WinCredential> winCredentials = FillWinCredentials(doc.SelectSingleNode("/ObdaDor/WinCredentials"));
                                // Credentials and DB connections are read first because
                                // FillServers resolves hosts and DB servers against them by id.
                                // The parsed schedules are not passed on, but a malformed schedule
                                // entry still aborts the load.
                                serversOut = FillServers(doc.SelectSingleNode("/ObdaDor/Servers"), winCredentials, dbConnections);

                                ObdaDorCache.Instance.Insert(key, serversOut,
                                    604800,
                                    true, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError("ObdaDor.Agent.Logic.DAL.Repository", 0, "Exception on GetServersList", ex);
            }
            return serversOut;
        }

        /// <summary>
        /// Each child needs ScheduleType and Id attributes and a first child element holding
        /// DailyType, FromDate and either OnceAt (hours:minutes) or Every. Types other than Daily
        /// are ignored. A missing attribute or a repeated Id throws.
        /// </summary>
        private Dictionary<int, ISchdule> FillSchdules(XmlNode xmlNodeSchdules)
        {
            Dictionary<int, ISchdule> schdules = new Dictionary<int, ISchdule>();

            foreach (XmlNode node in xmlNodeSchdules)
            {
                SchduleType type = (SchduleType)int.Parse(node.Attributes["ScheduleType"].Value);
                int id = int.Parse(node.Attributes["Id"].Value);

                XmlNode childNode = node.FirstChild;

                switch (type)
                {
                    case SchduleType.Daily:
                        {
                            DailySchdule.DailyType dailyType = (DailySchdule.DailyType)int.Parse(childNode.Attributes["DailyType"].Value);
                            DateTime fromDate = General.ParseDateTime(childNode.Attributes["FromDate"].Value);

                            // For the Every type the time stays zero, and for OnceAt the every
                            // value stays 0. For example, OnceAt="06:15" gives 6 h 15 min and
                            // every 0.
                            TimeSpan onceAt = new TimeSpan();
                            int every = 0;

                            switch (dailyType)
                            {
                                case DailySchdule.DailyType.OnceAt:
                                    {
                                        string[] onceAtParsed = childNode.Attributes["OnceAt"].Value.Split(':');
                                        onceAt = new TimeSpan(int.Parse(onceAtParsed[0]), int.Parse(onceAtParsed[1]), 0);
                                    }
                                    break;
                                case DailySchdule.DailyType.Every:
                                    {
                                        every = int.Parse(childNode.Attributes["Every"].Value);
                                    }
                                    break;
                            }

                            DailySchdule s = new DailySchdule(id, onceAt, every, dailyType, fromDate);
                            schdules.Add(id, s);
                        }
                        break;

                }
            }

            return schdules;
        }

        /// <summary>
        /// Each child becomes a DBConnection keyed by its Id attribute, with Type cast straight to
        /// the enum. A missing attribute or a repeated Id throws.
        /// </summary>
        private Dictionary<int, DBConnection> FillDBConnections(XmlNode xmlNodeDBConnections)
        {
            Dictionary<int, DBConnection> dbConnections = new Dictionary<int, DBConnection>();

            foreach (XmlNode node in xmlNodeDBConnections)
            {
                int id = int.Parse(node.Attributes["Id"].Value);
                DBConnection.ConnectionType type = (DBConnection.ConnectionType)int.Parse(node.Attributes["Type"].Value);
                string connStr = node.Attributes["ConnectionString"].Value;

                DBConnection conn = new DBConnection(id, connStr, type);

                dbConnections.Add(id, conn);
            }

            return dbConnections;
        }

        /// <summary>
        /// Each child needs Id, Type, UserName and Password attributes. The values are taken as
        /// written in the file, and a repeated Id throws.
        /// </summary>
        private Dictionary<int, WinCredential> FillWinCredentials(XmlNode xmlNodeWinCredentials)
        {
            Dictionary<int, WinCredential> winCredentials = new Dictionary<int, WinCredential>();

            foreach (XmlNode node in xmlNodeWinCredentials)
            {
                int id = int.Parse(node.Attributes["Id"].Value);
                WinCredential.CredentialType type = (WinCredential.CredentialType)int.Parse(node.Attributes["Type"].Value);
                string username = node.Attributes["UserName"].Value;
                string pwd = node.Attributes["Password"].Value;

                WinCredential cred = new WinCredential(id, username, pwd, type);

                winCredentials.Add(id, cred);
            }

            return winCredentials;
        }

        /// <summary>
        /// Only children named exactly Hosts and DBservers (case-sensitive) are used, and any other
        /// child is ignored. Hosts go in first because FillDBServers finds each server's host under
        /// its Host key. If either node is absent, the foreach in the matching Fill method throws
        /// on null.
        /// </summary>
        private Dictionary<string, IServer> FillServers(XmlNode xmlNodeServers, Dictionary<int, WinCredential> winCredentials, Dictionary<int, DBConnection> dbConnections)
        {
            Dictionary<string, IServer> Servers = new Dictionary<string, IServer>();

            XmlNode xmlNodeHosts = null;
            XmlNode xmlNodeDbServers = null;

            foreach (XmlNode node in xmlNodeServers)
            {
                switch (node.Name)
                {
                    case "Hosts":
                        xmlNodeHosts = node;
                        break;
                    case "DBservers":
                        xmlNodeDbServers = node;
                        break;
                }
            }

            FillHosts(Servers, xmlNodeHosts, winCredentials);
            FillDBServers(Servers, xmlNodeDbServers, dbConnections);

            return Servers;
        }

        private void FillHosts(Dictionary<string, IServer> Servers, XmlNode xmlNodeHosts, Dictionary<int, WinCredential> winCredentials)
        {
            foreach (XmlNode node in xmlNodeHosts)
            {
                int id = int.Parse(node.Attributes["Id"].Value);

                string name = node.Attributes["Name"].Value;
                string display = node.Attributes["DisplayName"].Value;
                int winCredentialId = int.Parse(node.Attributes["WinCredentialId"].Value);
                string ip = node.Attributes["Ip"].Value;

                // WinCredentialId must name an entry read by FillWinCredentials; otherwise the
                // indexer throws KeyNotFoundException. The key uses the same form as the database
                // overload, so Id 3 is stored as 3Host.
                HostServer host = new HostServer(id, display, name, winCredentials[winCredentialId], ip);

                Servers.Add(id + ServerType.Host.ToString(), host);
            }
        }

        private void FillDBServers(Dictionary<string, IServer> Servers, XmlNode xmlNodeDBServers, Dictionary<int, DBConnection> dbConnections)
        {
            foreach (XmlNode node in xmlNodeDBServers)
            {
                int id = int.Parse(node.Attributes["Id"].Value);

                int hostId = int.Parse(node.Attributes["HostId"].Value);
                string display = node.Attributes["DisplayName"].Value;
                int dbconId = int.Parse(node.Attributes["DBConnectionId"].Value);

                // HostId 3 is looked up as 3Host. An unknown HostId or DBConnectionId throws
                // KeyNotFoundException, and a host entry that is not a HostServer gives null
                // through the as cast.
                DBServer server = new DBServer(id, display, Servers[hostId + ServerType.Host.ToString()] as HostServer, dbConnections[dbconId]);

                Servers.Add(id + ServerType.DBServer.ToString(), server);
            }
        }

        #endregion

        #region Helpers

        public string GetAgentKey()
        {
            if (_cunique != null)
                return _cunique;

            string cunique_change = ConfigurationManager.AppSettings["cunique_change"];
            string cunique = ConfigurationManager.AppSettings["cunique"];
            if (string.IsNullOrEmpty(cunique_change) && (string.IsNullOrEmpty(cunique) || !cunique.Contains(Environment.MachineName)))
            {
                System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

                cunique = GetIP() + "_" + Environment.MachineName;
                // Removing the old entry first makes the Add below write one fresh entry under the
                // key.
                if (!string.IsNullOrEmpty(cunique))
                    config.AppSettings.Settings.Remove("cunique");

                config.AppSettings.Settings.Add("cunique", cunique);
                // Modified saves only changed settings. ConfigurationManager.AppSettings in this
                // process keeps the value it loaded, and later calls return the copy in _cunique.
                config.Save(ConfigurationSaveMode.Modified);
            }
            _cunique = cunique;
            return _cunique;
        }

        /// <summary>
        /// Returns the first IPv4 address in the DNS entry for this machine's own host name, in the
        /// order DNS lists them. When there is none, it returns the host name, so the agent key
        /// still gets a value. Dns.GetHostEntry throws when the name cannot be resolved.
        /// </summary>
        internal string GetIP()
        {
            IPHostEntry host;
            string localIP = string.Empty;
            host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    localIP = ip.ToString();
                    break;
                }
            }

            if (string.IsNullOrEmpty(localIP))
                localIP = host.HostName;

            return localIP;
        }
        #endregion
    }
}
