/*
 * Defines the serializable business objects an agent passes around: monitored servers, database
 * connections, query statistics, process snapshots, schedules and test results. Server types
 * derive from MonServer, which holds the id, display name, platform and server type. Each subclass
 * turns itself into an XML element by starting with the attributes from GetXmlAttributes and then
 * adding its own. DataContract and DataMember attributes mark what travels through DataContract
 * serialization, and members without DataMember are left out. Device is the base for WMI-backed
 * collectors, and its static UpdateProcessCreationDate shifts time attributes in a collected XML
 * tree using time zone values found in that same tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Globalization;
using System.Diagnostics;
using System.Management;
using ObdaDor.Utils;
using System.Xml.Linq;

namespace ObdaDor.Agent.BO
{
    /// <summary>
    /// Plain holder of limits and an end date; nothing in this code checks or enforces them.
    /// </summary>
    public class AccountLicenseInfo
    {
        public int HostLimit { get; set; }
        public int SQLLimit { get; set; }
        public DateTime EndOfTrail { get; set; }
    }
}

namespace ObdaDor.Agent.BO
{
    /// <summary>
    /// Base of the contract types; Id is the only member it serializes.
    /// </summary>
    [DataContract]
    public class BaseObject
    {      
        [DataMember]
        public int Id { get; set; }
       
        /// <summary>
        /// Internal, so only code in this assembly can build an object with a given id; the public
        /// constructor leaves Id at 0.
        /// </summary>
        internal BaseObject(int id)
        {
            this.Id = id;
        }

        public BaseObject()
        {
        }
    }
}
namespace ObdaDor.Agent.BO
{
    /// <summary>
    /// A named query bound to a database server, built with ServerType.Query so ServerTypeId
    /// reports that type.
    /// </summary>
    [DataContract]
    public class Query : MonServer
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public MonServer dbserver { get; set; }

        /// <summary>
        /// Serialized with the object but not written by CreateXMLNode.
        /// </summary>
        [DataMember]
        public string querydata { get; set; }

        public Query():base(ServerType.Query)
        {
        }

        /// <summary>
        /// The server is passed as a DBServer but stored as MonServer, and the name goes both to
        /// Name and, through the base constructor, to DisplayName.
        /// </summary>
        public Query(int Id, string name, DBServer dbserver, string query)
            : base(Id, ServerType.Query, name)
        {
            this.Name = name;            
            this.querydata = query;
            this.dbserver = dbserver;
        }

        /// <summary>
        /// Yields a QUERY element carrying id, displayname and platformId from the base, then name,
        /// then the server's own element nested inside. Name and dbserver must be set first: the
        /// parameterless constructor leaves both null, XAttribute rejects a null value, and
        /// dbserver.CreateXMLNode needs an instance.
        /// </summary>
        public override XElement CreateXMLNode()
        {
            XElement xElementSelf = new XElement("QUERY");

            //Append the object's default behavior
            List<XAttribute> lstXmlAttributes = base.GetXmlAttributes();
            foreach (XAttribute xa in lstXmlAttributes)
                xElementSelf.Add(xa);

            XAttribute itemName = new XAttribute("name", this.Name);
            xElementSelf.Add(itemName);

            // The nested element depends on the runtime type of dbserver, for example DBSERVER for
            // a DBServer.
            XElement xElementDBServer = dbserver.CreateXMLNode();
            xElementSelf.Add(xElementDBServer);

            return xElementSelf;
        }
    }
}


//===========================================================================================
// SQL DBConnection
//===========================================================================================

namespace ObdaDor.Agent.BO
{
    /// <summary>
    /// Holds a connection string and pulls user, password and server out of it on demand.
    /// </summary>
    [DataContract]
    public class DBConnection : BaseObject
    {
        public enum ConnectionType
        {
            None,
            DBUser,
            Win,
            Host
        }

        /// <summary>
        /// Serialized alongside the connection string; the getters below may overwrite these from
        /// the string once per instance.
        /// </summary>
        [DataMember]
        private string _UserName;
        [DataMember]
        private string _Password;
        [DataMember]
        private string _IP;

        [DataMember]
        public string _ConnectionString;

        [DataMember]
        public ConnectionType DBConnectionType { get; set; }

        /// <summary>
        /// Not a DataMember, so it is false after deserialization as well as after construction,
        /// and the first getter call then parses _ConnectionString.
        /// </summary>
        private bool parsed;

        public string ConnectionString
        {
            get { return _ConnectionString; }
            // Setting the string parses it at once, so the getters reflect it immediately. Parsing
            // only overwrites keys present in the new string; a key missing from it keeps the
            // value from the previous string.
            set
            {
                _ConnectionString = value;
                ParseConnectionString();
            }
        }

        public string UserName
        {
            get
            {
                if (!parsed)
                    ParseConnectionString();
                return _UserName;
            }
        }

        public string Password
        {
            get
            {
                if (!parsed)
                    ParseConnectionString();
                return _Password;
            }
        }

        public string IP
        {
            get
            {
                if (!parsed)
                    ParseConnectionString();
                return _IP;
            }
        }

        /// <summary>
        /// Starts every field as empty rather than null, so the getters return empty strings until
        /// a string containing the keys is set.
        /// </summary>
        public DBConnection()
        {
            _UserName = string.Empty;
            _Password = string.Empty;
            _IP = string.Empty;
            _ConnectionString = string.Empty;
            parsed = false;
        }

        /// <summary>
        /// This constructor never sets _UserName, _Password or _IP to empty. Keys absent from the
        /// string therefore stay null here, not empty.
        /// </summary>
        public DBConnection(int Id, string connectionString, ConnectionType connectionType)
            : base(Id)
        {
            this.ConnectionString = connectionString;
            this.DBConnectionType = connectionType;
        }

        /// <summary>
        /// Splits on ';' into pairs and each pair on '=', then compares the key, lowercased and
        /// trimmed, against user id, password and server. The value is kept untrimmed. For
        /// "Server=db1; User ID=app;Password=pw" it yields IP "db1", UserName "app" and Password
        /// "pw". Other keys are ignored, and when a key repeats the last one wins.
        /// </summary>
        void ParseConnectionString()
        {
            // Set before splitting, so the lazy getters do not parse again after this call.
            parsed = true;
            string[] strConnKeyValues = _ConnectionString.Split(';');
            foreach (string strKeyValueElements in strConnKeyValues)
            {
                string[] strKeyValue = strKeyValueElements.Split('=');
                if (strKeyValue[0].ToLower().Trim().Equals("user id"))
                {
                    _UserName = strKeyValue[1];
                }
                else if (strKeyValue[0].ToLower().Trim().Equals("password"))
                {
                    _Password = strKeyValue[1];
                }
                else if (strKeyValue[0].ToLower().Trim().Equals("server"))
                {
                    _IP = strKeyValue[1];
                }
            }
        }
    }
}
namespace ObdaDor.Agent.BO
{
    /// <summary>
    /// Base for collectors that read data through WMI; subclasses provide the name, the output node
    /// and the data fetch.
    /// </summary>
    public abstract class Device
    {
        private const string MOUDLE_NAME = "ObdaDor.Agent.Module.OSInfo.Devices.Device";

        protected Device()
        {
        }

        /// <summary>
        /// Cleared by KillQueryWMI; subclasses can read it to stop their work.
        /// </summary>
        protected bool keepRunning = true;

        public string errorMsg = string.Empty;

        public abstract bool IsPref { get; }

        public abstract string Name { get; }

        public abstract object BuildNode();

        public abstract bool GetData(WMI wmi, string options);

        public abstract bool GetDataFormated(WMI wmi);

        /// <summary>
        /// Throws unless a subclass overrides it; the same holds for the GetData overload with an
        /// out exception below.
        /// </summary>
        public virtual bool GetPrefCounter(string host, WMI wmi, int delaycheck)
        {
            throw new Exception("Not Impelmented");
        }

        public virtual bool GetData(WMI wmi, out Exception ex)
        {
            throw new Exception("Not Impelmented");
        }

        /// <summary>
        /// Clears keepRunning before asking WMI to kill the query named by name, so the flag is off
        /// even when that call fails. A failure is logged and not rethrown, and a null wmi only
        /// clears the flag.
        /// </summary>
        public void KillQueryWMI(WMI wmi, string name)
        {
            keepRunning = false;
            try
            {
                if (wmi != null)
                    wmi.KillQueryWMI(name);
            }
            catch (Exception)
            {
                Logger.WriteInfo("Failed wmi", 0, "KillQueryWMI", null);
            }
        }

        /// <summary>
        /// Runs query against the CIMV2 namespace under this device's Name. It returns false when
        /// QueryWMI_CIMV2 reports failure. When the call throws, the exception comes back in
        /// exception while the return value stays true, so callers need to check both. A null wmi
        /// ends up as a NullReferenceException in exception.
        /// </summary>
        public bool GetData(WMI wmi, string query, out ManagementObjectCollection managementObjectCollection, out Exception exception)
        {
            managementObjectCollection = null;
            exception = null;
            bool queryResult = true;
            try
            {
                if (!wmi.QueryWMI_CIMV2(query, out managementObjectCollection, this.Name,"CIMV2"))
                    queryResult = false;
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            return queryResult;
        }

        /// <summary>
        /// Rewrites the lbt attribute of MEMORY and the cr attribute of every PROC under PROCESSES
        /// in the given root. With a TIMEZONE element, each parsed time is moved back by b minutes,
        /// or by b minus dlb when it lies between the sdl and edl dates inclusive, and is written
        /// as "yyyyMMdd HH:mm:ss". Without a TIMEZONE element, each parseable time is blanked
        /// instead. Any exception is swallowed, and the method returns without error.
        /// </summary>
        public static void UpdateProcessCreationDate(XElement xElementRoot)
        {
            try
            {
                XElement time = xElementRoot.Element("TIMEZONE");
                XElement processes = xElementRoot.Element("PROCESSES");
                XElement memoryItem = xElementRoot.Element("MEMORY");

                if (time != null)
                {
                    //Get WMI zone && now UCTZone
                    XAttribute sDaylight = time.Attributes("dlb").First();
                    XAttribute sStandardAttribute = time.Attributes("b").First();
                    XAttribute startDaylight = time.Attributes("sdl").First();
                    XAttribute endDaylight = time.Attributes("edl").First();
                    DateTime sStartDL = DateTime.MinValue;
                    DateTime sEndDL = DateTime.MinValue;
                    // TryParse is tried first with the current culture, and the fixed "yyyyMMdd
                    // HH:mm:ss" format second. If both fail, the bound stays DateTime.MinValue,
                    // which switches off the daylight branch below.
                    try
                    {
                        if (startDaylight.Value != null)
                        {
                            if (!DateTime.TryParse(startDaylight.Value, out sStartDL))
                                DateTime.TryParseExact(startDaylight.Value, "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out sStartDL);
                        }

                        if (endDaylight.Value != null)
                        {
                            if (!DateTime.TryParse(endDaylight.Value, out sEndDL))
                                DateTime.TryParseExact(endDaylight.Value, "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out sEndDL);
                        }
                    }
                    catch { }

                    // Both offsets are minutes; a non-numeric value throws here, before any change
                    // is made. Example: a b of 120 and a dlb of 60 move a time inside the window
                    // back by 60 minutes and one outside it back by 120.
                    int sStandard = int.Parse(sStandardAttribute.Value);
                    int sDaylightValue = int.Parse(sDaylight.Value);

                    //Calc on bootTime
                    if (memoryItem != null)
                    {
                        DateTime BootTimeSrc;
                        XAttribute bootTime = memoryItem.Attribute("lbt");
                        if (bootTime != null && DateTime.TryParse(bootTime.Value, out BootTimeSrc))
                        {
                            //If we are currently in day light saving mode
                            if (sStartDL != DateTime.MinValue && sEndDL != DateTime.MinValue && BootTimeSrc.CompareTo(sStartDL) >= 0 && BootTimeSrc.CompareTo(sEndDL) <= 0)
                            {
                                // Re-parses the original attribute text, which TryParse has
                                // already accepted, so the shift starts from the unshifted value.
                                BootTimeSrc = DateTime.Parse(bootTime.Value).AddMinutes(-sStandard + sDaylightValue);
                            }
                            else
                            {
                                BootTimeSrc = DateTime.Parse(bootTime.Value).AddMinutes(-sStandard);
                            }
                            // The rewritten value uses the fixed format, whatever format it was
                            // read in.
                            memoryItem.SetAttributeValue("lbt", BootTimeSrc.ToString("yyyyMMdd HH:mm:ss"));
                        }
                    }

                    //Calc on processes
                    if (processes != null)
                    {
                        IEnumerable<XElement> lstProcesses = processes.Elements("PROC");
                        if (lstProcesses != null)
                        {
                            foreach (XElement process in lstProcesses)
                            {
                                DateTime CreationDateSrc;
                                XAttribute creationTime = process.Attribute("cr");
                                if (creationTime != null && DateTime.TryParse(creationTime.Value, out CreationDateSrc))
                                {
                                    //If we are currently in day light saving mode
                                    if (sStartDL != DateTime.MinValue && sEndDL != DateTime.MinValue && CreationDateSrc.CompareTo(sStartDL) >= 0 && CreationDateSrc.CompareTo(sEndDL) <= 0)
                                    {
                                        CreationDateSrc = CreationDateSrc.AddMinutes(-sStandard + sDaylightValue);
                                    }
                                    else
                                    {
                                        CreationDateSrc = CreationDateSrc.AddMinutes(-sStandard );
                                    }
                                    process.SetAttributeValue("cr", CreationDateSrc.ToString("yyyyMMdd HH:mm:ss"));
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With no offsets to apply, a parseable boot time is cleared to an empty
                    // string; text that does not parse is left as it was.
                    if (memoryItem != null)
                    {
                        DateTime BootTimeSrc;
                        XAttribute bootTime = memoryItem.Attribute("lbt");
                        if (bootTime != null && DateTime.TryParse(bootTime.Value, out BootTimeSrc))
                            memoryItem.SetAttributeValue("lbt", string.Empty);
                    }

                    if (processes != null)
                    {
                        IEnumerable<XElement> lstProcesses = processes.Elements("PROC");
                        if (lstProcesses != null)
                        {
                            foreach (XElement process in lstProcesses)
                            {
                                DateTime CreationDateSrc;
                                XAttribute creationTime = process.Attribute("cr");
                                // Same rule per process: only cr values that parse are emptied.
                                if (creationTime != null && DateTime.TryParse(creationTime.Value, out CreationDateSrc))
                                {
                                    process.SetAttributeValue("cr", string.Empty);
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }
    }
}
namespace ObdaDor.Agent.BO
{
    /// <summary>
    /// Execution statistics for one query and plan pair. Only members marked DataMemberAttribute
    /// are serialized, so session_id, check_time, creation_time and the three computed keys are
    /// not.
    /// </summary>
    [DataContract]
    public class MSSQLQueryStatsData
    {
        /// <summary>
        /// Concatenates the two handles; a null handle adds nothing, so two nulls give an empty
        /// key.
        /// </summary>
        public string key
        {
            get { return sql_handle + plan_handle; }
        }

        public string keyCreationdate
        {
            // Appends creation_time as its tick count in decimal digits, so the same handles
            // created at different times give different keys.
            get { return sql_handle + plan_handle + creation_time.Ticks; }
        }

        public string keysessionid
        {
            // Built from the session and the creation ticks only, independent of the handles.
            get { return session_id + creation_time.Ticks; }
        }

        public string session_id { get; set; }

        public DateTime check_time { get; set; }

        public DateTime creation_time { get; set; }

        [DataMemberAttribute]
        public string runtime { get; set; }

        [DataMemberAttribute]
        public decimal SQLProcessCPUUsage { get; set; }

        [DataMemberAttribute]
        public string sql_handle { get; set; }

        [DataMemberAttribute]
        public string plan_handle { get; set; }

        [DataMemberAttribute]
        public Byte[] sql_handle_zip { get; set; }

        [DataMemberAttribute]
        public Byte[] plan_handle_zip { get; set; }

        [DataMemberAttribute]
        public long execution_count { get; set; }

        [DataMemberAttribute]
        public long avg_cpu_ms { get; set; }

        [DataMemberAttribute]
        public long avg_duration_ms { get; set; }

        [DataMemberAttribute]
        public long avg_io { get; set; }

        [DataMemberAttribute]
        public long cpu_query_usage { get; set; }

        [DataMemberAttribute]
        public decimal cpu_usage { get; set; }

        [DataMemberAttribute]
        public Byte[] query { get; set; }

        [DataMemberAttribute]
        public Byte[] procname { get; set; }

        [DataMemberAttribute]
        public Byte[] database { get; set; }

        [DataMemberAttribute]
        public Byte[] query_plan { get; set; }  

        [DataMemberAttribute]
        public long total_cpu { get; set; }

        [DataMemberAttribute]
        public long total_duration { get; set; }

        [DataMemberAttribute]
        public long total_io { get; set; }

        [DataMemberAttribute]
        public long total_physical_io { get; set; }

        [DataMemberAttribute]
        public long total_logical_io { get; set; }
    }
}
namespace ObdaDor.Agent.BO
{
    /// <summary>
    /// Mutable snapshot of one process with public fields. String values start at "0" and numeric
    /// ones at 0, so unset values read as zero rather than null.
    /// </summary>
    public class MonProcess
    {
        public string Name;
        public string UserName;
        public string CreationDate;        
        public string IDProcess;
        public string CommandLine;
        public string ExecPath;
        public decimal processTime = 0;

        /// <summary>
        /// CounterSample is a struct from System.Diagnostics, so these start as default samples,
        /// not null.
        /// </summary>
        public CounterSample processTimeSA;
        public CounterSample memUsageSA;
        public CounterSample PrivateBytesSa;
        public CounterSample IOWriteBytesPerSecSA;
        public CounterSample IOReadBytesPerSecSA;
        public CounterSample PageFileBytesSA;
        public CounterSample PageFaultSecSA;

        public string memUsage = "0";
        public string PrivateBytes = "0";
        public decimal IOWriteBytesPerSec = 0;
        public decimal IOReadBytesPerSec = 0;
        public string PageFileBytes = "0";
        public decimal PageFaultSec = 0;
    }
}
namespace ObdaDor.Agent.BO
{
    /// <summary>
    /// Service entry whose display name is its instance name; it is constructed with
    /// ServerType.Host.
    /// </summary>
    [DataContract]
    public class RDSService : MonServer
    {
        /// <summary>
        /// The setter fills both the base field and NameInstance, and the getter reads
        /// NameInstance. The MonServer constructor's DisplayName assignment therefore also sets
        /// NameInstance, and because NameInstance is a DataMember the name survives serialization.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return this.NameInstance;
            }
            set
            {
                displayName = value;
                NameInstance = value;
            }
        }

        [DataMember]
        public string NameInstance { get; set; }

        [DataMember]
        public string AccessKey { get; set; }

        [DataMember]
        public string SecurityKey { get; set; }

        [DataMember]
        public string RegionEndpoint { get; set; }

        public RDSService() : base(ServerType.Host) { }
        
        /// <summary>
        /// Writes an RDSSERVICE element with the base attributes plus name; NameInstance must be
        /// set, since calling ToString on null throws.
        /// </summary>
        public override XElement CreateXMLNode()
        {
            XElement xElementSelf = new XElement("RDSSERVICE");

            //Append the object's default behavior
            List<XAttribute> lstXmlAttributes = base.GetXmlAttributes();
            foreach (XAttribute xa in lstXmlAttributes)
                xElementSelf.Add(xa);

            XAttribute itemName = new XAttribute("name", this.NameInstance.ToString());
            xElementSelf.Add(itemName);

            return xElementSelf;
        }
    }
}
namespace ObdaDor.Agent.BO
{
    /// <summary>
    /// Connection entry typed ServerType.Connection that records its host server by id, name and
    /// platform.
    /// </summary>
    [DataContract]
    public class AimConnection : MonServer
    {     
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Ip { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string Folder { get; set; }

        [DataMember]
        public string DBconnection { get; set; }

        [DataMember]
        public string options { get; set; }

        [DataMember]
        public MonServer HostServer { get; set; }

        public AimConnection():base(ServerType.Connection)
        {
        }

        /// <summary>
        /// Folder, DBconnection, options and HostServer are not set here; callers fill them in
        /// separately.
        /// </summary>
        public AimConnection(int Id, string name, string ip, string url)
            : base(Id, ServerType.Connection, name)
        {
            this.Name = name;
            this.Ip = ip;
            this.Url = url;
        }

        /// <summary>
        /// Writes an AIM_CONNECTION element. hostplatformid falls back to -1 when HostServer is
        /// null, but HostServerName must be non-null because XAttribute rejects null values. Name,
        /// Ip and Url are not written.
        /// </summary>
        public override XElement CreateXMLNode()
        {
            XElement xElementSelf = new XElement("AIM_CONNECTION");

            //Append the object's default behavior
            List<XAttribute> lstXmlAttributes = base.GetXmlAttributes();
            foreach (XAttribute xa in lstXmlAttributes)
                xElementSelf.Add(xa);

            XAttribute itemHostServerId = new XAttribute("hostserverid", this.HostServerID.ToString());
            xElementSelf.Add(itemHostServerId);
            XAttribute itemHostServerName = new XAttribute("hostservername", this.HostServerName);
            xElementSelf.Add(itemHostServerName);
            // Reads the host's internal platformType field directly, which is the same value its
            // PlatformType returns.
            XAttribute itemHostPlatformId = new XAttribute("hostplatformid", (int)(HostServer == null ? (Platform)(-1) : HostServer.platformType));
            xElementSelf.Add(itemHostPlatformId);

            return xElementSelf;
        }
    }
}
namespace ObdaDor.Agent.BO
{
    /// <summary>
    /// Network device typed ServerType.Device, serialized with a name and an ip.
    /// </summary>
    [DataContract]
    public  class NetworkDevice : MonServer
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Ip { get; set; }

        public NetworkDevice():base(ServerType.Device)
        {
        }

        public NetworkDevice(int Id, string name, string ip)
            : base(Id, ServerType.Device, name)
        {
            this.Name = name;
            this.Ip = ip;
        }

        /// <summary>
        /// Writes NETWORKDEVICE with the base attributes, then name and ip; both must be non-null
        /// since ToString is called on them.
        /// </summary>
        public override XElement CreateXMLNode()
        {
            XElement xElementSelf = new XElement("NETWORKDEVICE");

            //Append the object's default behavior
            List<XAttribute> lstXmlAttributes = base.GetXmlAttributes();
            foreach (XAttribute xa in lstXmlAttributes)
                xElementSelf.Add(xa);

            XAttribute itemName = new XAttribute("name", this.Name.ToString());
            xElementSelf.Add(itemName);

            XAttribute itemIP = new XAttribute("ip", this.Ip.ToString());
            xElementSelf.Add(itemIP);

            return xElementSelf;
        }
    }
}
//===========================================================================================
// ModuleObject
//===========================================================================================

namespace ObdaDor.Agent.BO
{
    /// <summary>
    /// Plain description of a module with free-form extra properties; AdditionalProperties is not
    /// created by default and can be null.
    /// </summary>
    public class ModuleObject
    {
        public string Name { get; set; }
        public int ID { get; set; }
        public bool IsActive { get; set; }
        public Dictionary<string, string> AdditionalProperties { get; set; }
    }
}

namespace ObdaDor.Agent.BO
{
    /// <summary>
    /// Schedule base that records a start date; NextRunTime is read-only, so only code inside the
    /// assembly can change nextRunTime.
    /// </summary>
    [DataContract]
    public class BaseSchdule : BaseObject
    {
        [DataMember]
        internal DateTime nextRunTime;
        [DataMember]
        internal DateTime fromDate;

        public DateTime NextRunTime
        {
            get
            {
                return nextRunTime;
            }
        }

        /// <summary>
        /// Internal, so outside code cannot construct schedules directly; fromDate is set here and
        /// nextRunTime is left at DateTime.MinValue.
        /// </summary>
        internal BaseSchdule(DateTime fromdate, int id)
            : base(id)
        {
            fromDate = fromdate;
        }
    }
}
namespace ObdaDor.Agent.BO
{
    /// <summary>
    /// Database server with its connection details and its host.
    /// </summary>
    [DataContract]
    public class DBServer : MonServer
    {
        [DataMember]
        public DBConnection DBConnection { get; set; }

        [DataMember]
        public MonServer HostServer { get; set; }

        /// <summary>
        /// Not a DataMember, and DataContract deserialization skips field initializers, so a
        /// deserialized instance has false here while a constructed one has true.
        /// </summary>
        public bool Is_Priorty = true;
      
        /// <summary>
        /// Creates an empty DBConnection so DBConnection is non-null for objects built this way;
        /// HostServer stays null.
        /// </summary>
        public DBServer() : base(ServerType.DBServer)
        {
            DBConnection = new DBConnection();
        }

        /// <summary>
        /// Takes a HostServer but stores it as MonServer; HostServerID is not derived from it and
        /// must be set separately.
        /// </summary>
        public DBServer(int Id, string displayName, HostServer hostServer, DBConnection dbConnection)
            : base(Id, ServerType.DBServer, displayName)
        {
            this.DBConnection = dbConnection;
            this.HostServer = hostServer;
        }

        /// <summary>
        /// Writes DBSERVER with the base attributes and the host attributes. hostplatformid is -1
        /// when HostServer is null, so a default-constructed server yields hostplatformid="-1".
        /// </summary>
        public override XElement CreateXMLNode()
        {
            XElement xElementSelf = new XElement("DBSERVER");

            //Append the object's default behavior
            List<XAttribute> lstXmlAttributes = base.GetXmlAttributes();
            foreach (XAttribute xa in lstXmlAttributes)
                xElementSelf.Add(xa);

            XAttribute itemHostServerId = new XAttribute("hostserverid", this.HostServerID.ToString());
            xElementSelf.Add(itemHostServerId);
            XAttribute itemHostServerName = new XAttribute("hostservername", this.HostServerID.ToString());
            xElementSelf.Add(itemHostServerName);
            XAttribute itemHostPlatformId = new XAttribute("hostplatformid", (int)(HostServer == null ? (Platform)(-1) : HostServer.platformType));
            xElementSelf.Add(itemHostPlatformId);

            return xElementSelf;
        }
    }
}
namespace ObdaDor.Agent.BO
{
    /// <summary>
    /// Host machine entry with Windows credentials, a name and an ip.
    /// </summary>
    [DataContract]
    public class HostServer : MonServer
    {     
        /// <summary>
        /// Public field outside the data contract, so it is not serialized.
        /// </summary>
        public bool pingurl;

        [DataMember]
        public WinCredential WinCredentials { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Ip { get; set; }

        /// <summary>
        /// Creates empty credentials so WinCredentials is non-null for objects built this way.
        /// </summary>
        public HostServer() : base(ServerType.Host) 
        {
            this.WinCredentials = new WinCredential();
        }

        public HostServer(int Id, string displayName, string name, WinCredential winCredential, string ip) : base(Id, ServerType.Host, displayName)
        {
            this.WinCredentials = winCredential;
            this.Name = name;
            this.Ip = ip;
        }

        /// <summary>
        /// Writes HOSTSERVER with the base attributes and name; Name must be set, because calling
        /// ToString on null throws. Ip and credentials are not written.
        /// </summary>
        public override XElement CreateXMLNode()
        {
            XElement xElementSelf = new XElement("HOSTSERVER");

            //Append the object's default behavior
            List<XAttribute> lstXmlAttributes = base.GetXmlAttributes();
            foreach (XAttribute xa in lstXmlAttributes)
                xElementSelf.Add(xa);            
            
            XAttribute itemName = new XAttribute("name", this.Name.ToString());
            xElementSelf.Add(itemName);

            return xElementSelf;
        }
    }
}
namespace ObdaDor.Agent.BO
{
    /// <summary>
    /// The KnownType attributes let members typed as MonServer, such as DBServer.HostServer and
    /// Query.dbserver, carry these three subclasses through DataContract serialization.
    /// </summary>
    [DataContract]
    [KnownType(typeof(HostServer))]
    [KnownType(typeof(DBServer))]
    [KnownType(typeof(RDSService))]
    public abstract class MonServer : BaseObject, IServer
    {
        /// <summary>
        /// Serialized form of the display name. DisplayName has its own storage, so after
        /// deserialization the property is only filled where a subclass overrides it, as RDSService
        /// does.
        /// </summary>
        [DataMember]
        internal string displayName;
        [DataMember]
        internal Platform platformType;

        public abstract XElement CreateXMLNode();

        /// <summary>
        /// Private setter: the type is fixed by the constructor, apart from what deserialization
        /// restores.
        /// </summary>
        [DataMember]
        public ServerType ServerType_Value { get; private set; }

        public Platform PlatformType
        {
            get
            {
                return platformType;
            }
            set
            {
                platformType = value;
            }
        }

        /// <summary>
        /// Virtual so subclasses can redirect it; GetXmlAttributes reads this property rather than
        /// the displayName field.
        /// </summary>
        public virtual string DisplayName { get; set; }

        public string mapped_driver { get; set; }

        public Int32 ServerId
        {
            get { return Id; }
        }

        /// <summary>
        /// Serialized, unlike HostServerName, which does not survive serialization.
        /// </summary>
        [DataMember]
        public Int32 HostServerID { get; set; }

        public string HostServerName { get; set; }

        public Int32 ServerTypeId
        {
            get { return (int)ServerType_Value; }
        }

        /// <summary>
        /// Only this constructor sets the platform to Basic and stores displayName, in the field
        /// and in the DisplayName property that GetXmlAttributes reads.
        /// </summary>
        public MonServer(int Id, ServerType serverType, string displayName) : base(Id)
        {            
            this.displayName = displayName;
            this.DisplayName = displayName;
            this.ServerType_Value = serverType;
            this.platformType = Platform.Basic;
        }

        /// <summary>
        /// Leaves displayName, DisplayName and the platform unset, so platformType holds
        /// default(Platform). DisplayName must be assigned before GetXmlAttributes, because
        /// XAttribute rejects null.
        /// </summary>
        public MonServer(ServerType serverType)        
        {
            this.ServerType_Value = serverType;
        }

        public MonServer() { }

        /// <summary>
        /// Builds the id, displayname and platformId attributes in that order, and each
        /// CreateXMLNode in this code places them first on its element. The platform is written as
        /// its integer value.
        /// </summary>
        protected internal virtual List<XAttribute> GetXmlAttributes()
        {
            List<XAttribute> lstXmlAttributes = new List<XAttribute>();

            XAttribute itemId = new XAttribute("id", this.Id.ToString());
            XAttribute itemDisplayname = new XAttribute("displayname", this.DisplayName);
            XAttribute itemPlatform = new XAttribute("platformId", (int)this.PlatformType);

            lstXmlAttributes.Add(itemId);
            lstXmlAttributes.Add(itemDisplayname);
            lstXmlAttributes.Add(itemPlatform);

            return lstXmlAttributes;
        }

    }
}

namespace ObdaDor.Agent.BO
{
    /// <summary>
    /// Result of a server action: a status string plus a list of detail entries.
    /// </summary>
    [DataContract]
    public class ServerActionResult
    {
        /// <summary>
        /// Creates the list so callers can add to DataList on constructed instances without a null
        /// check.
        /// </summary>
        public ServerActionResult()
        {
            this.DataList = new List<ResultData>();
        }

        [DataMember]
        public List<ResultData> DataList { get; set; }
        [DataMember]
        public string Result { get; set; }
    }

    /// <summary>
    /// Detail entry describing a WMI test and the error it produced.
    /// </summary>
    [DataContract]
    public class WmiResultData : ResultData
    {
        public WmiResultData()
        {
        }

        public WmiResultData(WmiTestDetails testDetails, string errorMessage)
        {
            TestDetails = testDetails;
            ErrorMessage = errorMessage;
        }
        [DataMember]
        public WmiTestDetails TestDetails { get; set; }
        [DataMember]
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// KnownType lets a List&lt;ResultData&gt; carry WmiResultData entries through serialization.
    /// </summary>
    [DataContract]
    [KnownType(typeof(WmiResultData))]
    public abstract class ResultData
    {
        protected ResultData()
        {
        }
    }

    /// <summary>
    /// WmiTestDetails
    /// </summary>
    [DataContract]
    public class WmiTestDetails
    {
        /// <summary>
        /// Parameter order is command, module name, then test name.
        /// </summary>
        public WmiTestDetails(string command, string moudleName, string testName)
        {
            Command = command;

            TestName = testName;

            MoudleName = moudleName;
        }
        [DataMember]
        public string Command { get; set; }

        [DataMember]
        public string MoudleName { get; set; }

        [DataMember]
        public string TestName { get; set; }
    }    
}
namespace ObdaDor.Agent.BO
{
    /// <summary>
    /// Plain link between a server, a module and a schedule, with type, platform, active flag and
    /// options; Options is not created by default and can be null.
    /// </summary>
    public class ServerModuleObject
    {     
        public int ID { get; set; }
        public ServerType ServerType { get; set; }
        public Platform PlatformType { get; set; }
        public int ServerID { get; set; }
        public int ScheduleID { get; set; }
        public int ModuleID { get; set; }
        public bool IsActive { get; set; }
        public Dictionary<string, string> Options { get; set; }
    }
}
