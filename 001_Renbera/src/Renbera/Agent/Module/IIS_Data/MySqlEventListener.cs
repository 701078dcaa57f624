/*
 * Records MySQL commands from ETW events when no better source is available. OnEventWritten does
 * nothing while the reflection-based MySQL diagnostics are active or InstrumentationBridge covers
 * MySQL, so the same command is not recorded twice. Odd event ids open a DatabaseAction on the
 * current request, and even ids close the most recently opened MySQL action that is still open.
 * Start and stop are therefore paired by order, not by id.
 */
using System;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Web;

namespace Renbera.Agent.Module.IIS_Data
{
    /// <summary>
    /// Captures MySQL database operations via ETW.
    /// Matches event sources whose names start with "MySql" or "Pomelo".
    /// </summary>
    internal class MySqlEventListener : EventListener
    {
        public MySqlEventListener()
        {
            AimModule.WriteToEventLog("Renbera V4 module MySqlEventListener Start");
        }

        protected override void OnEventSourceCreated(EventSource eventSource)
        {
            if (eventSource != null &&
                (eventSource.Name.StartsWith("MySql", StringComparison.OrdinalIgnoreCase) ||
                 eventSource.Name.StartsWith("Pomelo", StringComparison.OrdinalIgnoreCase)))
            {
                // If EnableEvents throws, the source just stays unsubscribed and listener creation
                // continues.
                try { EnableEvents(eventSource, EventLevel.Informational, EventKeywords.All); }
                catch { }
            }
            base.OnEventSourceCreated(eventSource);
        }

        protected override void OnEventWritten(EventWrittenEventArgs eventData)
        {
            if (eventData?.Payload == null || eventData.Payload.Count == 0) return;
            if (ReflectionDiagnosticSubscriber.MySqlDiagnosticsActive) return;
            if (InstrumentationBridge.Covers("MySQL")) return;
            try
            {
                var request = GetCurrentRequest();
                if (request == null) return;

                // For example, event id 3 opens an action and event id 4 closes one. With
                // overlapping commands, the most recent open action is closed first.
                if ((int)eventData.EventId % 2 == 0)
                {
                    var action = request.FindLastAction<DatabaseAction>(a => a.DbProvider == "MySQL" && a.IsOpen());
                    if (action != null) action.EndTime = DateTime.UtcNow.Ticks;
                    return;
                }

                var commandText = ExtractCommandText(eventData.Payload);
                if (string.IsNullOrWhiteSpace(commandText)) return;

                request.AddAction(new DatabaseAction
                {
                    Id = $"{(int)eventData.EventId}_{DateTime.UtcNow.Ticks}",
                    StartTime = DateTime.UtcNow.Ticks,
                    Statement = commandText.Replace(Environment.NewLine, " "),
                    Type = "sql",
                    DbProvider = "MySQL",
                    CommandType = DetectCommandType(commandText),
                    Source = "ETW",
                    Caller = StackCaller.Find()
                });
            }
            catch { }
        }

        /// <summary>
        /// Reading HttpContext.Current can throw outside a request, so any failure counts as "no
        /// request".
        /// </summary>
        private static IISRequestData GetCurrentRequest()
        {
            try { return HttpContext.Current?.Items["Current"] as IISRequestData; }
            catch { return null; }
        }

        /// <summary>
        /// Takes the first payload value whose text is longer than 10 characters. A short statement
        /// like "SELECT 1" (8 characters) is skipped, and if every value is short the result is
        /// empty and the event is ignored.
        /// </summary>
        private static string ExtractCommandText(System.Collections.Generic.IList<object> payload)
        {
            foreach (var val in payload)
            {
                var text = val?.ToString() ?? string.Empty;
                if (text.Length > 10) return text;
            }
            return string.Empty;
        }

        /// <summary>
        /// Trimmed text without a space, tab or newline, such as "get_users", is labelled
        /// "StoredProcedure"; "SELECT * FROM t" is labelled "Text".
        /// </summary>
        private static string DetectCommandType(string t)
        {
            t = t?.Trim() ?? string.Empty;
            return !(t.Contains(' ') || t.Contains('\t') || t.Contains('\n')) ? "StoredProcedure" : "Text";
        }
    }
}
