/*
 * Wraps HttpWebRequest's GetResponse, BeginGetResponse and EndGetResponse with Harmony hooks so
 * that each outbound HTTP call made while a traced request is current is recorded as a child span.
 * Synchronous calls carry their HttpCall in Harmony's __state from prefix to postfix and
 * finalizer. Asynchronous calls park it in a shared, locked Pending map between the Begin
 * finalizer and the End hooks. Begin opens the span through InstrumentationHost.Begin, Read
 * captures the response status, and Complete sends end time, status and exception text; all three
 * swallow their own exceptions.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;

namespace Renbera.Agent.Instrumentation
{
    /// <summary>
    /// Keys on object identity, so the Pending map matches the exact request instance even if its
    /// type overrides Equals or GetHashCode.
    /// </summary>
    internal sealed class ReferenceComparer : IEqualityComparer<object>
    {
        public static readonly ReferenceComparer Instance = new ReferenceComparer();
        public bool Equals(object x, object y) { return ReferenceEquals(x, y); }
        public int GetHashCode(object obj) { return RuntimeHelpers.GetHashCode(obj); }
    }

    internal static class HttpPatches
    {
        public static void TryPatch(Assembly asm, Harmony harmony)
        {
            // When called with any other assembly, it returns without patching.
            if (asm != typeof(HttpWebRequest).Assembly) return;

            // Type.EmptyTypes selects the parameterless overload, and DeclaredOnly ignores members
            // inherited from WebRequest.
            Patch(harmony, typeof(HttpWebRequest).GetMethod("GetResponse", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null), "SyncPrefix", "SyncPostfix", "SyncFinalizer");
            Patch(harmony, typeof(HttpWebRequest).GetMethod("BeginGetResponse", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly), "BeginPrefix", null, "BeginFinalizer");
            Patch(harmony, typeof(HttpWebRequest).GetMethod("EndGetResponse", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly), null, "EndPostfix", "EndFinalizer");
            // The module's own outbound HTTP listener steps aside for what is recorded here.
            InstrumentationHost.MarkCovered(InstrumentationHost.KindHttp);
        }

        private static void Patch(Harmony harmony, MethodInfo method, string prefix, string postfix, string finalizer)
        {
            // A method lookup that returned null is skipped without a log line.
            if (method == null) return;
            try
            {
                // Failures are logged per method, so one failed patch does not stop the others
                // from being attempted.
                InstrumentationHost.Patch(harmony, method, Handler(prefix), Handler(postfix), Handler(finalizer));
                InstrumentationHost.Log("RenbeRa instrumentation patched System.Net.HttpWebRequest." + method.Name);
            }
            catch (Exception exception)
            {
                InstrumentationHost.Log("RenbeRa instrumentation could not patch System.Net.HttpWebRequest." + method.Name + ": " + exception.Message);
            }
        }

        private static HarmonyMethod Handler(string name)
        {
            // Names resolve to public methods of HttpCallPatch; a null name installs no hook of
            // that kind.
            return name == null ? null : new HarmonyMethod(typeof(HttpCallPatch).GetMethod(name));
        }
    }

    /// <summary>
    /// StatusCode stays 0 until a response is read, and Complete leaves out both status fields
    /// while it is 0.
    /// </summary>
    internal sealed class HttpCall
    {
        public object Request;
        public object Handle;
        public int StatusCode;
        public string Status;
    }

    internal static class HttpCallPatch
    {
        /// <summary>
        /// Once 1000 async calls are parked, the whole map is cleared before the next one is added,
        /// so the cleared calls never receive an end record.
        /// </summary>
        private const int MaxPending = 1000;
        private static readonly Dictionary<object, HttpCall> Pending = new Dictionary<object, HttpCall>(ReferenceComparer.Instance);

        /// <summary>
        /// A null state means no span was opened, and the postfix and finalizer then do nothing.
        /// </summary>
        public static void SyncPrefix(HttpWebRequest __instance, out HttpCall __state)
        {
            __state = Begin(__instance);
        }

        public static void SyncPostfix(WebResponse __result, HttpCall __state) { Read(__result, __state); }
        public static void SyncFinalizer(Exception __exception, HttpCall __state) { Complete(__state, __exception); }
        public static void BeginPrefix(HttpWebRequest __instance, out HttpCall __state)
        {
            __state = Begin(__instance);
        }

        /// <summary>
        /// If BeginGetResponse threw, the span is closed at once; otherwise it waits, keyed by
        /// request, for EndGetResponse.
        /// </summary>
        public static void BeginFinalizer(HttpWebRequest __instance, Exception __exception, HttpCall __state)
        {
            if (__state == null) return;
            if (__exception != null) Complete(__state, __exception);
            else lock (Pending) { if (Pending.Count >= MaxPending) Pending.Clear(); Pending[__instance] = __state; }
        }

        public static void EndPostfix(HttpWebRequest __instance, WebResponse __result)
        {
            // This only looks the call up; EndFinalizer removes it afterwards.
            HttpCall call; lock (Pending) Pending.TryGetValue(__instance, out call);
            Read(__result, call);
        }

        public static void EndFinalizer(HttpWebRequest __instance, Exception __exception)
        {
            HttpCall call;
            // Removing under the lock makes each parked call complete once; requests never parked
            // return here.
            lock (Pending) { if (!Pending.TryGetValue(__instance, out call)) return; Pending.Remove(__instance); }
            Complete(call, __exception);
        }

        private static HttpCall Begin(HttpWebRequest request)
        {
            try
            {
                // With no current trace parent, no span is opened.
                TraceNode parent = TraceContext.Resolve(InstrumentationHost.CurrentRequest);
                if (parent == null) return null;
                var start = new Dictionary<string, object>
                {
                    { "kind", InstrumentationHost.KindHttp }, { "id", Guid.NewGuid().ToString("N") }, { "parentId", parent.SegmentId },
                    { "startTicks", DateTime.UtcNow.Ticks }, { "url", request.RequestUri != null ? request.RequestUri.ToString() : string.Empty }, { "method", request.Method ?? string.Empty },
                };
                object handle = InstrumentationHost.Begin(parent.Request, start);
                // If the host declines the span, the parent's child count is left unchanged.
                if (handle == null) return null;
                parent.AddChild();
                return new HttpCall { Request = parent.Request, Handle = handle };
            }
            catch { return null; }
        }

        private static void Read(WebResponse response, HttpCall call)
        {
            try
            {
                HttpWebResponse http = response as HttpWebResponse;
                if (call == null || http == null) return;
                // For example, a 404 response stores StatusCode 404 and Status "NotFound".
                call.StatusCode = (int)http.StatusCode; call.Status = http.StatusCode.ToString();
            }
            catch { }
        }

        private static void Complete(HttpCall call, Exception exception)
        {
            if (call == null) return;
            try
            {
                var webException = exception as WebException;
                // A WebException can carry the error response, such as a 500, so failed calls
                // still record their status.
                if (webException != null) Read(webException.Response, call);
                var end = new Dictionary<string, object> { { "endTicks", DateTime.UtcNow.Ticks } };
                if (call.StatusCode != 0) { end["statusCode"] = call.StatusCode; end["status"] = call.Status; }
                // Recorded as the exception's type name, a colon and its message.
                if (exception != null) end["exception"] = exception.GetType().Name + ": " + exception.Message;
                InstrumentationHost.End(call.Request, call.Handle, end);
            }
            catch { }
        }
    }
}
