/*
 * Wraps the synchronous Execute methods of known ADO.NET command classes with a prefix and a
 * finalizer. TryPatch, called per loaded assembly, patches matching command types and records each
 * type's provider name; ProviderOf later looks that name up for a command instance. At run time
 * DbCallPatch.Prefix builds a segment description and opens it with InstrumentationHost.Begin
 * under the current trace node, and Finalizer closes it with the end time and any exception. A
 * thread-static marker keeps nested Execute calls on one thread from opening a second segment.
 */
namespace Renbera.Agent.Instrumentation
{
    using HarmonyLib;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Diagnostics;
    using System.Reflection;

    /// <summary>
    /// SQL queries and stored procedures: the Execute methods of the known ADO.NET providers'
    /// command classes become "Database" segments holding the statement (obfuscated when
    /// obfuscateSql is set), the database, the data source and the calling application method.
    /// Each patched provider is marked covered, so the module's own listeners step aside for it.
    /// </summary>
    internal static class DbPatches
    {
        /// <summary>Assembly name, command type and the provider name reported for it.</summary>
        private static readonly string[][] Commands = new string[][]
        {
            new string[] { "System.Data", "System.Data.SqlClient.SqlCommand", "MSSQL" },
            new string[] { "Microsoft.Data.SqlClient", "Microsoft.Data.SqlClient.SqlCommand", "MSSQL" },
            new string[] { "Oracle.ManagedDataAccess", "Oracle.ManagedDataAccess.Client.OracleCommand", "Oracle" },
            new string[] { "Oracle.DataAccess", "Oracle.DataAccess.Client.OracleCommand", "Oracle" },
            new string[] { "MySql.Data", "MySql.Data.MySqlClient.MySqlCommand", "MySQL" },
            new string[] { "MySqlConnector", "MySqlConnector.MySqlCommand", "MySQL" },
            new string[] { "System.Data.SQLite", "System.Data.SQLite.SQLiteCommand", "SQLite" },
        };

        /// <summary>
        /// Matched by name only, so every overload of these methods that the command type declares
        /// is patched.
        /// </summary>
        private static readonly HashSet<string> ExecuteMethods = new HashSet<string>
        {
            "ExecuteReader", "ExecuteNonQuery", "ExecuteScalar", "ExecuteXmlReader", "ExecuteDbDataReader",
        };

        /// <summary>Provider of each patched command type.</summary>
        private static readonly Dictionary<Type, string> Providers = new Dictionary<Type, string>();

        public static void TryPatch(Assembly asm, Harmony harmony)
        {
            string name = asm.GetName().Name;
            foreach (string[] command in Commands)
            {
                if (command[0] != name) continue;
                Type type = asm.GetType(command[1], false);
                if (type == null) continue;

                int patched = 0;
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Task-returning variants are skipped: such a method returns once its work is
                    // started, so a finalizer run on return would close the segment before the
                    // command completes.
                    if (!ExecuteMethods.Contains(method.Name) || method.IsAbstract || typeof(System.Threading.Tasks.Task).IsAssignableFrom(method.ReturnType)) continue;
                    try
                    {
                        InstrumentationHost.Patch(harmony, method,
                            new HarmonyMethod(typeof(DbCallPatch).GetMethod("Prefix")), null,
                            new HarmonyMethod(typeof(DbCallPatch).GetMethod("Finalizer")));
                        patched++;
                    }
                    catch (Exception ex)
                    {
                        InstrumentationHost.Log("RenbeRa instrumentation could not patch " + command[1] + "." + method.Name + ": " + ex.Message);
                    }
                }

                // A type is recorded and its provider marked covered only when at least one method
                // was patched, so a type whose patches all failed is not claimed.
                if (patched > 0)
                {
                    // Providers is written here and read from request threads in ProviderOf, hence
                    // the lock on both sides.
                    lock (Providers) Providers[type] = command[2];
                    InstrumentationHost.MarkCovered(command[2]);
                    InstrumentationHost.Log("RenbeRa instrumentation patched " + command[1] + " (" + patched + " methods)");
                }
            }
        }

        internal static string ProviderOf(Type type)
        {
            lock (Providers)
            {
                // Walks up base types, so an application subclass of a patched command, e.g.
                // MyCommand deriving from SqlCommand, still resolves to MSSQL; null when no
                // ancestor was patched.
                for (; type != null; type = type.BaseType)
                {
                    string provider;
                    if (Providers.TryGetValue(type, out provider)) return provider;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// What Prefix hands to Finalizer: the request the segment was opened for and the handle Begin
    /// returned, both needed by InstrumentationHost.End.
    /// </summary>
    internal sealed class DbCall
    {
        public object Request;
        public object Handle;
    }

    internal static class DbCallPatch
    {
        /// <summary>
        /// The command being recorded on this thread: Execute methods calling one another
        /// (ExecuteReader() into ExecuteReader(behavior)) give one segment.
        /// </summary>
        [ThreadStatic]
        private static object _active;

        public static void Prefix(object __instance, out DbCall __state)
        {
            __state = null;
            try
            {
                // A nested Execute on this thread returns with no state, so its finalizer does
                // nothing and leaves the outer call's marker in place.
                if (_active != null) return;
                IDbCommand command = __instance as IDbCommand;
                TraceNode parent = TraceContext.Resolve(InstrumentationHost.CurrentRequest);
                // Nothing is recorded for a command that does not implement IDbCommand, or when no
                // trace node resolves for the current request.
                if (command == null || parent == null) return;

                string provider = DbPatches.ProviderOf(__instance.GetType());
                string statement = command.CommandText ?? string.Empty;
                if (InstrumentationHost.Config.ObfuscateSql)
                    statement = SqlObfuscator.Obfuscate(statement, provider == "MySQL");
                IDbConnection connection = command.Connection;
                // dataSource is read only from a DbConnection, since IDbConnection has no such
                // property; database and dataSource fall back to empty strings rather than null.
                Dictionary<string, object> info = new Dictionary<string, object>
                {
                    { "kind", InstrumentationHost.KindDatabase },
                    { "id", Guid.NewGuid().ToString("N") },
                    { "parentId", parent.SegmentId },
                    { "startTicks", DateTime.UtcNow.Ticks },
                    { "statement", statement },
                    { "database", connection == null ? string.Empty : connection.Database },
                    { "dataSource", connection is DbConnection ? ((DbConnection)connection).DataSource : string.Empty },
                    { "provider", provider },
                    { "commandType", command.CommandType.ToString() },
                    { "caller", Caller() },
                };

                object handle = InstrumentationHost.Begin(parent.Request, info);
                // When Begin gives no handle, nothing is marked active and the finalizer sees null
                // state, so the call runs unrecorded.
                if (handle == null) return;
                parent.AddChild();
                // Set only after Begin succeeded, so a failure earlier in Prefix cannot leave the
                // thread marked busy.
                _active = __instance;
                __state = new DbCall { Request = parent.Request, Handle = handle };
            }
            catch
            {
                __state = null;
            }
        }

        public static void Finalizer(Exception __exception, DbCall __state)
        {
            if (__state == null) return;
            // Cleared before End so the marker is released even if End throws.
            _active = null;
            try
            {
                Dictionary<string, object> end = new Dictionary<string, object> { { "endTicks", DateTime.UtcNow.Ticks } };
                // The exception is recorded as type name and message, e.g. "SqlException: Timeout
                // expired"; the finalizer returns nothing, so the exception itself still
                // propagates to the caller.
                if (__exception != null) end["exception"] = __exception.GetType().Name + ": " + __exception.Message;
                InstrumentationHost.End(__state.Request, __state.Handle, end);
            }
            catch
            {
            }
        }

        /// <summary>The first application method on the stack, as "Type.Method".</summary>
        private static string Caller()
        {
            // Skipping two frames leaves out Caller and Prefix; frames are walked upward until one
            // belongs to an application assembly, and the result is null when none does, e.g. a
            // command run purely from framework code.
            foreach (StackFrame frame in new StackTrace(2, false).GetFrames() ?? new StackFrame[0])
            {
                // A patched method runs as Harmony's replacement; its original is the one named.
                MethodBase method = Harmony.GetOriginalMethodFromStackframe(frame) ?? frame.GetMethod();
                // A nested type's '+' is turned into '.', so Outer+Inner.Run is reported as
                // Outer.Inner.Run.
                if (method != null && method.DeclaringType != null && MethodPatches.IsApplicationAssembly(method.DeclaringType.Assembly))
                    return (method.DeclaringType.FullName ?? string.Empty).Replace('+', '.') + "." + method.Name;
            }
            return null;
        }
    }
}
