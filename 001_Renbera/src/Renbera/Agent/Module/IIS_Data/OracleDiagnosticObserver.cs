/*
 * Turns Oracle command events from a DiagnosticListener into DatabaseAction records on the current
 * IIS request. OnNext chooses start, stop or error by the suffix of the event key. HandleStart
 * adds the action under an id taken from the payload, and HandleStop and HandleError find it again
 * by that id to set its end time and, on error, the exception message. Payload, command and
 * connection properties are all read by reflection and name, so no Oracle client types are
 * referenced. The observer stays silent while InstrumentationBridge covers Oracle, and any
 * exception in handling is swallowed.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Renbera.Agent.Module.IIS_Data
{
    internal class OracleDiagnosticObserver : IObserver<KeyValuePair<string, object>>
    {
        /// <summary>
        /// Completion and error notifications from the source are ignored.
        /// </summary>
        public void OnCompleted() { }
        public void OnError(Exception error) { }

        public void OnNext(KeyValuePair<string, object> kv)
        {
            try
            {
                // A null key becomes empty, so it matches no suffix and the event is dropped.
                var key = kv.Key ?? string.Empty;
                if (InstrumentationBridge.Covers("Oracle")) return;
                // Each phase accepts two key spellings, so "X.BeforeExecuteCommand" and
                // "X.WriteCommandBefore" both start an action.
                if (key.EndsWith(".BeforeExecuteCommand", StringComparison.OrdinalIgnoreCase) ||
                    key.EndsWith(".WriteCommandBefore", StringComparison.OrdinalIgnoreCase))
                    HandleStart(kv.Value);
                else if (key.EndsWith(".AfterExecuteCommand", StringComparison.OrdinalIgnoreCase) ||
                         key.EndsWith(".WriteCommandAfter", StringComparison.OrdinalIgnoreCase))
                    HandleStop(kv.Value);
                else if (key.EndsWith(".WriteCommandError", StringComparison.OrdinalIgnoreCase) ||
                         key.EndsWith(".ErrorExecuteCommand", StringComparison.OrdinalIgnoreCase))
                    HandleError(kv.Value);
            }
            catch { }
        }

        private static void HandleStart(object payload)
        {
            var request = DiagnosticObserverHelper.GetCurrentRequest();
            if (request == null || payload == null) return;
            var type = payload.GetType();
            // The id comes from OperationId, then CommandId, else a new GUID. The stop and error
            // paths have no GUID fallback, so only payload ids can be matched later.
            var operationId = type.GetProperty("OperationId")?.GetValue(payload)?.ToString()
                              ?? type.GetProperty("CommandId")?.GetValue(payload)?.ToString()
                              ?? Guid.NewGuid().ToString();
            var command = type.GetProperty("Command")?.GetValue(payload);
            // With no command there is no text or connection to report.
            if (command == null) return;
            var cType = command.GetType();
            var commandText = cType.GetProperty("CommandText")?.GetValue(command)?.ToString() ?? string.Empty;
            var connection = cType.GetProperty("Connection")?.GetValue(command);
            var connType = connection?.GetType();
            var ds = connType?.GetProperty("DataSource")?.GetValue(connection)?.ToString() ?? string.Empty;
            // The instance name uses Database first and falls back to ServiceName, then empty. So
            // a connection that reports only a service name still gets an instance.
            var db = connType?.GetProperty("Database")?.GetValue(connection)?.ToString()
                     ?? connType?.GetProperty("ServiceName")?.GetValue(connection)?.ToString() ?? string.Empty;
            // Line breaks in the statement are turned into spaces, and CommandType is always
            // "Text" on this path.
            request.AddAction(new DatabaseAction
            {
                Id = operationId,
                DataSource = ds,
                StartTime = DateTime.UtcNow.Ticks,
                Statement = commandText.Replace(Environment.NewLine, " "),
                Instance = db,
                Type = "sql",
                DbProvider = "Oracle",
                CommandType = "Text",
                Source = "DiagnosticListener",
                Caller = StackCaller.Find()
            });
        }

        private static void HandleStop(object payload)
        {
            var request = DiagnosticObserverHelper.GetCurrentRequest();
            if (request == null || payload == null) return;
            var type = payload.GetType();
            // If neither id property exists, operationId is null, and the lookup then matches only
            // an action with a null Id.
            var operationId = type.GetProperty("OperationId")?.GetValue(payload)?.ToString()
                              ?? type.GetProperty("CommandId")?.GetValue(payload)?.ToString();
            var action = request.FindAction<DatabaseAction>(x => x.Id == operationId);
            if (action != null) action.EndTime = DateTime.UtcNow.Ticks;
        }

        private static void HandleError(object payload)
        {
            var request = DiagnosticObserverHelper.GetCurrentRequest();
            if (request == null || payload == null) return;
            var type = payload.GetType();
            var operationId = type.GetProperty("OperationId")?.GetValue(payload)?.ToString()
                              ?? type.GetProperty("CommandId")?.GetValue(payload)?.ToString();
            // A missing or non-Exception value becomes null through the as cast, so the error
            // still closes the action, with a null message.
            var exception = type.GetProperty("Exception")?.GetValue(payload) as Exception;
            var action = request.FindAction<DatabaseAction>(x => x.Id == operationId);
            if (action != null) { action.EndTime = DateTime.UtcNow.Ticks; action.Exception = exception?.Message; }
        }
    }
}
