using System.Diagnostics;
using System.Reflection;

namespace Renbera.Agent.Module.IIS_Data
{
    /// <summary>
    /// Names the application method that issued a database command: the first frame of the
    /// current stack whose assembly is not the framework, a data provider or this agent.
    /// </summary>
    internal static class StackCaller
    {
        private static readonly string[] SkippedPrefixes =
        {
            "System", "Microsoft", "mscorlib", "Renbera.Agent", "Newtonsoft", "EntityFramework",
            "Oracle", "MySql", "MySqlConnector", "Npgsql", "Dapper", "0Harmony", "App_global"
        };

        /// <summary>"Namespace.Type.Method" of that frame, or null when there is none.</summary>
        internal static string Find()
        {
            try
            {
                foreach (StackFrame frame in new StackTrace(1, false).GetFrames() ?? new StackFrame[0])
                {
                    MethodBase method = frame.GetMethod();
                    if (method?.DeclaringType == null) continue;
                    string assembly = method.DeclaringType.Assembly.GetName().Name;
                    bool skipped = false;
                    foreach (string prefix in SkippedPrefixes)
                        if (assembly.StartsWith(prefix, System.StringComparison.OrdinalIgnoreCase)) { skipped = true; break; }
                    if (!skipped)
                        return method.DeclaringType.FullName + "." + method.Name;
                }
            }
            catch { }
            return null;
        }
    }
}
