using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Module.DiagnosticListeners
{
    /// <summary>
    /// Starts the optional instrumentation (Renbera.Agent.Instrumentation.dll beside 0Harmony.dll,
    /// in the agent's Modules\netfx2 or beside this assembly). It calls back into the request
    /// records through the delegates handed to it; this assembly never references it. When it is
    /// absent or does not start, it covers nothing and the observers record everything.
    /// </summary>
    public static class InstrumentationBridge
    {
        private const string DllName = "Renbera.Agent.Instrumentation.dll";
        private const string ConfigName = "Renbera.Agent.Instrumentation.ini";

        private static Func<string, bool> covers;
        private static Func<object[]> currentContext;

        public static void TryStart(Action<string> log)
        {
            try
            {
                string folder = Folder();
                if (folder == null)
                {
                    log(DllName + " not found, capturing requests only");
                    return;
                }

                Type host = Assembly.LoadFrom(Path.Combine(folder, DllName)).GetType("Renbera.Agent.Instrumentation.InstrumentationHost");
                currentContext = (Func<object[]>)host.GetMethod("CurrentContext").CreateDelegate(typeof(Func<object[]>));
                // Start answers null when the instrumentation is disabled or declined to run.
                covers = (Func<string, bool>)host.GetMethod("Start").Invoke(null, new object[]
                {
                    Path.Combine(folder, ConfigName),
                    (Func<object>)(() => BaseDiagnosticListenerObserver.Current.Value),
                    (Func<object, IDictionary<string, object>, object>)BeginAction,
                    (Action<object, object, IDictionary<string, object>>)EndAction,
                    log
                });
            }
            catch (Exception ex)
            {
                log("not started - " + (ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// True when the instrumentation records this provider itself, so an observer skips it.
        /// </summary>
        public static bool Covers(string provider)
        {
            return covers != null && covers(provider);
        }

        /// <summary>
        /// The id of the instrumented segment running here for this request, or null.
        /// </summary>
        public static string CurrentSegmentId(IISRequestData request)
        {
            object[] context = covers != null ? currentContext() : null;
            return context != null && ReferenceEquals(context[0], request) ? context[1] as string : null;
        }

        private static string Folder()
        {
            string installDir = Environment.GetEnvironmentVariable("RENBERA_INSTALL_DIR");
            foreach (string folder in new[]
            {
                string.IsNullOrEmpty(installDir) ? null : Path.Combine(installDir, "Modules", "netfx2"),
                Path.GetDirectoryName(typeof(InstrumentationBridge).Assembly.Location)
            })
            {
                if (!string.IsNullOrEmpty(folder) && File.Exists(Path.Combine(folder, DllName)))
                    return folder;
            }
            return null;
        }

        /// <summary>
        /// Adds the database command or HTTP call the instrumentation describes to its request and
        /// hands back the action as the handle for EndAction. Method segments have no record here.
        /// </summary>
        private static object BeginAction(object request, IDictionary<string, object> info)
        {
            var requestData = request as IISRequestData;
            if (requestData == null || requestData.End)
                return null;

            IScopedAction action;
            switch (Get(info, "kind"))
            {
                case "Method":
                    return null;
                case "Http":
                    action = new HttpRequestAction
                    {
                        Id = Get(info, "id"),
                        ParentId = Get(info, "parentId"),
                        RequestUrl = Get(info, "url"),
                        Method = Get(info, "method"),
                        StartTime = GetLong(info, "startTicks")
                    };
                    break;
                default:
                    action = new DatabaseAction
                    {
                        Id = Get(info, "id"),
                        Statement = Get(info, "statement"),
                        Instance = Get(info, "database"),
                        DataSource = Get(info, "dataSource"),
                        StartTime = GetLong(info, "startTicks"),
                        Type = "sql",
                        DbProvider = Get(info, "provider"),
                        CommandType = Get(info, "commandType")
                    };
                    break;
            }
            requestData.AddAction(action);
            return action;
        }

        private static void EndAction(object request, object handle, IDictionary<string, object> info)
        {
            if (info.TryGetValue("discard", out object discard) && discard is bool && (bool)discard)
            {
                (request as IISRequestData)?.RemoveAction(handle as IScopedAction);
                return;
            }

            if (handle is DatabaseAction database)
            {
                database.EndTime = GetLong(info, "endTicks");
                database.Exception = Get(info, "exception") ?? database.Exception;
            }
            else if (handle is HttpRequestAction http)
            {
                if (info.TryGetValue("statusCode", out object statusCode) && statusCode is int)
                {
                    http.StatusCode = (int)statusCode;
                    http.Status = Get(info, "status");
                }
                http.EndTime = GetLong(info, "endTicks");
                http.Exception = Get(info, "exception") ?? http.Exception;
            }
        }

        private static string Get(IDictionary<string, object> info, string key)
        {
            return info.TryGetValue(key, out object value) ? value as string : null;
        }

        /// <summary>
        /// A missing time is taken as now.
        /// </summary>
        private static long GetLong(IDictionary<string, object> info, string key)
        {
            return info.TryGetValue(key, out object value) && value is long ? (long)value : DateTime.UtcNow.Ticks;
        }
    }
}
