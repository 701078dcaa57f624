/*
 * Records Entity Framework Core database commands as actions on the current request by reacting to
 * three diagnostic events. OnNext routes each event by name. The executing handler reads the
 * payload's Command and CommandId by reflection, builds a DatabaseAction with start ticks,
 * statement, data source, database, provider and command type, and adds it to CurrentRequest. The
 * executed and error handlers later look that action up by the same CommandId and stamp its end
 * ticks, and the error handler also stores the exception message. An action is completed only if
 * its executing event came first, on a request that CurrentRequest still returns.
 */
using Module.DiagnosticListeners;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Module.SqlEntity
{
    class SqlEntityObserver : BaseDiagnosticListenerObserver
    {
        /// <summary>
        /// Event names are compared exactly in OnNext, and any other key is ignored.
        /// </summary>
        const string CommandExecuting = "Microsoft.EntityFrameworkCore.Database.Command.CommandExecuting";
        const string CommandExecuted = "Microsoft.EntityFrameworkCore.Database.Command.CommandExecuted";
        const string CommandError = "Microsoft.EntityFrameworkCore.Database.Command.CommandError";

        public override void OnNext(KeyValuePair<string, object> evt)
        {
            // Any exception from a handler stops here and is not rethrown out of OnNext.
            try
            {
                switch (evt.Key)
                {
                    case CommandExecuting:
                        HandleCommandExecuting(evt.Value);
                        break;
                    case CommandExecuted:
                        HandleCommandExecuted(evt.Value);
                        break;
                    case CommandError:
                        HandleCommandError(evt.Value);
                        break;
                }
            }
            catch
            {
                // ignored
            }
        }

        void HandleCommandExecuting(object data)
        {
            try
            {
                var dataType = data.GetType();
                dynamic command = GetValueAs<dynamic>(dataType.GetProperty("Command")?.GetValue(data));

                // With no command there is nothing to time, so no action is recorded.
                if (command == null) return;

                // Without a CommandId a random one is used. The executed and error events read
                // CommandId with no fallback, so they won't find this action and its EndTime stays
                // unset.
                var commandId = dataType.GetProperty("CommandId")?.GetValue(data)?.ToString() ?? Guid.NewGuid().ToString();
                var connection = command.Connection;
                var statement = (string) command.CommandText ?? string.Empty;
                var commandType = ResolveCommandType(command);
                var dbProvider = DetectProvider(connection);

                // Start and end are UtcNow ticks, so duration is EndTime minus StartTime in
                // 100-nanosecond units. Newlines are flattened only in the stored statement, and
                // the log line below keeps the raw text.
                var entry = new DatabaseAction
                {
                    Id = commandId,
                    DataSource = connection?.DataSource?.ToString() ?? string.Empty,
                    StartTime = DateTime.UtcNow.Ticks,
                    Statement = statement.Replace(Environment.NewLine, " "),
                    Instance = connection?.Database?.ToString() ?? string.Empty,
                    Type = "sql",
                    DbProvider = dbProvider,
                    CommandType = commandType
                };

                StartupHook.Logger.WriteLine("EF Query: " + statement);

                // With no current request the entry is dropped without notice.
                CurrentRequest?.AddAction(entry);
            }
            catch (Exception e)
            {
                StartupHook.Logger.WriteLine("SqlEntityObserver.HandleCommandExecuting: " + e.Message);
            }
        }

        void HandleCommandExecuted(object data)
        {
            try
            {
                var dataType = data.GetType();
                var commandId = dataType.GetProperty("CommandId")?.GetValue(data)?.ToString();
                var entry = CurrentRequest?.FindAction<DatabaseAction>(e => e.Id == commandId);
                // An id that matches no recorded action leaves nothing to update.
                if (entry is not null) entry.EndTime = DateTime.UtcNow.Ticks;
            }
            catch
            {
                // ignored
            }
        }

        void HandleCommandError(object data)
        {
            try
            {
                var dataType = data.GetType();
                var commandId = dataType.GetProperty("CommandId")?.GetValue(data)?.ToString();
                var exception = dataType.GetProperty("Exception")?.GetValue(data) as Exception;
                var entry = CurrentRequest?.FindAction<DatabaseAction>(e => e.Id == commandId);

                if (entry is not null)
                {
                    entry.EndTime = DateTime.UtcNow.Ticks;
                    // Only the message is kept, and it is null when the payload has no Exception.
                    entry.Exception = exception?.Message;
                }
            }
            catch
            {
                // ignored
            }
        }

        static string ResolveCommandType(dynamic command)
        {
            try
            {
                // The values follow System.Data.CommandType: 4 is StoredProcedure and 512 is
                // TableDirect. Any other value, or a failed read, yields Text.
                int commandType = (int) command.CommandType;
                return commandType switch
                {
                    4 => "StoredProcedure",
                    512 => "TableDirect",
                    _ => "Text",
                };
            }
            catch
            {
                return "Text";
            }
        }

        static string DetectProvider(dynamic connection)
        {
            try
            {
                // A missing connection, a failed lookup, or a type name that matches neither check
                // below all count as MSSQL.
                if (connection == null) 
                    return "MSSQL";
                
                // Matching is a case-insensitive substring test on the connection's full type
                // name, and Oracle is checked first.
                string name = ((object) connection).GetType().FullName ?? string.Empty;

                if (name.IndexOf("Oracle", StringComparison.OrdinalIgnoreCase) >= 0)
                    return "Oracle";

                if (name.IndexOf("MySql", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("Npgsql", StringComparison.OrdinalIgnoreCase) >= 0)
                    return "MySQL";

                return "MSSQL";
            }
            catch
            {
                return "MSSQL";
            }
        }

        protected static T GetValueAs<T>(object value) where T : class
        {
            return Unsafe.As<T>(value);
        }
    }
}
