/*
 * Fetches SQL Server execution plans for plan/sql handle pairs reported by a derived module and
 * queues them per server for later sending. GetQueryPlanToSend starts a background task that sends
 * each plan handle through GetQueryPlan. GetQueryPlan uses the shared cache to drop pairs already
 * requested, runs the GetMSSQLQueryPlan script through QueryCommand, and passes the rows to
 * AddQueryPlanNodes. The same call then dequeues at most one queued plan to return. The per-server
 * stamp in ServersRestarts is part of every cache key, so changing it through SetRestartServer
 * makes every pair eligible again. The static dictionaries are shared by every derived module in
 * the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObdaDor.Agent.BO;
using ObdaDor.Utils;
using ObdaDor.Utils.Cache;
using System.Web;
using System.Xml.Linq;
using System.Threading.Tasks;
using ObdaDor.Agent.DAL;
using System.Data;
using System.Data.SqlClient;
using ObdaDor.Agent.Module.Basic.Properties;
using System.Collections.Concurrent;

namespace ObdaDor.Agent.Module.Basic.MSSQL
{
    public abstract class BasicModuleMSSQL : BasicModule
    {
        /// <summary>
        /// Maps server Id to a stamp string. GetQueryPlanToSend seeds it with the current local
        /// time the first time it sees a server.
        /// </summary>
        static ConcurrentDictionary<int, string> ServersRestarts = new ConcurrentDictionary<int, string>();
        static Dictionary<int, string> ServerPriotryCheck = new Dictionary<int, string>();

        protected static ConcurrentDictionary<int, List<SqlConnection>> connections = new ConcurrentDictionary<int, List<SqlConnection>>();

        protected BasicModuleMSSQL()
        {
        }


        /// <summary>
        /// Replacing the stamp changes the cache keys built in GetQueryPlan, so handles already
        /// fetched under the old stamp are requested again. Exceptions are ignored.
        /// </summary>
        public void SetRestartServer(DBServer server, string restart)
        {
            try
            {
                ServersRestarts[server.Id] = restart;
            }
            catch { }
        }

        /// <summary>
        /// Also the program_name the script searches for, because QueryCommand sets it as the
        /// connection's application name.
        /// </summary>
        private readonly string APPLICATION_NAME = "MSSQLQUERYPLAN";
        private readonly string MSSQL_SQL_HANDLE_PLAN_HANDLE = "MSSQL";

        /// <summary>
        /// Per-server FIFO of QUERYPLAN elements, filled by background tasks and drained by
        /// GetQueryPlanToSend on other threads, hence the concurrent types.
        /// </summary>
        static ConcurrentDictionary<int, ConcurrentQueue<XElement>> xElementstoSend = new ConcurrentDictionary<int, ConcurrentQueue<XElement>>();
        /// <summary>
        /// Returns null when getplans is false or no plan has ever been queued for the server, an
        /// empty list when the queue is empty, and otherwise a list holding one plan.
        /// </summary>
        public List<XElement> GetQueryPlanToSend(DBServer server, MSSQLPlanHandles plan_handles, bool getplans)
        {
            List<XElement> elementstoSend = null;
            int sendcount;
            try
            {
                // Seeding here ensures that GetQueryPlan can index ServersRestarts[server.Id]
                // without a missing key.
                if (!ServersRestarts.ContainsKey(server.Id))
                    ServersRestarts[server.Id] = DateTime.Now.ToString();

                if (ServersRestarts.ContainsKey(server.Id))
                {
                    if (plan_handles != null && plan_handles.SqlplanhandleDic.Count > 0)
                    {
                        // The dequeue below does not wait for this task, so plans it fetches may
                        // only come out in a later call. Exceptions during fetching are caught
                        // inside GetQueryPlan.
                        Task.Factory.StartNew(() =>
                        {
                            Dictionary<string, List<string>> planHandlesBatch = new Dictionary<string, List<string>>();

                            foreach (KeyValuePair<string, List<string>> kvp in plan_handles.SqlplanhandleDic)                         
                            {
                                planHandlesBatch.Add(kvp.Key, kvp.Value);

                                // The batch holds one entry at this point, so each plan handle
                                // goes to the server with its sql handles in its own query.
                                if (planHandlesBatch.Count > 0)
                                {
                                    this.GetQueryPlan(server, planHandlesBatch);
                                    planHandlesBatch = new Dictionary<string, List<string>>();
                                }
                                   
                            }

                            if (planHandlesBatch.Count > 0)
                                this.GetQueryPlan(server, planHandlesBatch);

                        });
                    }

                    if (getplans && xElementstoSend.ContainsKey(server.Id))
                    {
                        sendcount = xElementstoSend[server.Id].Count;

                        // Returns at most one plan per call. For example, with 5 queued, 1 is
                        // returned and 4 stay for later calls.
                        if (sendcount > 0)
                            sendcount = 1;

                        elementstoSend = new List<XElement>();

                        for (int i = 0; i < sendcount; i++)
                        {
                            XElement xPlanElement;
                            if (xElementstoSend[server.Id].TryDequeue(out xPlanElement))
                            {
                                elementstoSend.Add(xPlanElement);
                            }
                            else
                            {
                                // Another thread may have emptied the queue between reading Count
                                // and calling TryDequeue.
                                break;
                            }
                        }
                    }

                }


            }
            catch (Exception Ex)
            {

                Logger.WriteInfo("GetQueryPlanToSend", 0, "GetQueryPlanToSend", Ex);
            }

            return elementstoSend;

        }

        /// <summary>
        /// Checks for a cache marker and then inserts one under a lock, so only the first caller in
        /// the process adds a pair to the comma lists. Because the marker goes in before the query
        /// runs, concurrent or repeated calls do not ask for the same plan again.
        /// </summary>
        private void GetQueryPlan(DBServer server,Dictionary<string, List<string>> plan_handles)
        {
            object data;

            StringBuilder plan_String = new StringBuilder();
            StringBuilder sql_String = new StringBuilder();
            
            try
            {


                foreach (KeyValuePair<string, List<string>> kvp in plan_handles)
                {

                    foreach (String handle in kvp.Value)                    
                    {
                        // Key shape is MSSQL_<Id>_<stamp>_<sql handle>_<plan handle>. kvp.Key is
                        // the plan handle because MSSQLPlanHandles keys its map by plan handle.
                        string key = MSSQL_SQL_HANDLE_PLAN_HANDLE + "_" + server.Id.ToString() + "_" + ServersRestarts[server.Id] + "_" + handle + "_" + kvp.Key;

                        if (!ObdaDorCache.Instance.TryGetValue(key, out data))
                        {
                            // The second lookup inside the lock stops two threads that both missed
                            // the first lookup from adding the same pair twice.
                            lock (ObdaDorCache.Instance.GetSyncObject(key))
                            {
                                if (!ObdaDorCache.Instance.TryGetValue(key, out data))
                                {
                                    // The two lists grow in step and each entry ends with a comma,
                                    // so the script pairs them by position. A plan with two sql
                                    // handles appears twice in plan_String.
                                    plan_String.Append(kvp.Key + ",");
                                    sql_String.Append(handle + ",");

                                    // Inserts an empty marker with 86400 as the expiry argument;
                                    // the lookups test whether it exists, not its value.
                                    ObdaDorCache.Instance.Insert(key, string.Empty, 86400, false, false);
                                }
                            }

                        }
                    }
                }

                if (plan_String.Length > 0)
                {
                    string error;
                    string queryPlanComand = GetMSSQLQueryPlan();
                    // {0} becomes the application name the script looks for. {1} and {2} become
                    // quoted string literals with single quotes doubled.
                    queryPlanComand = string.Format(queryPlanComand, APPLICATION_NAME,
                       "'" + plan_String.ToString().Replace("'", "''") + "'",
                       "'" + sql_String.ToString().Replace("'", "''") + "'");

                    // A 2-second command timeout. The connection carries APPLICATION_NAME, so the
                    // script can find and kill an earlier session of its own that has been idle
                    // for more than 55 seconds.
                    DataSet ds = QueryCommand(queryPlanComand, server, APPLICATION_NAME, out error, 2);
                    // On a query error, every marker for this server is removed so all its pairs
                    // are fetched again next time. The trailing underscore in the prefix keeps
                    // clearing server 5 from also clearing server 50.
                    if (string.IsNullOrWhiteSpace(error))
                        AddQueryPlanNodes(ds, server);
                    else
                        ObdaDorCache.Instance.ClearCache(ClearCacheType.SPECIFIC_KEY_PREFIX, MSSQL_SQL_HANDLE_PLAN_HANDLE + "_" + server.Id.ToString() + "_");

                }


            }
            catch (Exception ex)
            {
                Logger.WriteError("RenbeRa.Agent.Module.MSSQLBASIC",0,"Error on building handels -" + server.DisplayName, ex);
                ObdaDorCache.Instance.ClearCache(ClearCacheType.SPECIFIC_KEY_PREFIX, MSSQL_SQL_HANDLE_PLAN_HANDLE + "_" + server.Id.ToString() + "_");
            }
        }

        /// <summary>
        /// Returns the filled DataSet, or null when opening or executing fails; in that case result
        /// holds a CreateErrorMsg string. On success result stays empty, which is what GetQueryPlan
        /// tests.
        /// </summary>
        private DataSet QueryCommand(string queryCommand, DBServer server, string applicationName, out string result, int timeout = 30)
        {
            DataSet ds = null;
            result = string.Empty;

            // Adds a T-SQL line comment in front. Combined with the script's own leading comment,
            // it becomes one longer comment line and the script itself is unchanged.
            queryCommand = "--obdador " + queryCommand;

            SqlConnectionStringBuilder scBuilder = new SqlConnectionStringBuilder(server.DBConnection.ConnectionString);
            // Set on a builder made from the server's connection string, so other connections keep
            // their own application name.
            scBuilder.ApplicationName = applicationName;
            try
            {
                using (SqlConnection conn = new SqlConnection(scBuilder.ConnectionString))
                {
                    conn.Open();
                    using(SqlCommand comm = new SqlCommand(queryCommand, conn))
                    {
                        comm.CommandTimeout = timeout;
                        using (SqlDataAdapter da = new SqlDataAdapter(comm))
                        {

                            if (da != null)
                            {
                                ds = new DataSet();
                                da.Fill(ds);
                            }
                        }
                        comm.Dispose();
                    }
                    
                    conn.Dispose();
                    conn.Close();
                }
            }
            catch (Exception Ex)
            {
                Logger.WriteError("RenbeRa.Agent.Module.MSSQLBASIC",
                    0, "Error on selecting the DB connectionstring -" + server.DisplayName, Ex);

                result = CreateErrorMsg(this.MoudleName, Ex, this.MoudleName,
                   server.DisplayName, server.ServerId, server.ServerTypeId, "QueryCommand");

            }

            return ds;
        }

        /// <summary>
        /// Reads the plan_handle, sql_handle and query_plan columns named in the script's final
        /// SELECT. An empty result set queues nothing.
        /// </summary>
        private void AddQueryPlanNodes(DataSet ds, DBServer dbserver)
        {
            if (ds.Tables.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    XElement plan = new XElement("QUERYPLAN");
                    plan.Add(new XAttribute("sqlhandle", XmlUtil.ReplaceHexadecimalSymbols(DataRecordHelper.GetByteArrayToString(dr, "sql_handle"))));

                    plan.Add(new XAttribute("planhandle", XmlUtil.ReplaceHexadecimalSymbols(DataRecordHelper.GetByteArrayToString(dr, "plan_handle"))));
                    // The plan XML is deflated and made URL-safe with UrlTokenEncode. A NULL plan
                    // from the OUTER APPLY arrives as DBNull, whose ToString is empty, so an empty
                    // string gets compressed.
                    plan.Add(new XAttribute("query_plan", HttpServerUtility.UrlTokenEncode(ObdaDorZip.ZipDeflate(dr["query_plan"].ToString()))));

                    // TryAdd copes with a concurrent creator; the indexer below then uses
                    // whichever queue was added.
                    if (!(xElementstoSend.ContainsKey(dbserver.Id)))
                        xElementstoSend.TryAdd(dbserver.Id, new ConcurrentQueue<XElement>());

                    xElementstoSend[dbserver.Id].Enqueue(plan);
                }
            }
        }

        /// <summary>
        /// The script first kills an existing session with the same program name whose last batch
        /// ended more than 55 seconds ago, and stops if the kill fails. It then walks the two comma
        /// lists together, turning each hex string into binary; versions starting with 9 use an XML
        /// hexBinary cast instead of CONVERT style 1. It keeps pairs whose plan handle is still in
        /// sys.dm_exec_cached_plans and returns them with their plan from sys.dm_exec_query_plan.
        /// The trailing comma leaves an empty last slice, which is skipped.
        /// </summary>
        public static string GetMSSQLQueryPlan()
        {
            return @"--QueryPlanAndSql
SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED;


        DECLARE @SQLversionOld bit;
SET @SQLversionOld = 0;
        DECLARE @program_name varchar(128),@duration INT, @status varchar(128),@spid BIGINT, @cmd nvarchar(128)
SELECT @spid = spid, @program_name = program_name, @duration = DATEDIFF(SECOND, last_batch, GETDATE()), @status = CASE WHEN cmd = 'KILLED/ROLLBACK' THEN cmd ELSE status END
          FROM sys.sysprocesses
          WHERE spid>50 AND program_name = '{0}' AND last_batch>=login_time AND DATEDIFF(SECOND, last_batch , GETDATE())>55

IF @program_name>''
 BEGIN
 SET @cmd='KILL ' + CONVERT(VARCHAR, @spid)
   BEGIN TRY
 EXEC sp_executesql @cmd
 END TRY
 BEGIN CATCH
 RETURN
 END CATCH


END

--SQL 2005
	IF LEFT(CAST(SERVERPROPERTY('ProductVersion') As Varchar),1)='9'

    BEGIN
        SET @SQLversionOld=1;
		DECLARE @sliceB VARBINARY(64);
        DECLARE @sliceP VARBINARY(64);
        END

        DECLARE  @temptable TABLE(sql_handle varbinary(64), quey_plan varbinary(64))
	declare @idx int
    declare @idxSQL int
    declare @slice nvarchar(max)

    declare @slicePlan nvarchar(max)
    declare @plan_String nvarchar(max)

    declare @sql_String nvarchar(max)

    declare @Delimiter char(1)
	set @plan_String = {1}

    set @sql_String = {2}

    set @Delimiter = ','

        set @Delimiter = ','
    declare @plan_handle varbinary(64)

    declare @sql_handle varbinary(64)

    select @idx = 1     
        if len(@plan_String)<1 or @plan_String is null  return     
    
    while @idx!= 0     
    begin
        set @idx = charindex(@Delimiter, @plan_String)

        set @idxSQL = charindex(@Delimiter, @sql_String)     
        if @idx!=0   
		BEGIN
            set @slicePlan = left(@plan_String, @idx - 1)

            set @slice = left(@sql_String, @idxSQL - 1)

        END
        else     
		BEGIN
            set @slicePlan = @plan_String
            set @slice = @sql_String
        END
        
        if(len(@slice)>0)
		BEGIN

            SET @sql_handle = NULL;
			SET @plan_handle = NULL;


            IF(@SQLversionOld = 1)

            BEGIN
                select @plan_handle = cast('' as xml).value('xs:hexBinary( substring(sql:variable(""@slicePlan""), sql:column(""t.pos"")) )', 'varbinary(max)')

                from(select case substring(@slicePlan, 1, 2) when '0x' then 3 else 0 end) as t(pos)


                select @sql_handle = cast('' as xml).value('xs:hexBinary( substring(sql:variable(""@slice""), sql:column(""t.pos"")) )', 'varbinary(max)')

                from(select case substring(@slice, 1, 2) when '0x' then 3 else 0 end) as t(pos)

            END
            ELSE

            BEGIN
                SET @plan_handle = CONVERT(VARBINARY(64), @slicePlan,1);
				SET @sql_handle = CONVERT(VARBINARY(64), @slice, 1);
        END

        SET @plan_handle = (SELECT plan_handle FROM  sys.dm_exec_cached_plans c WHERE c.plan_handle = @plan_handle)

        IF @plan_handle IS NOT NULL

        BEGIN
            insert into @temptable(sql_handle, quey_plan)

                values(@sql_handle, @plan_handle)

            END

        END
        set @plan_String = right(@plan_String, len(@plan_String) - @idx)

        set @sql_String = right(@sql_String, len(@sql_String) - @idxSQL)     
        if len(@plan_String) = 0 break     
    end

        select quey_plan plan_handle, sql_handle sql_handle,qp.query_plan from @temptable
             OUTER apply sys.dm_exec_query_plan(quey_plan) AS qp

";

        }
    }
}
