namespace Renbera.Agent.Instrumentation
{
    using HarmonyLib;
    using System;
    using System.Reflection;

    /// <summary>
    /// Seeds the ambient trace node with the host's request when a page or MVC handler starts,
    /// so code that later runs without the host's request at hand (continuations after
    /// ConfigureAwait(false), work on other threads) still parents its segments under it.
    /// </summary>
    internal static class ContextSeedPatches
    {
        /// <summary>Assembly name, handler type and the entry method that is seeded.</summary>
        private static readonly string[][] Entries = new string[][]
        {
            new string[] { "System.Web", "System.Web.UI.Page", "ProcessRequest" },
            new string[] { "System.Web.Mvc", "System.Web.Mvc.MvcHandler", "BeginProcessRequest" },
            new string[] { "System.Web.Mvc", "System.Web.Mvc.MvcHandler", "ProcessRequest" },
        };

        public static void TryPatch(Assembly asm, Harmony harmony)
        {
            string name = asm.GetName().Name;
            foreach (string[] entry in Entries)
            {
                if (entry[0] != name) continue;
                Type type = asm.GetType(entry[1], false);
                if (type == null) continue;
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name != entry[2] || method.IsAbstract) continue;
                    try
                    {
                        InstrumentationHost.Patch(harmony, method,
                            new HarmonyMethod(typeof(ContextSeedPatches).GetMethod("Prefix", BindingFlags.Static | BindingFlags.NonPublic)), null,
                            new HarmonyMethod(typeof(ContextSeedPatches).GetMethod("Finalizer", BindingFlags.Static | BindingFlags.NonPublic)));
                    }
                    catch (Exception ex)
                    {
                        InstrumentationHost.Log("RenbeRa instrumentation could not patch " + entry[1] + "." + method.Name + ": " + ex.Message);
                    }
                }
            }
        }

        /// <summary>The state is the node to restore; the root of the request becomes current.</summary>
        private static void Prefix(out TraceNode __state)
        {
            __state = null;
            try
            {
                __state = TraceContext.Current;
                object request = InstrumentationHost.CurrentRequest == null ? null : InstrumentationHost.CurrentRequest();
                if (request != null && (__state == null || __state.Request != request))
                    TraceContext.Current = new TraceNode(request, null, null);
            }
            catch
            {
            }
        }

        private static void Finalizer(TraceNode __state)
        {
            try
            {
                TraceContext.Current = __state;
            }
            catch
            {
            }
        }
    }
}
