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
    /// request, keyed by the client connection id.
    /// </summary>
    internal class SqlEntityObserver : BaseDiagnosticListenerObserver
    {
        public override void OnNext(KeyValuePair<string, object> evt)
        {
            switch (evt.Key)
            {
                case "Microsoft.EntityFrameworkCore.Database.Command.CommandExecuting":

                    try
                    {
                        var sqlclientCommonData = SqlClientDiagnosticEventDataResolver(evt.Value);
                        
                        var databaseAction = new DatabaseAction()
                        {
                            Id = sqlclientCommonData.SqlConnection.ClientConnectionId.ToString(),
                            DataSource = sqlclientCommonData.SqlConnection.Datasource,
                            StartTime = DateTime.UtcNow.Ticks,
                            Statement = !string.IsNullOrWhiteSpace(sqlclientCommonData.SqlCommand.CommandText)
                                                ? sqlclientCommonData.SqlCommand.CommandText.Replace(Environment.NewLine, "")
                                                : string.Empty,
                            Instance = sqlclientCommonData.SqlConnection.Database,
                            Type = "sql"
                        };
                        
                        // With no current request the action is built but dropped, so commands
                        // outside a request are never recorded.
                        CurrentRequest?.Actions.Add(databaseAction);

                    }
                    catch (Exception e)
                    {
                        StartupHook.Logger.WriteLine($"Ex {e.Message}");
                        // Rethrows after logging, so a payload without the expected Command or
                        // Connection members fails inside the listener callback instead of being
                        // skipped.
                        throw;
                    }
                    break;
                case "Microsoft.EntityFrameworkCore.Database.Command.CommandExecuted":

                    var evtValueType = evt.Value.GetType();

                    // The Connection member is read by reflection and used through dynamic, so its
                    // runtime type only needs a ClientConnectionId member.
                    var sqlConnection = GetValueAs<object>(evtValueType.GetProperty("Connection")?.GetValue(evt.Value));

                    // Matching is by connection id alone, so if several commands share one
                    // connection, the first recorded entry receives the end time every time.
                    var currentDatabaseAction = CurrentRequest?.Actions
                        .FirstOrDefault(e => e.Id == ((dynamic)sqlConnection).ClientConnectionId.ToString());

                    var dbAction = currentDatabaseAction as DatabaseAction;

                    if (dbAction != null)
                        dbAction.EndTime = DateTime.UtcNow.Ticks;
                    
                    break;
            }

        }

        private static object GetProperty(object @this, string propertyName)
        {
            return @this?.GetType().GetTypeInfo().GetDeclaredProperty(propertyName)?.GetValue(@this);
        }
        
        protected static T GetValueAs<T>(object value) where T : class
        {
            // Unsafe.As performs no type check, which is harmless here only because T is object.
            return Unsafe.As<T>(value);
        }

        internal Func<object, SqlClientDiagnosticEventData> SqlClientDiagnosticEventDataResolver
        {
            get
            {
                // A new delegate is built on every property read.
                return data =>
                {
                    var eventValueType = data.GetType();
                    var command = GetValueAs<object>(eventValueType.GetProperty("Command")?.GetValue(data));

                    dynamic sqlConnection = ((dynamic)command).Connection;
                   
                    StartupHook.Logger.WriteLine("Sql Query: " + ((dynamic)command).CommandText);

                    
                    var sqlEventData = new SqlClientDiagnosticEventData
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
                    
                    
                    return sqlEventData;
                };
            }
        }
    }
}
