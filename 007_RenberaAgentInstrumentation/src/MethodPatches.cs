/*
 * TryPatch filters out framework and library assemblies, then lists the assembly's types. It
 * selects methods two ways: every method of a class that derives from a configured base type, or
 * the public methods whose names match a code-flow pattern. Methods that reference
 * caller-sensitive APIs are dropped. Each remaining candidate gets Prefix and Finalizer, plus
 * AsyncPostfix when it returns a Task, until the process-wide MaxMethods cap is reached. At run
 * time, Prefix begins a segment and makes a child TraceNode current, and Finalizer restores the
 * parent node. The segment ends in Finalizer, or in a task continuation for async methods, through
 * Complete. Init must run before TryPatch.
 */
namespace Renbera.Agent.Instrumentation
{
    using HarmonyLib;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;

    /// <summary>
    /// Project method call flow: controllers, services and repositories become timed
    /// segments nested under the current trace node, so the call tree shows which method
    /// issued each SQL query or HTTP OUT request.
    ///
    /// Only methods declared in assemblies that are not part of the framework, agent or
    /// library stack are patched. Methods that call caller-sensitive runtime APIs
    /// (Type.GetType, Assembly.GetCallingAssembly, MethodBase.GetCurrentMethod ...)
    /// are left unpatched.
    /// </summary>
    internal static class MethodPatches
    {
        /// <summary>
        /// Assembly name prefixes that are never application code.
        /// </summary>
        private static readonly string[] ExcludedPrefixes = new string[]
        {
            "System",
            "Microsoft",
            "mscorlib",
            "netstandard",
            "Windows",
            "WindowsBase",
            "Presentation",
            "0Harmony",
            "Mono",
            "MonoMod",
            "Renbera.Agent",
            "Newtonsoft",
            "EntityFramework",
            "Oracle",
            "MySql",
            "MySqlConnector",
            "Npgsql",
            "Dapper",
            "Owin",
            "Antlr",
            "WebGrease",
            "log4net",
            "NLog",
            "Serilog",
            "Castle",
            "Autofac",
            "Ninject",
            "Unity",
            "AutoMapper",
            "FluentValidation",
            "Swashbuckle",
            "Elmah",
            "StackExchange",
            "Google.",
            "Grpc.",
            "AWSSDK",
            "Azure",
            "BouncyCastle",
            "K4os",
            "ZstdSharp",
            "Pipelines.Sockets",
            "Datadog",
            "App_global",
            "Anonymously Hosted",
        };

        /// <summary>
        /// These names are skipped for every type, whatever the method's signature.
        /// </summary>
        private static readonly HashSet<string> SkippedMethodNames = new HashSet<string>
        {
            "ToString", "Equals", "GetHashCode", "GetType", "Dispose", "Finalize",
        };

        private static Regex[] _patterns = new Regex[0];
        private static HashSet<string> _baseTypes = new HashSet<string>();
        private static string[] _includeAssemblies = new string[0];
        /// <summary>
        /// Holds only the built-in list until Init appends the configured exclusions.
        /// </summary>
        private static string[] _excludedPrefixes = ExcludedPrefixes;
        /// <summary>
        /// Stays 0 until Init runs, so TryPatch patches nothing before Init, because PatchedCount
        /// &gt;= 0 is already true.
        /// </summary>
        private static int _maxMethods;

        /// <summary>
        /// One counter for the whole process, shared across assemblies and checked against
        /// _maxMethods.
        /// </summary>
        public static int PatchedCount { get; private set; }

        public static void Init(InstrumentationConfig config)
        {
            _patterns = config.CodeFlowPatterns.Select(delegate (string p)
            {
                // Only '*' acts as a wildcard. For example, "*Service.*" escapes to
                // "\*Service\.\*" and becomes the regex "^.*Service\..*$". Any '?' or '.' in the
                // pattern stays literal.
                string escaped = Regex.Escape(p).Replace("\\*", ".*");
                return new Regex("^" + escaped + "$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }).ToArray();
            // Base types compare with Type.FullName, exact and case-sensitive.
            _baseTypes = new HashSet<string>(config.CodeFlowBaseTypes, StringComparer.Ordinal);
            _maxMethods = config.MaxMethods;
            _includeAssemblies = config.IncludeAssemblies;
            // When the include list is non-empty it overrides these exclusions entirely. See
            // IsApplicationAssembly.
            _excludedPrefixes = ExcludedPrefixes.Concat(config.ExcludeAssemblies).ToArray();
        }

        public static void TryPatch(Assembly asm, Harmony harmony)
        {
            // Stops early when no selection rule is configured, when the cap is already reached,
            // or when the assembly is not application code.
            if ((_patterns.Length == 0 && _baseTypes.Count == 0) || PatchedCount >= _maxMethods || !IsApplicationAssembly(asm))
            {
                return;
            }

            Type[] types;
            try
            {
                types = asm.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // When some types fail to load, the types that did load are still used.
                types = ex.Types.Where(delegate (Type type) { return type != null; }).ToArray();
            }
            catch
            {
                return;
            }

            HarmonyMethod prefix = new HarmonyMethod(typeof(MethodCallPatch).GetMethod("Prefix"));
            HarmonyMethod finalizer = new HarmonyMethod(typeof(MethodCallPatch).GetMethod("Finalizer"));
            HarmonyMethod asyncPostfix = new HarmonyMethod(typeof(MethodCallPatch).GetMethod("AsyncPostfix"));
            List<MethodInfo> candidates = new List<MethodInfo>();
            int skippedCallerSensitive = 0;

            foreach (Type type in types)
            {
                if (!IsCandidateType(type))
                {
                    continue;
                }
                if (GrpcPatches.IsGrpcClient(type))
                {
                    continue;
                }

                // A class that derives from a configured base type has all its declared methods
                // considered, including non-public ones, and no pattern check. Other classes have
                // only public declared methods considered, and only those matching a pattern.
                // DeclaredOnly keeps inherited methods from being patched again through each
                // derived type.
                bool wholeClass = InheritsFromBaseType(type);
                BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
                if (wholeClass)
                {
                    flags |= BindingFlags.NonPublic;
                }

                foreach (MethodInfo method in type.GetMethods(flags))
                {
                    if (!IsCandidateMethod(method) || (!wholeClass && !Matches(type, method)))
                    {
                        continue;
                    }

                    if (CallsCallerSensitiveApi(method))
                    {
                        // Methods calling caller-sensitive APIs are left unpatched.
                        skippedCallerSensitive++;
                    }
                    else
                    {
                        candidates.Add(method);
                    }
                }
            }

            if (skippedCallerSensitive > 0)
            {
                InstrumentationHost.Log(
                    "RenbeRa instrumentation code flow: " + skippedCallerSensitive
                    + " methods in " + asm.GetName().Name
                    + " left unpatched, they call caller-sensitive APIs (Type.GetType, GetCallingAssembly, GetCurrentMethod ...)");
            }

            if (candidates.Count == 0)
            {
                return;
            }

            // Count the candidates for which inlining could be disabled.
            int inliningDisabled = candidates.Count(InliningControl.TryDisable);

            int methodCount = 0;
            foreach (MethodInfo method in candidates)
            {
                // The cap is checked for each method, so an assembly can be partly patched. Later
                // assemblies return at the early check without logging.
                if (PatchedCount >= _maxMethods)
                {
                    InstrumentationHost.Log("RenbeRa instrumentation reached maxMethods=" + _maxMethods + ", remaining methods are not patched");
                    break;
                }

                try
                {
                    // Only methods returning Task or Task<T> get the async postfix. Other
                    // awaitables, such as ValueTask, are timed only until they return.
                    InstrumentationHost.Patch(harmony, method, prefix, ReturnsTask(method) ? asyncPostfix : null, finalizer);
                    PatchedCount++;
                    methodCount++;
                }
                catch (Exception ex)
                {
                    // A failed patch is logged and does not count toward PatchedCount.
                    InstrumentationHost.Log("RenbeRa instrumentation could not patch " + method.DeclaringType?.FullName + "." + method.Name + ": " + ex.Message);
                }
            }

            InstrumentationHost.Log(
                "RenbeRa instrumentation code flow: " + methodCount + " methods in " + asm.GetName().Name
                + (InliningControl.Available ? ", inlining disabled for " + inliningDisabled : ", inlining control not available"));
        }

        internal static bool ReturnsTask(MethodInfo method)
        {
            return typeof(Task).IsAssignableFrom(method.ReturnType);
        }

        internal static bool IsApplicationAssembly(Assembly asm)
        {
            try
            {
                // Dynamic assemblies, assemblies loaded without a file location and assemblies in
                // the GAC are never treated as application code.
                if (asm.IsDynamic || string.IsNullOrEmpty(asm.Location))
                {
                    return false;
                }

                if (asm.GlobalAssemblyCache)
                {
                    return false;
                }

                string name = asm.GetName().Name ?? string.Empty;
                // A non-empty include list decides alone, so an assembly it names is accepted even
                // if an exclusion prefix matches it.
                if (_includeAssemblies.Length > 0)
                {
                    return _includeAssemblies.Any(delegate (string p) { return name.StartsWith(p, StringComparison.OrdinalIgnoreCase); });
                }

                // This is a case-insensitive prefix test. For example, "Systematic.Billing" is
                // excluded by "System" and "UnityApp" by "Unity".
                return !_excludedPrefixes.Any(delegate (string p) { return name.StartsWith(p, StringComparison.OrdinalIgnoreCase); });
            }
            catch
            {
                return false;
            }
        }

        private static bool IsCandidateType(Type type)
        {
            // Accepts non-generic classes, including nested ones. It rejects structs, interfaces,
            // compiler-generated types, types whose names contain '<' and types in the "ASP"
            // namespace.
            return type.IsClass
                && !type.IsGenericTypeDefinition
                && !type.ContainsGenericParameters
                && type.Name.IndexOf('<') < 0
                && !type.IsDefined(typeof(CompilerGeneratedAttribute), false)
                && type.Namespace != "ASP";
        }

        private static bool InheritsFromBaseType(Type type)
        {
            if (_baseTypes.Count == 0)
            {
                return false;
            }

            try
            {
                // The walk starts at the base type, so a class named in the list is not itself
                // matched, only classes derived from it.
                for (Type baseType = type.BaseType; baseType != null && baseType != typeof(object); baseType = baseType.BaseType)
                {
                    if (baseType.FullName != null && _baseTypes.Contains(baseType.FullName))
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        private static bool IsCandidateMethod(MethodInfo method)
        {
            // IsSpecialName drops property and event accessors and operators. Generic definitions
            // are dropped because they cannot be patched without concrete type arguments.
            if (method.IsAbstract
                || method.IsGenericMethodDefinition
                || method.ContainsGenericParameters
                || method.IsSpecialName
                || method.Name.IndexOf('<') >= 0
                || SkippedMethodNames.Contains(method.Name))
            {
                return false;
            }

            // Native, internal-call and P/Invoke methods have no IL body to patch.
            if ((method.GetMethodImplementationFlags() & (MethodImplAttributes.Native | MethodImplAttributes.InternalCall)) != 0
                || (method.Attributes & MethodAttributes.PinvokeImpl) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True when the method body directly calls a caller-sensitive core-library API;
        /// such methods are left unpatched.
        /// </summary>
        private static bool CallsCallerSensitiveApi(MethodInfo method)
        {
            // Only references in this method's own body are seen. APIs reached through methods it
            // calls are not checked. A body that cannot be read counts toward the skipped-methods
            // log.
            try
            {
                // Every instruction whose operand is a method is checked, whether it is a call or
                // a method-token load.
                foreach (System.Collections.Generic.KeyValuePair<System.Reflection.Emit.OpCode, object> instruction in PatchProcessor.ReadMethodBody(method))
                {
                    MethodBase callee = instruction.Value as MethodBase;
                    if (callee != null && IsCallerSensitive(callee))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch
            {
                // Unreadable IL: be conservative.
                return true;
            }
        }

        private static bool IsCallerSensitive(MethodBase callee)
        {
            Type declaringType = callee.DeclaringType;
            if (declaringType == null)
            {
                return false;
            }

            string name = callee.Name;
            if (declaringType == typeof(Type))
            {
                // Only the overloads that take a type name string count. Object.GetType is
                // declared on Object, so it never reaches this branch.
                return name == "GetType" && FirstParameterIsString(callee);
            }

            if (declaringType == typeof(Assembly))
            {
                // Every overload of Assembly.Load and LoadWithPartialName counts, whatever its
                // parameters.
                return name == "GetCallingAssembly"
                    || name == "Load" || name == "LoadWithPartialName";
            }

            if (declaringType == typeof(MethodBase))
            {
                return name == "GetCurrentMethod";
            }

            if (declaringType == typeof(Activator))
            {
                // Only the overloads whose first parameter is a string count, such as a type or
                // assembly name. The Type-based overloads are not caller-sensitive.
                return (name == "CreateInstance" || name == "CreateInstanceFrom")
                    && FirstParameterIsString(callee);
            }

            // Stack-trace based caller identification.
            return declaringType == typeof(System.Diagnostics.StackTrace)
                || declaringType == typeof(System.Diagnostics.StackFrame);
        }

        private static bool FirstParameterIsString(MethodBase method)
        {
            ParameterInfo[] parameters = method.GetParameters();
            return parameters.Length > 0 && parameters[0].ParameterType == typeof(string);
        }

        private static bool Matches(Type type, MethodInfo method)
        {
            // The type is tested under both its short and full name. For example, "*Service.*"
            // matches "OrderService.Get" as well as "Shop.Orders.OrderService.Get". A nested
            // "Outer+Inner" is rewritten as "Outer.Inner".
            string shortName = type.Name + "." + method.Name;
            string fullName = (type.FullName ?? type.Name).Replace('+', '.') + "." + method.Name;
            foreach (Regex pattern in _patterns)
            {
                if (pattern.IsMatch(shortName) || pattern.IsMatch(fullName))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Per-call state that Prefix hands to AsyncPostfix and Finalizer through Harmony's __state
    /// parameter.
    /// </summary>
    internal sealed class MethodCall
    {
        public object Request;
        public object Handle;
        public TraceNode Node;
        public TraceNode Previous;
        public long StartTicks;
        /// <summary>
        /// Set once a task continuation owns the call to Complete, so Finalizer does not end the
        /// segment a second time.
        /// </summary>
        public bool Async;
    }

    internal static class MethodCallPatch
    {
        /// <summary>
        /// A null __state means nothing was started, and the other two patches then return at once.
        /// </summary>
        public static void Prefix(MethodBase __originalMethod, out MethodCall __state)
        {
            __state = null;
            try
            {
                TraceNode parent = TraceContext.Resolve(InstrumentationHost.CurrentRequest);
                if (parent == null)
                {
                    return;
                }

                string segmentId = Guid.NewGuid().ToString("N");
                long start = DateTime.UtcNow.Ticks;
                Type declaringType = __originalMethod.DeclaringType;
                Dictionary<string, object> info = new Dictionary<string, object>
                {
                    { "kind", InstrumentationHost.KindMethod },
                    { "id", segmentId },
                    { "parentId", parent.SegmentId },
                    { "startTicks", start },
                    { "method", ((declaringType == null ? null : declaringType.FullName) ?? string.Empty).Replace('+', '.') + "." + __originalMethod.Name },
                };

                // Nothing is pushed or counted when the host declines the segment or its delegate
                // fails.
                object handle = InstrumentationHost.Begin(parent.Request, info);
                if (handle == null)
                {
                    return;
                }

                // Marks the parent as having a child so Complete does not discard it as empty.
                parent.AddChild();
                TraceNode node = new TraceNode(parent.Request, segmentId, parent);
                // The new node stays current only until Finalizer restores Previous. For an async
                // method that is its first return, not task completion.
                TraceContext.Current = node;
                __state = new MethodCall
                {
                    Request = parent.Request,
                    Handle = handle,
                    Node = node,
                    Previous = parent,
                    StartTicks = start,
                };
            }
            catch
            {
                __state = null;
            }
        }

        public static void AsyncPostfix(object __result, MethodCall __state)
        {
            if (__state == null)
            {
                return;
            }

            try
            {
                Task task = __result as Task;
                if (task == null)
                {
                    return;
                }

                // The segment ends when the task completes, not when it is first returned.
                __state.Async = true;
                // With ExecuteSynchronously, a task that is already complete runs Complete right
                // away on this thread, before Finalizer, which then skips because Async is true. A
                // cancelled task is not IsFaulted, so it ends with no exception.
                task.ContinueWith(
                    delegate (Task completed) { Complete(__state, completed.IsFaulted ? completed.Exception?.GetBaseException() : null); },
                    TaskContinuationOptions.ExecuteSynchronously);
            }
            catch
            {
                // If the continuation could not be attached, Async is cleared so Finalizer ends
                // the segment at return.
                __state.Async = false;
            }
        }

        public static void Finalizer(Exception __exception, MethodCall __state)
        {
            if (__state == null)
            {
                return;
            }

            try
            {
                // This runs on both normal return and exception, so the parent becomes current
                // again before the segment is ended.
                TraceContext.Current = __state.Previous;
            }
            catch
            {
            }

            // Finalizer ends the segment for synchronous methods and for any exception that
            // escapes the call. For async methods that returned normally, the continuation ends it
            // instead.
            if (!__state.Async || __exception != null)
            {
                Complete(__state, __exception);
            }
        }

        private static void Complete(MethodCall call, Exception exception)
        {
            try
            {
                long end = DateTime.UtcNow.Ticks;
                Dictionary<string, object> result = new Dictionary<string, object>
                {
                    { "endTicks", end },
                };
                if (exception != null)
                {
                    // Failed calls are always reported and never discarded.
                    result["exception"] = exception.GetType().Name + ": " + exception.Message;
                }
                else if (call.Node.Children == 0 && TimeSpan.FromTicks(end - call.StartTicks).TotalMilliseconds < InstrumentationHost.Config.MinMethodMs)
                {
                    // A childless segment shorter than MinMethodMs is marked for discard. For
                    // example, with MinMethodMs = 5, a 3 ms call with no SQL or child method is
                    // dropped, while the same call with one query is kept.
                    result["discard"] = true;
                }

                InstrumentationHost.End(call.Request, call.Handle, result);
            }
            catch
            {
            }
        }
    }
}
