/*
 * Turns diagnostic events from an Oracle data provider into timed database actions on the current
 * request. OnNext routes each event by the suffix of its key to a before, after or error handler.
 * The before handler builds a DatabaseAction from the event's command and adds it to
 * CurrentRequest. The after and error handlers later find that action again by the same operation
 * id, so they only take effect when a matching before event was handled first.
 */
using Module.DiagnosticListeners;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Module.OracleClient
{
    internal class OracleObserver : BaseDiagnosticListenerObserver
    {
        public override void OnNext(KeyValuePair<string, object> evt)
        {
            try
            {
                // A null key becomes empty so EndsWith cannot throw; an empty key matches no
                // branch and the event is ignored.
                var key = evt.Key ?? string.Empty;

                // Skip if the Oracle diagnostic source is already instrumented
                if (InstrumentationBridge.Covers("Oracle")) return;

                // Suffixes are matched ignoring case, so keys ending in ".WriteCommandBefore" or
                // ".beforeexecutecommand" both reach the before handler.
                if (key.EndsWith(".BeforeExecuteCommand", StringComparison.OrdinalIgnoreCase)
                    || key.EndsWith(".WriteCommandBefore", StringComparison.OrdinalIgnoreCase))
                {
                    HandleCommandBefore(evt.Value);
                }
                else if (key.EndsWith(".AfterExecuteCommand", StringComparison.OrdinalIgnoreCase)
                    || key.EndsWith(".WriteCommandAfter", StringComparison.OrdinalIgnoreCase))
                {
                    HandleCommandAfter(evt.Value);
                }
                else if (key.EndsWith(".WriteCommandError", StringComparison.OrdinalIgnoreCase)
                    || key.EndsWith(".ErrorExecuteCommand", StringComparison.OrdinalIgnoreCase))
                {
                    HandleCommandError(evt.Value);
                }
            }
            catch { /* Swallow all exceptions */ }
        }

        private void HandleCommandBefore(object data)
        {
            try
            {
                if (data == null) return;
                var type = data.GetType();

                // OperationId is tried first, then CommandId, then a new GUID, so the stored Id is
                // never null; a GUID id cannot be matched later, because the other handlers have
                // no such fallback.
                var operationId = type.GetProperty("OperationId")?.GetValue(data)?.ToString()
                    ?? type.GetProperty("CommandId")?.GetValue(data)?.ToString()
                    ?? Guid.NewGuid().ToString();

                // The command is read by reflection and used as dynamic so its members bind at run
                // time; if there is no Command, nothing is recorded.
                var command = GetValueAs<dynamic>(type.GetProperty("Command")?.GetValue(data));
                if (command == null) return;

                var connection = command.Connection;
                // A null CommandText becomes empty so the Replace below cannot throw.
                var commandText = (string)command.CommandText ?? string.Empty;

                string commandType = ResolveCommandType(command);

                // Each dynamic read goes through TryGet, so a member the connection lacks yields
                // null; the instance tries Database, then ServiceName, then empty.
                var dataSource = TryGet<string>(() => (string)connection?.DataSource) ?? string.Empty;
                var instance = TryGet<string>(() => (string)connection?.Database)
                    ?? TryGet<string>(() => (string)connection?.ServiceName)
                    ?? string.Empty;

                // On Windows, "SELECT *\r\nFROM t" is stored as "SELECT * FROM t"; a bare "\n" is
                // kept there.
                var action = new DatabaseAction()
                {
                    Id = operationId,
                    DataSource = dataSource,
                    StartTime = DateTime.UtcNow.Ticks,
                    Statement = commandText.Replace(Environment.NewLine, " "),
                    Instance = instance,
                    Type = "sql",
                    CommandType = commandType,
                    DbProvider = "Oracle"
                };
                // The log gets the text with its original line breaks.
                StartupHook.Logger.WriteLine("Oracle Query: " + commandText);
                // Without a current request the action is dropped.
                this.CurrentRequest?.AddAction(action);
            }
            catch (Exception ex)
            {
                // Failures are only logged, so event handling carries on.
                StartupHook.Logger.WriteLine("OracleObserver.HandleCommandBefore: " + ex.Message);
            }
        }

        private void HandleCommandAfter(object data)
        {
            try
            {
                if (data == null) return;
                var type = data.GetType();
                var operationId = type.GetProperty("OperationId")?.GetValue(data)?.ToString()
                    ?? type.GetProperty("CommandId")?.GetValue(data)?.ToString();

                // A null id matches no action from the before handler, since those ids are never
                // null.
                var action = this.CurrentRequest?.FindAction<DatabaseAction>(e => e.Id == operationId);
                if (action != null)
                    action.EndTime = DateTime.UtcNow.Ticks;
            }
            catch { }
        }

        private void HandleCommandError(object data)
        {
            try
            {
                if (data == null) return;
                var type = data.GetType();
                var operationId = type.GetProperty("OperationId")?.GetValue(data)?.ToString()
                    ?? type.GetProperty("CommandId")?.GetValue(data)?.ToString();

                // The "as" cast leaves exception null for any non-Exception value, so Exception is
                // then set to null.
                var exception = type.GetProperty("Exception")?.GetValue(data) as Exception;
                var action = this.CurrentRequest?.FindAction<DatabaseAction>(e => e.Id == operationId);
                if (action != null)
                {
                    action.EndTime = DateTime.UtcNow.Ticks;
                    action.Exception = exception?.Message;
                }
            }
            catch { }
        }

        /// <summary>
        /// Converts Oracle CommandType to a clean readable string.
        /// </summary>
        private static string ResolveCommandType(dynamic command)
        {
            try
            {
                // For example, 4 gives "StoredProcedure" and 1 gives "Text".
                int oracleType = (int)command.CommandType;
                return oracleType switch
                {
                    4 => "StoredProcedure",
                    512 => "TableDirect",
                    _ => "Text"
                };
            }
            catch
            {
                // A missing member or a value that cannot be cast to int falls back to "Text".
                return "Text";
            }
        }

        /// <summary>
        /// Safely executes a lambda, returning default(T) on any exception.
        /// </summary>
        private static T? TryGet<T>(Func<T?> getter)
        {
            try { return getter(); }
            catch { return default; }
        }

        /// <summary>
        /// Unsafe.As reinterprets the reference as T with no runtime type check; null stays null.
        /// </summary>
        protected static T? GetValueAs<T>(object value) where T : class => Unsafe.As<T>(value);
    }
}
