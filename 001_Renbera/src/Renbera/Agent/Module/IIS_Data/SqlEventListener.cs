/*
 * Records SQL Server commands from the ADO.NET ETW event sources. Event id 1 opens a
 * DatabaseAction built from positional payload values, and event id 2 closes the latest open
 * action with the same id. The exception bit in the end event adds an error message. Events are
 * ignored while InstrumentationBridge covers MSSQL. Events from the Microsoft.Data.SqlClient
 * source are also skipped while the reflection-based SqlClient diagnostics are active, but events
 * from the System.Data source are still processed. Parsing errors are swallowed so that they do
 * not reach the request.
 */
using System;
using System.Data;
using System.Diagnostics.Tracing;
using System.Linq;

namespace Renbera.Agent.Module.IIS_Data
{
    internal class SqlEventListener : EventListener
    {
        /// <summary>
        /// Only these two event ids are handled; every other event id from the subscribed sources
        /// is ignored.
        /// </summary>
        private const int BeginExecuteEventId = 1;
        private const int EndExecuteId = 2;

        public SqlEventListener()
        {
            AimModule.WriteToEventLog("Renbera V4 module SQLEventListener Start");
        }

        protected override void OnEventSourceCreated(EventSource eventSource)
        {
            if (eventSource != null)
            {
                // Names are compared exactly, so only these two sources are subscribed, with the
                // listed keyword mask.
                if (eventSource.Name == "Microsoft-AdoNet-SystemData" ||
                    eventSource.Name == "Microsoft.Data.SqlClient.EventSource")
                {
                    EnableEvents(eventSource, EventLevel.Informational, (EventKeywords)1);
                }
            }
            base.OnEventSourceCreated(eventSource);
        }

        protected override void OnEventWritten(EventWrittenEventArgs eventData)
        {
            // Empty payloads get through here, but both Process methods reject them through their
            // Count checks.
            if (eventData?.Payload == null) return;
            if (InstrumentationBridge.Covers("MSSQL")) return;
            if (ReflectionDiagnosticSubscriber.SqlClientDiagnosticsActive &&
                eventData.EventSource?.Name == "Microsoft.Data.SqlClient.EventSource") return;
            try
            {
                switch (eventData.EventId)
                {
                    case BeginExecuteEventId:
                        ProcessBeginExecute(eventData.Payload);
                        break;
                    case EndExecuteId:
                        ProcessEndExecute(eventData.Payload);
                        break;
                }
            }
            catch { /* Never let event parsing break the request */ }
        }

        private void ProcessBeginExecute(System.Collections.ObjectModel.ReadOnlyCollection<object> payload)
        {
            if (payload.Count < 1) return;
            var request = GetCurrentRequest();
            if (request == null) return;
            // Payload positions as read here: [0] operation id, [1] data source, [2] database, [3]
            // command text. Missing trailing values become empty strings. A non-numeric id makes
            // Convert.ToInt32 throw, and OnEventWritten catches that.
            var operationId = Convert.ToInt32(payload[0]);
            var dataSource = payload.Count > 1 ? Convert.ToString(payload[1]) ?? string.Empty : string.Empty;
            var database = payload.Count > 2 ? Convert.ToString(payload[2]) ?? string.Empty : string.Empty;
            var commandText = payload.Count > 3 ? Convert.ToString(payload[3]) ?? string.Empty : string.Empty;
            request.AddAction(new DatabaseAction
            {
                Id = operationId.ToString(),
                DataSource = dataSource,
                StartTime = DateTime.UtcNow.Ticks,
                Statement = commandText.Replace(Environment.NewLine, " "),
                Instance = database,
                Type = "sql",
                DbProvider = "MSSQL",
                CommandType = DetectCommandType(commandText),
                Source = "ETW",
                Caller = StackCaller.Find()
            });
        }

        private void ProcessEndExecute(System.Collections.ObjectModel.ReadOnlyCollection<object> payload)
        {
            if (payload.Count < 1) return;
            var request = GetCurrentRequest();
            if (request == null) return;
            // Reads the same id as the begin event, then [1] a state bit mask and [2] an error
            // number, each 0 when absent.
            var id = Convert.ToInt32(payload[0]).ToString();
            var compositeState = payload.Count > 1 ? Convert.ToInt32(payload[1]) : 0;
            var sqlExceptionNumber = payload.Count > 2 ? Convert.ToInt32(payload[2]) : 0;
            // The latest open action with this id is closed, so if an id is reused, the newest
            // action with that id is closed first.
            var action = request.FindLastAction<DatabaseAction>(a => a.Id == id && a.IsOpen());
            if (action == null) return;
            action.EndTime = DateTime.UtcNow.Ticks;
            // For example, a state of 3 has bit 2 set and error number 123 gives "SQL Exception
            // 123". With error number 0 the message is just "SQL Exception".
            if ((compositeState & 2) == 2) // ExceptionBit
                action.Exception = "SQL Exception" + (sqlExceptionNumber != 0 ? $" {sqlExceptionNumber}" : string.Empty);
        }

        /// <summary>
        /// Returns null both when there is no request and when reading the HTTP context throws.
        /// </summary>
        private static IISRequestData GetCurrentRequest()
        {
            try { return System.Web.HttpContext.Current?.Items["Current"] as IISRequestData; }
            catch { return null; }
        }

        /// <summary>
        /// Empty or whitespace-only text counts as "Text". Trimmed text with no space, tab or
        /// newline, such as "usp_GetOrders", counts as "StoredProcedure".
        /// </summary>
        private static string DetectCommandType(string commandText)
        {
            if (string.IsNullOrWhiteSpace(commandText)) return "Text";
            var trimmed = commandText.Trim();
            if (!(trimmed.Contains(' ') || trimmed.Contains('\t') || trimmed.Contains('\n')))
                return "StoredProcedure";
            return "Text";
        }
    }
}
