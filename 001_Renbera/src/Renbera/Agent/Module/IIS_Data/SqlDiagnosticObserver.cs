/*
 * Turns SqlClient command events from a DiagnosticListener into DatabaseAction records on the
 * current IIS request. OnNext accepts only keys from System.Data.SqlClient or
 * Microsoft.Data.SqlClient and picks the handler from the key suffix. HandleStart records the
 * command under the payload's OperationId, and HandleStop and HandleError find it again by that id
 * to set its end time and, on error, the exception message. Unlike the MySQL and Oracle observers,
 * the command is cast to IDbCommand, so its text, type and connection are read directly and not by
 * reflection. Nothing is recorded while InstrumentationBridge covers MSSQL, and failures are
 * swallowed.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Renbera.Agent.Module.IIS_Data
{
    internal class SqlDiagnosticObserver : IObserver<KeyValuePair<string, object>>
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
                var key = kv.Key ?? string.Empty;
                // The prefix check is ordinal and case-sensitive, so keys from any other listener
                // leave at once.
                if (!key.StartsWith("System.Data.SqlClient.", StringComparison.Ordinal) &&
                    !key.StartsWith("Microsoft.Data.SqlClient.", StringComparison.Ordinal)) return;
                if (InstrumentationBridge.Covers("MSSQL")) return;

                // For example, "Microsoft.Data.SqlClient.WriteCommandBefore" starts an action and
                // "...WriteCommandAfter" closes it.
                if (key.EndsWith("WriteCommandBefore"))
                    HandleStart(kv.Value);
                else if (key.EndsWith("WriteCommandAfter"))
                    HandleStop(kv.Value);
                else if (key.EndsWith("WriteCommandError"))
                    HandleError(kv.Value);
            }
            catch { }
        }

        private static void HandleStart(object payload)
        {
            var request = DiagnosticObserverHelper.GetCurrentRequest();
            if (request == null || payload == null) return;

            var type = payload.GetType();
            // Without an OperationId a GUID is used, which HandleStop and HandleError cannot
            // reproduce, so they cannot match that action.
            var operationId = type.GetProperty("OperationId")?.GetValue(payload)?.ToString() ?? Guid.NewGuid().ToString();
            // A payload command that is not an IDbCommand becomes null here and the event is
            // dropped.
            var command = type.GetProperty("Command")?.GetValue(payload) as IDbCommand;
            if (command == null) return;

            var connection = command.Connection;
            request.AddAction(new DatabaseAction
            {
                Id = operationId,
                DataSource = connection?.GetType().GetProperty("DataSource")?.GetValue(connection)?.ToString() ?? string.Empty,
                StartTime = DateTime.UtcNow.Ticks,
                Statement = (command.CommandText ?? string.Empty).Replace(Environment.NewLine, " "),
                Instance = connection?.Database ?? string.Empty,
                Type = "sql",
                DbProvider = "MSSQL",
                CommandType = MapCommandType(command.CommandType),
                Source = "DiagnosticListener",
                Caller = StackCaller.Find()
            });
        }

        private static void HandleStop(object payload)
        {
            var request = DiagnosticObserverHelper.GetCurrentRequest();
            if (request == null || payload == null) return;
            var type = payload.GetType();
            // There is no CommandId fallback here, so a payload without OperationId leaves the id
            // null.
            var operationId = type.GetProperty("OperationId")?.GetValue(payload)?.ToString();
            var action = request.FindAction<DatabaseAction>(x => x.Id == operationId);
            if (action != null) action.EndTime = DateTime.UtcNow.Ticks;
        }

        private static void HandleError(object payload)
        {
            var request = DiagnosticObserverHelper.GetCurrentRequest();
            if (request == null || payload == null) return;
            var type = payload.GetType();
            var operationId = type.GetProperty("OperationId")?.GetValue(payload)?.ToString();
            var exception = type.GetProperty("Exception")?.GetValue(payload) as Exception;
            var action = request.FindAction<DatabaseAction>(x => x.Id == operationId);
            if (action != null) { action.EndTime = DateTime.UtcNow.Ticks; action.Exception = exception?.Message; }
        }

        /// <summary>
        /// Maps the ADO.NET command type to a label; any value other than StoredProcedure or
        /// TableDirect, Text included, becomes "Text".
        /// </summary>
        private static string MapCommandType(CommandType ct)
        {
            switch (ct)
            {
                case CommandType.StoredProcedure: return "StoredProcedure";
                case CommandType.TableDirect: return "TableDirect";
                default: return "Text";
            }
        }
    }
}
