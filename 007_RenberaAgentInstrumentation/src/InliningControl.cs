namespace Renbera.Agent.Instrumentation
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Keeps the JIT from inlining patched methods into their callers. It uses
    /// PlatformTriple.TryDisableInlining from MonoMod.Core, which it finds by reflection
    /// in the assembly that ships Harmony. If that API is not available, patching goes on
    /// without inlining control.
    /// </summary>
    internal static class InliningControl
    {
        /// <summary>
        /// Resolved once per process; null means the reflection lookup failed and every later call
        /// reports false without retrying.
        /// </summary>
        private static readonly Func<MethodBase, bool> _disable = Create();

        /// <summary>True when MonoMod.Core's inlining control is available.</summary>
        public static bool Available
        {
            get { return _disable != null; }
        }

        public static bool TryDisable(MethodBase method)
        {
            try
            {
                // Any exception from the reflected call counts as "not disabled" so patching still
                // goes ahead.
                return _disable != null && _disable(method);
            }
            catch
            {
                return false;
            }
        }

        private static Func<MethodBase, bool> Create()
        {
            try
            {
                // throwOnError false: a Harmony build without MonoMod.Core yields null here
                // instead of an exception.
                Type platformTriple = typeof(HarmonyLib.Harmony).Assembly.GetType(
                    "MonoMod.Core.Platforms.PlatformTriple",
                    throwOnError: false);
                // The flags include Instance so the lookup does not depend on how the property is
                // declared; GetValue with a null target only works if the property is static.
                object triple = platformTriple?
                    .GetProperty("Current", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Instance)?
                    .GetValue(null, null);
                MethodInfo disable = platformTriple?.GetMethod(
                    "TryDisableInlining",
                    BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Instance,
                    null,
                    new Type[] { typeof(MethodBase) },
                    null);

                // The bool return check keeps the cast in the delegate from failing on every call.
                if (triple == null || disable == null || disable.ReturnType != typeof(bool))
                {
                    return null;
                }

                // The delegate captures the triple read once here, so later changes to Current are
                // not seen.
                return delegate (MethodBase method) { return (bool)disable.Invoke(triple, new object[] { method }); };
            }
            catch
            {
                return null;
            }
        }
    }
}
