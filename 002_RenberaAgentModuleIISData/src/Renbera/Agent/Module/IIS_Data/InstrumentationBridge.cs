namespace Renbera.Agent.Module.IIS_Data
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Web;

    /// <summary>
    /// Starts the optional instrumentation assembly (netfx2\Renbera.Agent.Instrumentation.dll). The bridge calls
    /// back into the record objects of this module through the delegates built here - this assembly never
    /// references the optional one.
    /// </summary>
    internal static class InstrumentationBridge
    {
        private const string SubFolder = "netfx2";
        private const string DllName = "Renbera.Agent.Instrumentation.dll";
        private const string ConfigName = "Renbera.Agent.Instrumentation.ini";
        /// <summary>The Harmony patching library loaded beside the instrumentation assembly.</summary>
        private const string HarmonyDllName = "0Harmony.dll";

        /// <summary>Why the instrumentation is out; null while it runs.</summary>
        public static string OffReason { get; private set; } = "Not started";

        /// <summary>The predicate InstrumentationHost.Start returned; null while it does not run.</summary>
        private static Func<string, bool> covers;

        /// <summary>True when the instrumentation records the given provider itself ("MSSQL", "Http", ...).</summary>
        public static bool Covers(string provider)
        {
            var predicate = covers;
            try { return predicate != null && predicate(provider); }
            catch { return false; }
        }

        public static void TryStart()
        {
            try
            {
                // Null means the optional assembly is absent. The module then records requests
                // without any actions.
                string folder = AgentFolder.Find(SubFolder, DllName);
                if (folder == null)
                {
                    OffReason = SubFolder + "\\" + DllName + " not found in the agent Modules folder";
                    AimModule.WriteToEventLog("Renbera V2 module: " + SubFolder + "\\" + DllName + " not found, capturing requests only");
                    return;
                }

                // Shadow-copy the DLLs; when no copy is made, the originals load in place.
                var log = (Action<string>)AimModule.WriteToEventLog;
                // Harmony is copied together with the bridge assembly so that both resolve from
                // the same folder. A null result means no copy was made.
                string shadow = ShadowCopy.Prepare(folder, SubFolder,
                    new[] { DllName, HarmonyDllName }, log);
                Assembly bridge;
                try
                {
                    bridge = Assembly.LoadFrom(Path.Combine(shadow ?? folder, DllName));
                }
                catch when (shadow != null) // a shadow copied library failed - fall back to the live files
                {
                    bridge = Assembly.LoadFrom(Path.Combine(folder, DllName));
                }
                // The host is looked up by name because this assembly has no compile-time
                // reference to it. A missing type or Start method is reported as an incompatible
                // version.
                Type host = bridge.GetType("Renbera.Agent.Instrumentation.InstrumentationHost");
                MethodInfo start = host?.GetMethod("Start");
                if (start == null)
                {
                    OffReason = DllName + " is not a compatible version";
                    return;
                }

                // Start is expected to take the config path, the current-request, begin and end
                // callbacks, and the log, in that order. The delegates are built from its own
                // parameter types so that they match. Too few parameters end in the outer catch.
                ParameterInfo[] parameters = start.GetParameters();
                object currentRequest = Bind(parameters[1].ParameterType, nameof(CurrentRequest));
                object beginAction = Bind(parameters[2].ParameterType, nameof(BeginAction));
                object endAction = Bind(parameters[3].ParameterType, nameof(EndAction));

                // The config file is read from the live folder, never from the shadow copy.
                object started = start.Invoke(null, new object[] { Path.Combine(folder, ConfigName), currentRequest, beginAction, endAction, log });
                // A null return means the host declined to run. Its InactiveReason, if it has one,
                // becomes the reported reason.
                covers = started as Func<string, bool>;
                OffReason = started != null ? null : host.GetProperty("InactiveReason")?.GetValue(null, null) as string ?? "Not started";
            }
            catch (Exception ex) // broken install or version mismatch must not break the module
            {
                Exception inner = ex.InnerException ?? ex;
                // A missing System.Core file is reported as an absent .NET Framework 3.5 rather
                // than as a raw message.
                OffReason = inner is FileNotFoundException &&
                            inner.Message.IndexOf("System.Core", StringComparison.OrdinalIgnoreCase) >= 0
                    ? ".NET Framework 3.5 is not installed on the server"
                    : "Failed to start: " + inner.Message;
                AimModule.WriteToEventLog("Renbera V2 module: instrumentation not started - " + inner.Message);
            }
        }

        /// <summary>
        /// Looks up a private static method of this class by name. nameof at the call sites keeps
        /// the names in step, but a signature change breaks CreateDelegate.
        /// </summary>
        private static Delegate Bind(Type delegateType, string method) =>
            Delegate.CreateDelegate(delegateType, typeof(InstrumentationBridge).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static));

        /// <summary>The request being served on the current thread.</summary>
        private static object CurrentRequest()
        {
            try
            {
                // The request object is stored in HttpContext.Items under "Current". Any failure
                // to read the context yields null, meaning no request.
                return HttpContext.Current?.Items["Current"] as IISRequestData;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>Callback: adds the described action to the request and hands back the module record object.</summary>
        private static object BeginAction(object request, IDictionary<string, object> info)
        {
            // match the passed request object; a request that has already ended takes no more actions
            var wrapper = request as IISRequestData;
            // A null handle tells the instrumentation that there is nothing to end later.
            if (wrapper == null || wrapper.End) return null;

            // when a request is current on this thread, only that request may receive the action
            var current = CurrentRequest() as IISRequestData;
            if (current != null && !ReferenceEquals(current, wrapper)) return null;

            IScopedAction action;
            // A missing or unknown kind is recorded as a database action.
            switch (Get(info, "kind"))
            {
                case "Method":
                    action = new MethodAction
                    {
                        Id = Get(info, "id"),
                        ParentId = Get(info, "parentId"),
                        Name = Get(info, "method"),
                        StartTime = GetLong(info, "startTicks")
                    };
                    break;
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
                        ParentId = Get(info, "parentId"),
                        Statement = Get(info, "statement"),
                        Instance = Get(info, "database"),
                        DataSource = Get(info, "dataSource"),
                        StartTime = GetLong(info, "startTicks"),
                        Type = DatabaseAction.TypeSql,
                        DbProvider = Get(info, "provider"),
                        CommandType = Get(info, "commandType"),
                        Caller = Get(info, "caller"),
                        Source = "Harmony"
                    };
                    break;

            }

            // If the request refuses the action, the caller gets null and the body is not touched.
            if (!wrapper.AddAction(action)) return null;

            string requestBody = Get(info, "requestBody");
            // Only the first non-null body is kept, and it is stored HTML-encoded.
            if (requestBody != null && string.IsNullOrEmpty(wrapper.Body))
                wrapper.Body = HttpUtility.HtmlEncode(requestBody);
            return action;
        }

        /// <summary>Callback: fills in the completion data described by the patch.</summary>
        private static void EndAction(object request, object handle, IDictionary<string, object> info)
        {
            var wrapper = request as IISRequestData;

            object discardValue;
            // Only a boxed bool true discards. Any other value is treated as a normal completion.
            if (info.TryGetValue("discard", out discardValue) && discardValue is bool && (bool)discardValue)
            {
                // opened as an action but not to be kept - remove it from the request
                wrapper?.RemoveAction(handle as IScopedAction);
                return;
            }

            // If endTicks is missing, the end time is taken as now.
            long end = GetLong(info, "endTicks");
            var exceptionText = Get(info, "exception");

            var database = handle as DatabaseAction;
            if (database != null)
            {
                database.EndTime = end;
                if (exceptionText != null) database.Exception = exceptionText;
                return;
            }

            var method = handle as MethodAction;
            if (method != null)
            {
                method.EndTime = end;
                if (exceptionText != null) method.Exception = exceptionText;

                // a request error reported with the method goes onto the request, unless it already has one
                var requestError = Get(info, "requestError");
                if (requestError != null && wrapper != null && wrapper.Exception == null)
                    wrapper.Exception = new ExceptionObject(requestError);
                return;
            }

            var http = handle as HttpRequestAction;
            if (http != null)
            {
                object statusCode;
                // Only a boxed int is accepted. Other numeric types leave StatusCode and Status
                // unchanged.
                if (info.TryGetValue("statusCode", out statusCode) && statusCode is int)
                {
                    http.StatusCode = (int)statusCode;
                    http.Status = Get(info, "status");
                }
                http.EndTime = end;
                if (exceptionText != null) http.Exception = exceptionText;
            }
        }

        private static string Get(IDictionary<string, object> info, string key)
        {
            object value;
            // Missing keys and non-string values both read as null.
            return info.TryGetValue(key, out value) ? value as string : null;
        }

        private static long GetLong(IDictionary<string, object> info, string key)
        {
            object value;
            // A missing key or a value that is not a boxed long, even a boxed int, gives the
            // current UTC ticks.
            return info.TryGetValue(key, out value) && value is long ? (long)value : DateTime.UtcNow.Ticks;
        }
    }
}
