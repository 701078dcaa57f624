/*
 * Subscribes one observer to DiagnosticListener.AllListeners without a compile-time reference to
 * DiagnosticSource. TrySubscribe tries at once; if the assembly is not loaded yet, it hooks
 * AppDomain.AssemblyLoad and retries when that assembly arrives, then unhooks. Subscribe holds a
 * lock and a flag so that the direct call and the load handler together subscribe only once. The
 * ListenerObserver reads each listener's Name by reflection, attaches the matching provider
 * observer and raises the provider's flag.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Renbera.Agent.Module.IIS_Data
{
    /// <summary>
    /// Attaches the SQL, Oracle and MySQL observers to the data providers' DiagnosticListeners.
    /// DiagnosticListener is reached by reflection, so this assembly needs no reference to
    /// System.Diagnostics.DiagnosticSource; when the application has not loaded it yet, the
    /// subscription waits for it to load. Each flag tells the matching ETW listener to step aside.
    /// </summary>
    internal static class ReflectionDiagnosticSubscriber
    {
        private const string DiagnosticSourceAssembly = "System.Diagnostics.DiagnosticSource";

        internal static bool SqlClientDiagnosticsActive;
        internal static bool OracleDiagnosticsActive;
        internal static bool MySqlDiagnosticsActive;

        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Guarded by SyncRoot; once true, every later Subscribe returns true without subscribing
        /// again.
        /// </summary>
        private static bool subscribed;

        internal static void TrySubscribe()
        {
            try
            {
                // False means the assembly is not loaded or the AllListeners property was not
                // found; the load handler then retries on every later assembly load.
                if (!Subscribe())
                    AppDomain.CurrentDomain.AssemblyLoad += OnAssemblyLoad;
            }
            catch (Exception ex)
            {
                AimModule.WriteToEventLog("Renbera module DiagnosticListener subscription failed " + ex.Message);
            }
        }

        private static void OnAssemblyLoad(object sender, AssemblyLoadEventArgs e)
        {
            try
            {
                // If Subscribe still fails, the handler stays attached and tries again on the next
                // load of a same-named assembly.
                if (e.LoadedAssembly.GetName().Name == DiagnosticSourceAssembly && Subscribe())
                    AppDomain.CurrentDomain.AssemblyLoad -= OnAssemblyLoad;
            }
            catch { }
        }

        private static bool Subscribe()
        {
            lock (SyncRoot)
            {
                if (subscribed) return true;
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.GetName().Name != DiagnosticSourceAssembly) continue;
                    // AllListeners is IObservable<DiagnosticListener>, which is also an
                    // IObservable<object>.
                    var all = assembly.GetType("System.Diagnostics.DiagnosticListener")?
                        .GetProperty("AllListeners", BindingFlags.Public | BindingFlags.Static)?
                        .GetValue(null, null) as IObservable<object>;
                    // The first loaded copy of the assembly decides; other copies are not tried.
                    if (all == null) return false;
                    // AllListeners reports listeners that already exist as well as ones created
                    // later, so a late subscription still sees the SQL and other listeners.
                    all.Subscribe(new ListenerObserver());
                    subscribed = true;
                    return true;
                }
                return false;
            }
        }

        private sealed class ListenerObserver : IObserver<object>
        {
            public void OnCompleted() { }
            public void OnError(Exception error) { }

            public void OnNext(object listener)
            {
                try
                {
                    var events = listener as IObservable<KeyValuePair<string, object>>;
                    // The name is read before the null check; a listener without a readable string
                    // Name gets "" and matches no branch below.
                    string name = listener?.GetType().GetProperty("Name")?.GetValue(listener, null) as string ?? string.Empty;
                    if (events == null) return;
                    // SQL needs an exact name, while Oracle and MySQL match by a case-insensitive
                    // prefix, e.g. "MySqlConnector" takes the MySQL branch.
                    if (name == "SqlClientDiagnosticListener")
                    {
                        events.Subscribe(new SqlDiagnosticObserver());
                        // These flags are set after subscribing and are not reset anywhere in this
                        // class.
                        SqlClientDiagnosticsActive = true;
                    }
                    else if (name.StartsWith("Oracle", StringComparison.OrdinalIgnoreCase))
                    {
                        events.Subscribe(new OracleDiagnosticObserver());
                        OracleDiagnosticsActive = true;
                    }
                    else if (name.StartsWith("MySql", StringComparison.OrdinalIgnoreCase))
                    {
                        events.Subscribe(new MySqlDiagnosticObserver());
                        MySqlDiagnosticsActive = true;
                    }
                }
                catch { }
            }
        }
    }
}
