/*
 * Records Entity Framework Core command timings on the current request. A CommandExecuting event's
 * payload is read through reflection and dynamic access into a SqlClientDiagnosticEventData. A
 * "sql" DatabaseAction is then built from it and added to CurrentRequest. A later CommandExecuted
 * event finds that action by the same CommandId string and stamps its end ticks. The two events
 * share state only through CurrentRequest's Actions list, so an end event with no matching start
 * changes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Module.DiagnosticListeners;
using Module.SqlClient;

namespace Module.SqlEntity
{
    /// <summary>
    /// Pairs EF Core command start and end events into DatabaseAction entries on the current
    /// request, keyed by EF's CommandId.
    /// </summary>
    internal class SqlEntityObserver : BaseDiagnosticListenerObserver
    {
        public override void OnNext(KeyValuePair<string, object> evt)
        {
            // Event keys other than these two match no case and are ignored.
            switch (evt.Key)
            {
                case "Microsoft.EntityFrameworkCore.Database.Command.CommandExecuting":

                    try
                    {
                        var sqlclientCommonData = SqlClientDiagnosticEventDataResolver(evt.Value);
                        
                        // Id becomes null when the payload has no CommandId property. Only the
                        // exact Environment.NewLine sequence in the statement is turned into a
                        // space, so other line endings stay in the text.
                        var databaseAction = new DatabaseAction()
                        {
                            Id = evt.Value.GetType().GetProperty("CommandId")?.GetValue(evt.Value)?.ToString(),
                            DataSource = sqlclientCommonData.SqlConnection.Datasource,
                            StartTime = DateTime.UtcNow.Ticks,
                            Statement = !string.IsNullOrWhiteSpace(sqlclientCommonData.SqlCommand.CommandText)
                                                ? sqlclientCommonData.SqlCommand.CommandText.Replace(Environment.NewLine, " ")
                                                : string.Empty,
                            Instance = sqlclientCommonData.SqlConnection.Database,
                            Type = "sql"
                        };
                        
                        // With no current request the action is dropped, and the matching end
                        // event later finds nothing to update.
                        CurrentRequest?.AddAction(databaseAction);

                    }
                    catch (Exception e)
                    {
                        StartupHook.Logger.WriteLine($"Ex {e.Message}");
                        // Not rethrown: a payload without the expected Command or Connection
                        // members (a provider other than SQL Server) is skipped, so the failure
                        // never reaches the application's own command.
                    }
                    break;
                case "Microsoft.EntityFrameworkCore.Database.Command.CommandExecuted":

                    var evtValueType = evt.Value.GetType();

                    // Matching is by CommandId, so each of several commands on one connection
                    // gets its own end time.
                    var commandId = evtValueType.GetProperty("CommandId")?.GetValue(evt.Value)?.ToString();
                    // FirstOrDefault takes the first action whose Id equals commandId. When both
                    // are null, any earlier action that also has a null Id matches.
                    var currentDatabaseAction = CurrentRequest?.Actions
                        .FirstOrDefault(e => e.Id == commandId);

                    // If the first match is not a DatabaseAction, the cast yields null and no end
                    // time is set.
                    var dbAction = currentDatabaseAction as DatabaseAction;

                    if (dbAction != null)
                        dbAction.EndTime = DateTime.UtcNow.Ticks;
                    
                    break;
            }

        }

        /// <summary>
        /// GetDeclaredProperty searches only members declared on the runtime type itself, so an
        /// inherited property gives null, as does a null object.
        /// </summary>
        private static object GetProperty(object @this, string propertyName)
        {
            return @this?.GetType().GetTypeInfo().GetDeclaredProperty(propertyName)?.GetValue(@this);
        }
        
        /// <summary>
        /// Unsafe.As does no runtime type check, so the caller must pass a T or null.
        /// </summary>
        protected static T GetValueAs<T>(object value) where T : class
        {
            return Unsafe.As<T>(value);
        }

        internal Func<object, SqlClientDiagnosticEventData> SqlClientDiagnosticEventDataResolver
        {
            get
            {
                // Any payload without a Command property, or a command without Connection or
                // CommandText members, throws here, and the throw is handled by OnNext's catch.
                return data =>
                {
                    var eventValueType = data.GetType();
                    var command = GetValueAs<object>(eventValueType.GetProperty("Command")?.GetValue(data));

                    dynamic sqlConnection = ((dynamic)command).Connection;
                   
                    // The command text is logged before the result is built, so it is written even
                    // when a later member lookup fails.
                    StartupHook.Logger.WriteLine("Sql Query: " + ((dynamic)command).CommandText);

                    
                    // ConnectionId and ClientConnectionId both receive the connection's
                    // ClientConnectionId.
                    return new SqlClientDiagnosticEventData
                    {
                        SqlCommand = new SqlCommand()
                        {
                            CommandText = ((dynamic)command).CommandText
                        },
                        SqlConnection = new SqlConnection()
                        {
                            ClientConnectionId = sqlConnection.ClientConnectionId,
                            ConnectionString = sqlConnection.ConnectionString,
                            Database = sqlConnection.Database,
                            Datasource = sqlConnection.DataSource,
                            ConnectionId = sqlConnection.ClientConnectionId
                        },
                        Operation = eventValueType.GetProperty("Operation")?.GetValue(data).ToString(),
                         Exception = eventValueType.GetProperty("Exception")?.GetValue(data) as Exception
                    };
                    
                    
                };
            }
        }
    }
}
