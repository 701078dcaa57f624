/*
 * Measures WCF service operations by wrapping the dispatcher's operation invocation with Harmony
 * hooks. TryPatch resolves the reflected members once, then installs a prefix and a finalizer on
 * InvokeBegin and a finalizer on InvokeEnd. The prefix finds the request, first through the host
 * callback and then through the HttpApplication behind the request context, opens a child segment
 * and makes it TraceContext.Current. The begin finalizer restores the previous node and either
 * ends the segment or parks it in _pending, keyed on the OperationContext. The end finalizer uses
 * the ambient OperationContext to finish a parked call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Renbera.Agent.Instrumentation
{
    // Traces WCF operations by patching the dispatcher's InvokeBegin and InvokeEnd. The
    // request an operation belongs to comes from the host, or, when the host has none, from
    // the HttpContext items of the HttpApplication reached through the operation's request
    // context.
    internal static class WcfPatches
    {
        /// <summary>
        /// Key under which HostedRequest looks up the request in HttpContext.Items.
        /// </summary>
        private const string RequestItemsKey = "Current";
        /// <summary>
        /// Maximum number of message characters kept as the request body; longer text is cut and
        /// marked as truncated.
        /// </summary>
        private const int MaxBodyChars = 1024 * 1024;
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Asynchronous calls waiting for InvokeEnd, keyed by OperationContext; the hooks run on
        /// many threads, so every access locks this dictionary.
        /// </summary>
        private static readonly Dictionary<object, WcfCall> _pending = new Dictionary<object, WcfCall>();
        /// <summary>
        /// Per request-context type, the field chain found by PathToHttpApplication; null results
        /// are cached too, so a failed search is not repeated.
        /// </summary>
        private static readonly Dictionary<Type, FieldInfo[]> _appPaths = new Dictionary<Type, FieldInfo[]>();
        private static FieldInfo _rpcOperationContext, _rpcRequestContext, _rpcRequest, _rpcError;
        private static FieldInfo _opName, _opSynchronous;
        private static PropertyInfo _currentOperationContext, _requestContext;

        public static void TryPatch(Assembly asm, HarmonyLib.Harmony harmony)
        {
            // Any assembly other than System.ServiceModel returns at once.
            if (asm.GetName().Name != "System.ServiceModel") return;
            try
            {
                var ocType = asm.GetType("System.ServiceModel.OperationContext", false);
                _currentOperationContext = ocType?.GetProperty("Current", BindingFlags.Public | BindingFlags.Static);
                _requestContext = ocType?.GetProperty("RequestContext", BindingFlags.Public | BindingFlags.Instance);
                var runtimeType = asm.GetType("System.ServiceModel.Dispatcher.DispatchOperationRuntime", false);
                var rpcType = asm.GetType("System.ServiceModel.Dispatcher.MessageRpc", false);
                var beginMethod = runtimeType?.GetMethod("InvokeBegin", AnyInstance);
                var endMethod = runtimeType?.GetMethod("InvokeEnd", AnyInstance);
                if (beginMethod == null || rpcType == null)
                {
                    InstrumentationHost.Log("RenbeRa instrumentation: WCF dispatcher not found, WCF operations are not traced");
                    return;
                }
                _rpcOperationContext = rpcType.GetField("OperationContext", AnyInstance);
                _rpcRequestContext = rpcType.GetField("RequestContext", AnyInstance);
                _rpcRequest = rpcType.GetField("Request", AnyInstance);
                _rpcError = rpcType.GetField("Error", AnyInstance);
                _opName = runtimeType.GetField("name", AnyInstance);
                _opSynchronous = runtimeType.GetField("isSynchronous", AnyInstance);
                // BeginPrefix reads these two fields without null checks, so patching stops if
                // either is missing; the other fields are optional and read with null-conditional
                // access.
                if (_rpcOperationContext == null || _rpcRequestContext == null)
                {
                    InstrumentationHost.Log("RenbeRa instrumentation: WCF MessageRpc has an unknown layout, WCF operations are not traced");
                    return;
                }
                InstrumentationHost.Patch(harmony, beginMethod, Hook("BeginPrefix"), null, Hook("BeginFinalizer"));
                // InvokeEnd completes an asynchronous operation left pending by BeginFinalizer.
                if (endMethod != null) InstrumentationHost.Patch(harmony, endMethod, null, null, Hook("EndFinalizer"));
            }
            catch (Exception ex) { InstrumentationHost.Log("RenbeRa instrumentation could not patch the WCF dispatcher: " + ex.Message); }
        }

        /// <summary>
        /// Harmony fills hook parameters such as __instance, __args, __state and __exception by
        /// name, so the hook methods must keep those parameter names.
        /// </summary>
        private static HarmonyLib.HarmonyMethod Hook(string name)
        {
            return new HarmonyLib.HarmonyMethod(typeof(WcfPatches).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic));
        }

        // Runs before DispatchOperationRuntime.InvokeBegin.
        private static void BeginPrefix(object __instance, object[] __args, out WcfCall __state)
        {
            // A null state makes BeginFinalizer do nothing, so an early return or a failure here
            // leaves the operation running untraced.
            __state = null;
            try
            {
                var rpc = __args[0];
                // An rpc that already carries an error is not traced.
                if (rpc == null || _rpcError?.GetValue(rpc) != null) return;
                var operationContext = _rpcOperationContext.GetValue(rpc);
                // The operation is treated as synchronous unless isSynchronous exists and holds
                // false: a missing field gives true, and a stored false gives false.
                var synchronous = !(_opSynchronous?.GetValue(__instance) is bool b) || b;
                // Example: a name of "GetOrder" and a contract of "IOrders" give
                // "IOrders.GetOrder"; a missing name gives "Operation".
                __state = Open(_rpcRequestContext.GetValue(rpc), operationContext, WithContract(_opName?.GetValue(__instance) as string ?? "Operation", operationContext), RequestBody(rpc), synchronous);
            }
            catch { __state = null; }
        }

        private static WcfCall Open(object requestContext, object operationContext, string operation, string body, bool synchronous)
        {
            object request = null;
            try { request = InstrumentationHost.CurrentRequest?.Invoke(); } catch { }
            if (request == null) request = HostedRequest(requestContext);
            if (request == null) return null;

            var node = TraceContext.Current;
            // The ambient node becomes the parent only if it belongs to the same request;
            // otherwise a fresh root node for the request is used, while Previous still records
            // the original node for restoring.
            var parent = node != null && node.Request == request ? node : new TraceNode(request, null, null);
            var id = Guid.NewGuid().ToString("N");
            var meta = new System.Collections.Generic.Dictionary<string, object>
            {
                ["kind"] = InstrumentationHost.KindMethod, ["id"] = id, ["parentId"] = parent.SegmentId,
                ["startTicks"] = DateTime.UtcNow.Ticks, ["method"] = "WCF " + operation
            };
            if (body != null) meta["requestBody"] = body;

            // AddChild and the context switch happen only after Begin returns a handle, so a
            // refused segment leaves the parent and the ambient node untouched.
            var handle = InstrumentationHost.Begin(request, meta);
            if (handle == null) return null;
            parent.AddChild();
            // Calls traced while the operation runs nest under this segment's id.
            TraceContext.Current = new TraceNode(request, id, parent);
            return new WcfCall { Request = request, Handle = handle, Previous = node, OperationContext = operationContext, Synchronous = synchronous };
        }

        // Restores the previous node and completes the operation, or leaves a successful
        // asynchronous one pending until InvokeEnd.
        private static void BeginFinalizer(Exception __exception, WcfCall __state)
        {
            if (__state == null) return;
            // The previous node is restored before deciding whether to complete, so the
            // operation's node does not stay ambient even while the call is pending.
            try { TraceContext.Current = __state.Previous; } catch { }
            // The segment is completed now if the call is synchronous, if InvokeBegin threw, or if
            // there is no operation context to key on. Only a successful asynchronous call that
            // has a context is parked; an asynchronous call that threw ends at once with the
            // error.
            if (!(!__state.Synchronous && __exception == null) || __state.OperationContext == null)
            {
                Complete(__state, __exception);
                return;
            }
            lock (_pending)
            {
                // Once more than 10000 calls are pending, all of them are dropped unfinished
                // before this one is added; a second entry for the same context overwrites the
                // first.
                if (_pending.Count > 10000) _pending.Clear();
                _pending[__state.OperationContext] = __state;
            }
        }

        private static void EndFinalizer(Exception __exception)
        {
            try
            {
                // The pending call is found through the static OperationContext.Current; when it
                // is null or has no entry, nothing is recorded.
                var operationContext = _currentOperationContext?.GetValue(null, null);
                if (operationContext == null) return;
                WcfCall call;
                lock (_pending)
                {
                    // Lookup and removal share one lock, so an entry is completed by at most one
                    // caller.
                    if (!_pending.TryGetValue(operationContext, out call)) return;
                    _pending.Remove(operationContext);
                }
                Complete(call, __exception);
            }
            catch { }
        }

        private static void Complete(WcfCall call, Exception exception)
        {
            try
            {
                var meta = new System.Collections.Generic.Dictionary<string, object> { ["endTicks"] = DateTime.UtcNow.Ticks };
                if (exception != null)
                {
                    // Example: an InvalidOperationException with message "boom" gives
                    // "InvalidOperationException: boom", stored under both keys.
                    var text = ExceptionName(exception) + ": " + exception.Message;
                    meta["exception"] = text;
                    meta["requestError"] = text;
                }
                InstrumentationHost.End(call.Request, call.Handle, meta);
            }
            catch { }
        }

        private static string WithContract(string operation, object operationContext)
        {
            try
            {
                // The name is prefixed with EndpointDispatcher.ContractName when it can be read
                // and is non-empty; otherwise the bare operation name is returned.
                var dispatcher = operationContext?.GetType().GetProperty("EndpointDispatcher")?.GetValue(operationContext, null);
                var contract = dispatcher?.GetType().GetProperty("ContractName")?.GetValue(dispatcher, null) as string;
                if (!string.IsNullOrEmpty(contract)) return contract + "." + operation;
            }
            catch { }
            return operation;
        }

        private static string RequestBody(object rpc)
        {
            try
            {
                // The body is the ToString text of the MessageRpc's Request field; empty text
                // returns null, so no requestBody entry is added.
                var message = _rpcRequest?.GetValue(rpc)?.ToString();
                if (string.IsNullOrEmpty(message)) return null;
                // Example: a 2,000,000-character message keeps its first 1,048,576 characters and
                // gets the truncation marker.
                return message.Length <= MaxBodyChars ? message : message.Substring(0, MaxBodyChars) + "... [truncated]";
            }
            catch { return null; }
        }

        private static string ExceptionName(Exception exception)
        {
            var type = exception.GetType();
            if (!type.IsGenericType) return type.Name;
            var arguments = type.GetGenericArguments();
            // A generic exception shows only its first type argument: FaultException`1 over
            // OrderFault becomes "FaultException<OrderFault>".
            return type.Name.Substring(0, type.Name.IndexOf('`')) + "<" + (arguments.Length != 0 ? arguments[0].Name : string.Empty) + ">";
        }

        // The request stored in the HttpContext items of the HttpApplication reached from
        // the request context.
        private static object HostedRequest(object requestContext)
        {
            if (requestContext == null) return null;
            try
            {
                FieldInfo[] path;
                var type = requestContext.GetType();
                // The chain is searched under the lock using the values of the first instance
                // seen, then reused for every later instance of that type.
                lock (_appPaths) { if (!_appPaths.TryGetValue(type, out path)) _appPaths[type] = path = PathToHttpApplication(requestContext, 3); }
                if (path == null) return null;
                object current = requestContext;
                foreach (var field in path)
                {
                    // Any null link in the chain means no application is reachable.
                    current = field.GetValue(current);
                    if (current == null) return null;
                }
                var context = current.GetType().GetProperty("Context")?.GetValue(current, null);
                var items = context?.GetType().GetProperty("Items")?.GetValue(context, null) as IDictionary;
                return items?[RequestItemsKey];
            }
            catch { return null; }
        }

        // The field chain from a request context to the HttpApplication standing behind it.
        private static FieldInfo[] PathToHttpApplication(object obj, int depth)
        {
            var fields = AllFields(obj.GetType());
            foreach (var f in fields) if (f.FieldType.FullName == "System.Web.HttpApplication") return new[] { f };
            if (depth <= 1) return null;
            foreach (var f in fields)
            {
                var t = f.FieldType;
                // Value types, strings and types from other assemblies are not descended into.
                if (t.IsValueType || t == typeof(string) || !t.Assembly.GetName().Name.StartsWith("System.ServiceModel", StringComparison.Ordinal)) continue;
                object value;
                try { value = f.GetValue(obj); } catch { continue; }
                if (value == null) continue;
                var inner = PathToHttpApplication(value, depth - 1);
                if (inner == null) continue;
                var path = new FieldInfo[inner.Length + 1];
                path[0] = f;
                Array.Copy(inner, 0, path, 1, inner.Length);
                return path;
            }
            return null;
        }

        private static List<FieldInfo> AllFields(Type type)
        {
            var all = new List<FieldInfo>();
            // Fields are collected per declared type up the base chain, because GetFields on a
            // derived type does not return private fields declared in its bases.
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                all.AddRange(t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            return all;
        }

        // The open handle of a traced operation, the node to restore, and the operation
        // context a pending entry is keyed on.
        internal sealed class WcfCall
        {
            public object Request;
            public object Handle;
            /// <summary>
            /// May be null or belong to another request; BeginFinalizer restores it as it is.
            /// </summary>
            public TraceNode Previous;
            public object OperationContext;
            public bool Synchronous;
        }
    }
}
