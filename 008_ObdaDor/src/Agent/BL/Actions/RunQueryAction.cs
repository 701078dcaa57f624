/*
 * Runs the SQL text from the message's "query" property on the server's connection string and
 * turns each result table into rows, where each row is a list of name/value Property items. It
 * reports the resulting XML under the "query_db" module name. A failure is logged and reported as
 * an ERROR element instead, so a report is sent either way. The return value says whether the
 * query succeeded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using ObdaDor.Agent.BO;
using ObdaDor.Agent.Module.Basic.MSSQL;
using ObdaDor.Utils;

namespace ObdaDor.Agent.BL.Actions
{
    /// <summary>
    /// query_db: runs the message's "query" on the DB server and sends the rows back.
    /// </summary>
    public class RunQueryAction : IAction
    {
        internal const string MODULE_NAME = "query_db";

        public bool Execute(Dictionary<string, object> messageProperties, IServer server, string cunique)
        {
            XElement report = new XElement("DATA",
                new XAttribute("cunique", cunique),
                new XAttribute("serverid", server.ServerId),
                new XAttribute("servertype", server.ServerTypeId));
            bool ok = false;
            try
            {
                QueryCommandResponse response = new QueryCommandResponse { Properties = new Dictionary<string, List<List<Property>>>() };
                // The cast requires the server to be a DBServer; any other IServer throws and ends
                // in the catch below.
                using (SqlConnection conn = new SqlConnection(((DBServer)server).DBConnection.ConnectionString))
                using (SqlDataAdapter adapter = new SqlDataAdapter(messageProperties["query"].ToString(), conn))
                {
                    DataSet ds = new DataSet();
                    // Fill opens and closes the connection itself; a batch that returns several
                    // result sets gives several tables, each stored in Properties under its
                    // TableName.
                    adapter.Fill(ds);
                    foreach (DataTable table in ds.Tables)
                        response.Properties[table.TableName] = table.Rows.Cast<DataRow>()
                            .Select(row => table.Columns.Cast<DataColumn>().Select(col => new Property { Name = col.ColumnName, Value = row[col] }).ToList())
                            .ToList();
                }
                response.RebuildXML("QUERY");
                // RebuildXML fills Result; an empty Result adds nothing, so the report then holds
                // only its attributes.
                if (!string.IsNullOrEmpty(response.Result))
                    report.Add(XElement.Parse(response.Result));
                ok = true;
            }
            catch (Exception ex)
            {
                Logger.WriteError("ObdaDor.Agent.BL.Actions.RunQueryAction", 0, "Failed to run the query on " + server.DisplayName, ex);
                report.Add(new XElement("ERROR", new XAttribute("msg", ex.Message)));
            }
            ServerModulesManage.Instance.SendReport(MODULE_NAME, Assembly.GetExecutingAssembly().GetName().Version, DateTime.UtcNow, report);
            return ok;
        }
    }
}
