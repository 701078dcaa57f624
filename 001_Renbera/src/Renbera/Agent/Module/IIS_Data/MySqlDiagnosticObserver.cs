/*
 * Turns MySQL command events from a DiagnosticListener into DatabaseAction records on the current
 * IIS request. OnNext picks the handler by the suffix of the event key. The start handler adds an
 * action keyed by the payload's operation id. The stop and error handlers look that action up by
 * the same id, stamp its end time and, on error, add the exception message. All payload, command
 * and connection fields are read by reflection through property names, so any payload shape that
 * exposes those names works. Nothing is recorded while InstrumentationBridge covers MySQL, and any
 * exception is swallowed so that tracing cannot break the request.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Renbera.Agent.Module.IIS_Data
{
    internal class MySqlDiagnosticObserver : IObserver<KeyValuePair<string, object>>
    {
        /// <summary>
        /// Completion and errors from the source are ignored; the observer keeps no state to clean
        /// up.
        /// </summary>
        public void OnCompleted() { }
        public void OnError(Exception error) { }

        public void OnNext(KeyValuePair<string, object> kv)
        {
            try
            {
                // A null key becomes empty, so the EndsWith checks cannot throw; an empty key
                // matches no branch and is dropped.
                var key = kv.Key ?? string.Empty;
                if (InstrumentationBridge.Covers("MySQL")) return;
                // Both key spellings are accepted for each phase, so "X.WriteCommandBefore" and
                // "X.BeforeExecuteCommand" both start an action.
                if (key.EndsWith(".WriteCommandBefore", StringComparison.OrdinalIgnoreCase) ||
                    key.EndsWith(".BeforeExecuteCommand", StringComparison.OrdinalIgnoreCase))
                    HandleStart(kv.Value);
                else if (key.EndsWith(".WriteCommandAfter", StringComparison.OrdinalIgnoreCase) ||
                         key.EndsWith(".AfterExecuteCommand", StringComparison.OrdinalIgnoreCase))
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
            // The id comes from OperationId, then CommandId, then a new GUID. HandleStop and
            // HandleError never make a GUID, so they can match only ids that came from the
            // payload.
            var operationId = type.GetProperty("OperationId")?.GetValue(payload)?.ToString()
                              ?? type.GetProperty("CommandId")?.GetValue(payload)?.ToString()
                              ?? Guid.NewGuid().ToString();
            var command = type.GetProperty("Command")?.GetValue(payload);
            // Without a command object there is no text or connection to record, so the event is
            // dropped.
            if (command == null) return;
            var cType = command.GetType();
            var commandText = cType.GetProperty("CommandText")?.GetValue(command)?.ToString() ?? string.Empty;
            var connection = cType.GetProperty("Connection")?.GetValue(command);
            var connType = connection?.GetType();
            // Newlines in the statement become spaces, so "SELECT 1" + Environment.NewLine + "FROM
            // t" is stored as "SELECT 1 FROM t". CommandType is always "Text" on this path.
            request.AddAction(new DatabaseAction
            {
                Id = operationId,
                DataSource = connType?.GetProperty("DataSource")?.GetValue(connection)?.ToString() ?? string.Empty,
                StartTime = DateTime.UtcNow.Ticks,
                Statement = commandText.Replace(Environment.NewLine, " "),
                Instance = connType?.GetProperty("Database")?.GetValue(connection)?.ToString() ?? string.Empty,
                Type = "sql",
                DbProvider = "MySQL",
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
            // Unlike HandleStart, there is no GUID fallback here; if both properties are missing,
            // operationId is null and the lookup matches only an action whose Id is also null.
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
            // The as cast gives null when the property is absent or not an Exception, which leaves
            // the action's Exception set to null.
            var exception = type.GetProperty("Exception")?.GetValue(payload) as Exception;
            var action = request.FindAction<DatabaseAction>(x => x.Id == operationId);
            if (action != null) { action.EndTime = DateTime.UtcNow.Ticks; action.Exception = exception?.Message; }
        }
    }
}
