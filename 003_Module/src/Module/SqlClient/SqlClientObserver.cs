/*
 * Turns SqlClient diagnostic events into DatabaseAction entries on the current request.
 * Before-execute events create an action keyed by the event's OperationId, and the after and error
 * events look that action up by the same id to set its end time and, on error, the exception
 * message. Events from both System.Data.SqlClient and Microsoft.Data.SqlClient take the same path.
 * Payloads are read by property name through reflection and dynamic access, so no provider type is
 * referenced. Exceptions are discarded, except in the before handler, which logs them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Module.DiagnosticListeners;

namespace Module.SqlClient
{
    internal class SqlClientObserver : BaseDiagnosticListenerObserver
    {
        internal const string SqlDataBeforeExecuteCommand = "System.Data.SqlClient.WriteCommandBefore";
        internal const string SqlDataAfterExecuteCommand = "System.Data.SqlClient.WriteCommandAfter";
        internal const string SqlDataErrorExecuteCommand = "System.Data.SqlClient.WriteCommandError";
        internal const string SqlMicrosoftBeforeExecuteCommand = "Microsoft.Data.SqlClient.WriteCommandBefore";
        internal const string SqlMicrosoftAfterExecuteCommand = "Microsoft.Data.SqlClient.WriteCommandAfter";
        internal const string SqlMicrosoftErrorExecuteCommand = "Microsoft.Data.SqlClient.WriteCommandError";

        public override void OnNext(KeyValuePair<string, object> evt)
        {
            try
            {
                // When the bridge covers MSSQL, every event is ignored, including after and error
                // events.
                if (InstrumentationBridge.Covers("MSSQL"))
                    return;
                switch (evt.Key)
                {
                    case SqlDataBeforeExecuteCommand:
                    case SqlMicrosoftBeforeExecuteCommand:
                        HandleCommandBefore(evt.Value);
                        break;
                    case SqlDataAfterExecuteCommand:
                    case SqlMicrosoftAfterExecuteCommand:
                        HandleCommandAfter(evt.Value);
                        break;
                    case SqlDataErrorExecuteCommand:
                    case SqlMicrosoftErrorExecuteCommand:
                        HandleCommandError(evt.Value);
                        break;
                }
            }
            catch
            {
            }
        }

        private void HandleCommandBefore(object data)
        {
            try
            {
                // Properties are looked up by name at run time, so a payload without "OperationId"
                // or "Command" yields null instead of failing.
                var type = data.GetType();
                var operationId = type.GetProperty("OperationId")?.GetValue(data);
                // Dynamic access lets Connection, CommandText and CommandType be read from
                // whichever provider's command type arrives.
                var command = GetValueAs<dynamic>(type.GetProperty("Command")?.GetValue(data));
                if (command == null)
                    return;
                var connection = command.Connection;
                var commandText = (string) command.CommandText ?? string.Empty;
                var commandType = ResolveCommandType(command);
                DatabaseAction action = new DatabaseAction()
                {
                    Id = operationId?.ToString() ?? Guid.NewGuid().ToString(),
                    DataSource = connection?.DataSource?.ToString() ?? string.Empty,
                    StartTime = DateTime.UtcNow.Ticks,
                    Statement = commandText.Replace(Environment.NewLine, " "),
                    Instance = connection?.Database?.ToString() ?? string.Empty,
                    Type = "sql",
                    DbProvider = "MSSQL",
                    CommandType = commandType
                };
                StartupHook.Logger.WriteLine("MSSQL Query: " + commandText);
                CurrentRequest?.AddAction(action);
            }
            catch(Exception e)
            {
                StartupHook.Logger.WriteLine("SqlClientObserver.HandleCommandBefore: " + e.Message);
            }
        }

        private void HandleCommandAfter(object data)
        {
            try
            {
                var type = data.GetType();
                var operationId = type.GetProperty("OperationId")?.GetValue(data)?.ToString();
                // If OperationId is missing, operationId is null and matches no action, because
                // every action's Id was set to a non-null string.
                var action = CurrentRequest?.FindAction<DatabaseAction>((e) => e.Id == operationId);
                if (action != null)
                    action.EndTime = DateTime.UtcNow.Ticks;
            }
            catch
            {
            }
        }
        
        private void HandleCommandError(object data)
        {
            try
            {
                var type = data.GetType();
                var operationId = type.GetProperty("OperationId")?.GetValue(data)?.ToString();
                // A non-Exception value, or a missing property, leaves exception null, so the
                // recorded message is null.
                var exception = type.GetProperty("Exception")?.GetValue(data) as Exception;
                var action = CurrentRequest?.FindAction<DatabaseAction>((e) => e.Id == operationId);
                if (action != null)
                {
                    // A failed command gets its end time here, because it raises the error event.
                    action.EndTime = DateTime.UtcNow.Ticks;
                    action.Exception = exception?.Message;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Maps CommandType values 4 (StoredProcedure) and 512 (TableDirect) to names; Text and any
        /// value that can't be read fall back to "Text".
        /// </summary>
        private static string ResolveCommandType(dynamic command)
        {
            try
            {
                var type = (int) command.CommandType;
                switch (type)
                {
                    case 4:
                        return "StoredProcedure";
                    case 512:
                        return "TableDirect";
                    default:
                        return "Text";
                }
            }
            catch
            {
                return "Text";
            }
        }

        /// <summary>
        /// Hides the base helper and uses Unsafe.As, which casts with no type check; a null value
        /// comes back as null.
        /// </summary>
        protected static new T GetValueAs<T>(object value) where T : class
        {
            return Unsafe.As<T>(value);
        }
    }
}
