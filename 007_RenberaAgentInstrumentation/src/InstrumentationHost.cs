/*
 * Start loads the config, returns early when instrumentation is disabled or another CLR profiler
 * is detected, stores the host's delegates and creates the Harmony instance. It then sends every
 * loaded assembly, and every assembly loaded later, through Instrument. Instrument passes each
 * assembly once through the patch families in a fixed order, serialised on _sync. The patches
 * report timing through Begin and End, which forward to the host delegates and swallow failures.
 * Covers answers from the providers registered through MarkCovered.
 */
namespace Renbera.Agent.Instrumentation
{
    using HarmonyLib;
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// Static instrumentation through Harmony patches: SQL queries and stored procedures,
    /// project method call flow, WCF and gRPC calls.
    /// </summary>
    /// <remarks>
    /// The host works against delegates supplied at startup, which resolve the current
    /// request and begin and end segments. All public entry points swallow their own exceptions.
    /// </remarks>
    public static class InstrumentationHost
    {
        public const string KindDatabase = "Database";
        public const string KindMethod = "Method";
        public const string KindHttp = "Http";

        /// <summary>
        /// Guards Start and Instrument. The lock is re-entrant, so Instrument can take it while
        /// Start already holds it on the same thread.
        /// </summary>
        private static readonly object _sync = new object();
        private static readonly HashSet<Assembly> _processed = new HashSet<Assembly>();
        private static readonly HashSet<string> _coveredProviders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly KeyValuePair<string, string>[] KnownProfilers = new KeyValuePair<string, string>[]
        {
            new KeyValuePair<string, string>("NewRelic", "New Relic"),
            new KeyValuePair<string, string>("Datadog", "Datadog"),
            new KeyValuePair<string, string>("Dynatrace", "Dynatrace"),
            new KeyValuePair<string, string>("oneagent", "Dynatrace"),
            new KeyValuePair<string, string>("AppDynamics", "AppDynamics"),
            new KeyValuePair<string, string>("Elastic", "Elastic APM"),
            new KeyValuePair<string, string>("OpenTelemetry", "OpenTelemetry"),
            new KeyValuePair<string, string>("Instana", "Instana"),
            new KeyValuePair<string, string>("Stackify", "Stackify"),
            new KeyValuePair<string, string>("Contrast", "Contrast Security"),
            new KeyValuePair<string, string>("SolarWinds", "SolarWinds"),
        };
        private static Harmony _harmony;
        private static bool _started;

        internal static Action<string> Log = delegate (string message) { };
        internal static InstrumentationConfig Config = new InstrumentationConfig();
        internal static Func<object> CurrentRequest;
        internal static Func<object, IDictionary<string, object>, object> BeginAction;
        internal static Action<object, object, IDictionary<string, object>> EndAction;

        /// <summary>Why the instrumentation is not running.</summary>
        public static string InactiveReason { get; private set; }

        /// <summary>
        /// Starts static instrumentation. Returns null when disabled, when another CLR
        /// profiler is attached and this is not allowed, or when starting fails; otherwise
        /// a predicate answering whether this agent instruments the given provider ("Database").
        /// </summary>
        public static Func<string, bool> Start(
            string configPath,
            Func<object> currentRequest,
            Func<object, IDictionary<string, object>, object> beginAction,
            Action<object, object, IDictionary<string, object>> endAction,
            Action<string> log)
        {
            lock (_sync)
            {
                // A repeat call after a successful start returns the same predicate and ignores
                // the new arguments. A call after a start that returned null tries again, since
                // _started is still false.
                if (_started)
                {
                    return Covers;
                }

                // The logger is set before the try block so that config and startup failures are
                // reported through it. A null log keeps the no-op default.
                if (log != null) Log = log;
                try
                {
                    // Config is replaced even when instrumentation turns out to be disabled, so
                    // later readers see the loaded values.
                    Config = InstrumentationConfig.Load(configPath);
                    if (!Config.Enabled)
                    {
                        InactiveReason = "Disabled in Renbera.Agent.Instrumentation.ini";
                        Log("RenbeRa instrumentation disabled in config");
                        return null;
                    }

                    string profiler = ActiveProfiler();
                    if (profiler != null && !Config.AllowWithProfiler)
                    {
                        InactiveReason = "Another monitoring profiler is attached to the process: " + ProfilerProduct(profiler);
                        Log("RenbeRa instrumentation skipped: another CLR profiler is active (" + profiler + ")");
                        return null;
                    }

                    // The delegates are stored only once both checks pass, so a disabled host
                    // leaves Begin and End as no-ops.
                    CurrentRequest = currentRequest;
                    BeginAction = beginAction;
                    EndAction = endAction;
                    _harmony = new Harmony("renbera.instrumentation");
                    // This must run before any Instrument call, because MethodPatches.TryPatch
                    // reads the patterns and the method limit that Init sets.
                    MethodPatches.Init(Config);

                    // The handler is subscribed before the current assemblies are listed, so an
                    // assembly that loads during the loop is not missed. Any duplicate is dropped
                    // by _processed. Handlers raised on other threads block on _sync until Start
                    // returns.
                    AppDomain.CurrentDomain.AssemblyLoad += delegate (object sender, AssemblyLoadEventArgs e)
                    {
                        Instrument(e.LoadedAssembly);
                    };
                    foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        Instrument(loaded);
                    }

                    // _started becomes true only after every assembly already loaded has been
                    // instrumented.
                    _started = true;
                    Log("RenbeRa instrumentation started, providers: " + string.Join(",", CoveredProviders())
                        + ", code flow methods: " + MethodPatches.PatchedCount);
                    return Covers;
                }
                catch (Exception ex)
                {
                    InactiveReason = "Failed to start: " + ex.Message;
                    Log("RenbeRa instrumentation failed to start: " + ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Counts a child under the trace node executing on the current thread and returns
        /// [request, segmentId] of that node, or null when there is no trace.
        /// </summary>
        public static object[] CurrentContext()
        {
            try
            {
                // Returns null when no trace node resolves for the current thread or request.
                TraceNode current = TraceContext.Resolve(CurrentRequest);
                if (current == null)
                {
                    return null;
                }

                // Counting the caller's operation as a child keeps Complete from discarding the
                // enclosing method segment as childless and too short.
                current.AddChild();
                return new object[] { current.Request, current.SegmentId };
            }
            catch
            {
                return null;
            }
        }

        /// <summary>True when this agent instruments the given provider.</summary>
        public static bool Covers(string provider)
        {
            // The set is locked because MarkCovered can run on AssemblyLoad threads while Covers
            // is queried. Provider names compare case-insensitively.
            lock (_coveredProviders)
            {
                return provider != null && _coveredProviders.Contains(provider);
            }
        }

        internal static void MarkCovered(string provider)
        {
            lock (_coveredProviders)
            {
                _coveredProviders.Add(provider);
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, used for the startup log line.
        /// </summary>
        private static string[] CoveredProviders()
        {
            lock (_coveredProviders)
            {
                string[] result = new string[_coveredProviders.Count];
                _coveredProviders.CopyTo(result);
                return result;
            }
        }

        private static void Instrument(Assembly asm)
        {
            // Does nothing until Start has created the Harmony instance.
            if (asm == null || _harmony == null)
            {
                return;
            }

            lock (_sync)
            {
                // HashSet.Add returns false for an assembly already seen, so each assembly is
                // processed at most once, whether it arrives from the event or from the startup
                // scan.
                if (!_processed.Add(asm))
                {
                    return;
                }

                // An exception in one family skips the families after it for this assembly. The
                // assembly stays in _processed and is not retried.
                try
                {
                    DbPatches.TryPatch(asm, _harmony);
                    ContextSeedPatches.TryPatch(asm, _harmony);
                    MethodPatches.TryPatch(asm, _harmony);
                    WcfPatches.TryPatch(asm, _harmony);
                    GrpcPatches.TryPatch(asm, _harmony);
                    HttpPatches.TryPatch(asm, _harmony);
                }
                catch (Exception ex)
                {
                    Log("RenbeRa instrumentation could not patch " + asm.GetName().Name + ": " + ex.Message);
                }
            }
        }

        internal static void Patch(Harmony harmony, MethodBase method, HarmonyMethod prefix = null, HarmonyMethod postfix = null, HarmonyMethod finalizer = null)
        {
            // No transpiler is passed. Every patch family goes through this call.
            harmony.Patch(method, prefix, postfix, null, finalizer);
        }

        private static string ProfilerProduct(string profiler)
        {
            // This is a substring match in table order, and the first hit wins. For example, a
            // path containing "oneagent" reports "Dynatrace". A path with no known key is returned
            // unchanged.
            foreach (KeyValuePair<string, string> known in KnownProfilers)
            {
                if (profiler.IndexOf(known.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return known.Value;
                }
            }
            return profiler;
        }

        private static string ActiveProfiler()
        {
            // COR_ variables configure profilers for .NET Framework and CORECLR_ variables for
            // .NET Core. Profiling counts as enabled only when the flag is exactly "1".
            string[] prefixes = new string[] { "COR", "CORECLR" };
            foreach (string prefix in prefixes)
            {
                if (Environment.GetEnvironmentVariable(prefix + "_ENABLE_PROFILING") == "1")
                {
                    // Returns the first profiler path or id variable that is set. If none is set,
                    // it returns the flag text itself, so the result is never null once the flag
                    // is on.
                    return Environment.GetEnvironmentVariable(prefix + "_PROFILER_PATH")
                        ?? Environment.GetEnvironmentVariable(prefix + "_PROFILER_PATH_64")
                        ?? Environment.GetEnvironmentVariable(prefix + "_PROFILER")
                        ?? prefix + "_ENABLE_PROFILING=1";
                }
            }

            return null;
        }

        internal static object Begin(object request, IDictionary<string, object> info)
        {
            try
            {
                // A null handle means no segment. MethodCallPatch.Prefix then pushes no node.
                return BeginAction == null ? null : BeginAction(request, info);
            }
            catch
            {
                return null;
            }
        }

        internal static void End(object request, object handle, IDictionary<string, object> info)
        {
            try
            {
                if (EndAction != null)
                {
                    EndAction(request, handle, info);
                }
            }
            catch
            {
            }
        }
    }
}
