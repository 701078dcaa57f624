/*
 * Turns SqlClient diagnostic events into DatabaseAction entries on the current request. A
 * Microsoft.Data.SqlClient before-command event is read through reflection and dynamic into the
 * plain snapshot classes below, then added as an action whose Id is the connection's
 * ClientConnectionId. A later close-connection event for that connection stamps the end time, so
 * before-command must come first for an action to get one. Other event names fall through the
 * switch, and every exception ends in the outer catch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using SoltaRen;
using Module.DiagnosticListeners;

namespace Module.SqlClient
{
    internal class SqlClientObserver: BaseDiagnosticListenerObserver
    {
        /// <summary>
        /// Of these, only SqlBeforeCloseConnectionMicrosoft is handled in OnNext.
        /// </summary>
        public const string
            SqlAfterCommitTransactionMicrosoft = "Microsoft.Data.SqlClient.WriteTransactionCommitAfter",
            SqlErrorCommitTransactionMicrosoft = "Microsoft.Data.SqlClient.WriteTransactionCommitError",
            SqlAfterRollbackTransactionMicrosoft = "Microsoft.Data.SqlClient.WriteTransactionRollbackAfter",
            SqlBeforeCloseConnectionMicrosoft = "Microsoft.Data.SqlClient.WriteConnectionCloseBefore";

        /// <summary>
        /// Of these, only SqlMicrosoftBeforeExecuteCommand is handled in OnNext; the
        /// System.Data.SqlClient events are ignored.
        /// </summary>
        internal const string SqlDataBeforeExecuteCommand = "System.Data.SqlClient.WriteCommandBefore",
                      SqlMicrosoftBeforeExecuteCommand = "Microsoft.Data.SqlClient.WriteCommandBefore",
                      SqlDataAfterExecuteCommand = "System.Data.SqlClient.WriteCommandAfter",
                      SqlMicrosoftAfterExecuteCommand = "Microsoft.Data.SqlClient.WriteCommandAfter";


        public override void OnNext(KeyValuePair<string, object> evt)
        {
            try
            {
                switch (evt.Key)
                {
                    case SqlMicrosoftBeforeExecuteCommand:
                        // The inner catch logs the message and rethrows; the outer catch then
                        // swallows it, so a failed read leaves a log line and no action.
                        try
                        {
                            var data = SqlClientDiagnosticEventDataResolver.Invoke(evt.Value);
                            // Statement keeps the text on one line by replacing
                            // Environment.NewLine: on Windows "SELECT 1\r\nFROM t" becomes "SELECT
                            // 1 FROM t", but a lone "\n" is left in place.
                            var action = new DatabaseAction
                            {
                                Id = data.SqlConnection.ClientConnectionId.ToString(),
                                DataSource = data.SqlConnection.Datasource,
                                StartTime = DateTime.UtcNow.Ticks,
                                Statement = !string.IsNullOrWhiteSpace(data.SqlCommand.CommandText)
                                    ? data.SqlCommand.CommandText.Replace(Environment.NewLine, " ")
                                    : string.Empty,
                                Instance = data.SqlConnection.Database,
                                Type = "sql"
                            };
                            // With no current request the action is built and then dropped.
                            CurrentRequest?.AddAction(action);
                        }
                        catch (Exception e)
                        {
                            StartupHook.Logger.WriteLine($"Ex {e.Message}");
                            throw;
                        }
                        break;
                    case SqlBeforeCloseConnectionMicrosoft:
                        // If the payload has no Connection property this is null, and the dynamic
                        // ClientConnectionId access below throws into the outer catch.
                        var sqlConnection = evt.Value.GetType().GetProperty("Connection")?.GetValue(evt.Value);
                        var value = GetValueAs<object>(sqlConnection);
                        // The close event carries only the connection, so the open action is
                        // matched by its ClientConnectionId; the last action with that Id, the
                        // command just run on it, gets the end time, and if none is found nothing
                        // is recorded.
                        var sqlAction = CurrentRequest?.Actions.LastOrDefault(e => e.Id == ((dynamic)value).ClientConnectionId.ToString()) as DatabaseAction;
                        if (sqlAction != null)
                        {
                            sqlAction.EndTime = DateTime.UtcNow.Ticks;
                        }
                    break;
                }
            }
            catch
            {
            }
        }

        static bool TryGetSqlConnection(string evt, out global::Module.SqlClient.SqlConnection sqlConnection)
        {
            sqlConnection = GetProperty(evt, "Connection") as global::Module.SqlClient.SqlConnection;
            return sqlConnection != null;
        }

        /// <summary>
        /// GetDeclaredProperty finds only properties declared on the runtime type itself, not
        /// inherited ones; a null object or a missing property gives null.
        /// </summary>
        static object GetProperty(object @this, string propertyName)
        {
            return @this?.GetType().GetTypeInfo().GetDeclaredProperty(propertyName)?.GetValue(@this);
        }

        /// <summary>
        /// Each access builds a new delegate. The command is read by reflection and its connection
        /// through dynamic, and the needed values are copied into the local snapshot types, with
        /// the command text logged on the way.
        /// </summary>
        internal Func<object, SqlClientDiagnosticEventData> SqlClientDiagnosticEventDataResolver => data =>
        {
            var type = data.GetType();
            dynamic sqlCommand = GetValueAs<object>(type.GetProperty("Command")?.GetValue(data));
            dynamic sqlConnection = sqlCommand.Connection;
            StartupHook.Logger.WriteLine("Sql Query: " + sqlCommand.CommandText);
            return new SqlClientDiagnosticEventData
            {
                SqlCommand = new SqlCommand
                {
                    CommandText = sqlCommand.CommandText
                },
                SqlConnection = new SqlConnection
                {
                    ClientConnectionId = sqlConnection.ClientConnectionId,
                    ConnectionString = sqlConnection.ConnectionString,
                    Database = sqlConnection.Database,
                    Datasource = sqlConnection.DataSource,
                    ConnectionId = sqlConnection.ClientConnectionId
                },
                Operation = type.GetProperty("Operation")?.GetValue(data).ToString(),
                Exception = type.GetProperty("Exception")?.GetValue(data) as Exception
            };
        };

        /// <summary>
        /// Unsafe.As reinterprets the reference as T without a runtime type check, so a wrong T is
        /// not caught here; with T as object, as called in this class, any reference fits.
        /// </summary>
        protected static T GetValueAs<T>(object value)
            where T : class
        {
            return Unsafe.As<T>(value);
        }
    }

    /// <summary>
    /// Snapshot of one command event as filled by SqlClientDiagnosticEventDataResolver.
    /// </summary>
    public class SqlClientDiagnosticEventData
    {
        public SqlCommand SqlCommand { get; set; }
        public string Operation { get; set; }
        public Exception Exception { get; set; }
        public SqlConnection SqlConnection { get; set; }
    }
    public class SqlCommand
    {
        public string CommandText { get; set; }
    }
    /// <summary>
    /// Local snapshot type, not the driver's connection class; the resolver sets ClientConnectionId
    /// and ConnectionId from the same driver value.
    /// </summary>
    public class SqlConnection
    {
        public Guid ClientConnectionId { get; set; }
        public string ConnectionString { get; set; }
        public string Database { get; set; }
        public string Datasource { get; set; }
        public Guid ConnectionId { get; internal set; }
    }
}
