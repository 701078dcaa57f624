/*
 * Records Oracle commands from ETW as a fallback to the diagnostic observer. OnEventWritten
 * returns early while the reflection-based Oracle diagnostics are active or InstrumentationBridge
 * covers Oracle, so a command is not recorded by two paths. Odd event ids add an open
 * DatabaseAction to the current request. Even ids set the end time on the latest open Oracle
 * action, so start and end are matched by order rather than by an id.
 */
using System;
using System.Data;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Web;

namespace Renbera.Agent.Module.IIS_Data
{
    /// <summary>
    /// Captures Oracle database operations via ETW.
    /// Matches event sources by name prefix "Oracle".
    /// </summary>
    internal class OracleEventListener : EventListener
    {
        public OracleEventListener()
        {
            AimModule.WriteToEventLog("Renbera V4 module OracleEventListener Start");
        }

        protected override void OnEventSourceCreated(EventSource eventSource)
        {
            // Only sources whose names begin with "Oracle" in any letter case are subscribed.
            if (eventSource != null && eventSource.Name.StartsWith("Oracle", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // Enable all available events from the Oracle client
                    EnableEvents(eventSource, EventLevel.Informational, EventKeywords.All);
                }
                catch { }
            }
            base.OnEventSourceCreated(eventSource);
        }

        protected override void OnEventWritten(EventWrittenEventArgs eventData)
        {
            if (eventData?.Payload == null || eventData.Payload.Count == 0) return;
            if (ReflectionDiagnosticSubscriber.OracleDiagnosticsActive) return;
            if (InstrumentationBridge.Covers("Oracle")) return;
            try
            {
                var request = GetCurrentRequest();
                if (request == null) return;

                // Even event IDs close the last open Oracle action
                if ((int)eventData.EventId % 2 == 0)
                {
                    // For example, event id 6 ends the latest open Oracle action, while event id 5
                    // starts one.
                    var action = request.FindLastAction<DatabaseAction>(a => a.DbProvider == "Oracle" && a.IsOpen());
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
                    DbProvider = "Oracle",
                    CommandType = DetectCommandType(commandText),
                    Source = "ETW",
                    Caller = StackCaller.Find()
                });
            }
            catch { /* Never let event parsing break the request */ }
        }

        /// <summary>
        /// Any failure while reading the HTTP context is treated as having no current request.
        /// </summary>
        private static IISRequestData GetCurrentRequest()
        {
            try { return HttpContext.Current?.Items["Current"] as IISRequestData; }
            catch { return null; }
        }

        /// <summary>
        /// Uses the first payload value whose text is longer than 10 characters as the statement.
        /// If every value is 10 characters or shorter, the result is empty and OnEventWritten skips
        /// the event.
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
        /// Text with no space, tab or newline after trimming, such as "pkg.proc", is treated as a
        /// stored procedure call; anything else is plain text.
        /// </summary>
        private static string DetectCommandType(string t)
        {
            t = t?.Trim() ?? string.Empty;
            return !(t.Contains(' ') || t.Contains('\t') || t.Contains('\n')) ? "StoredProcedure" : "Text";
        }
    }
}
