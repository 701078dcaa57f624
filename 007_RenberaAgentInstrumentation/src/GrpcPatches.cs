/*
 * Finds the gRPC client classes of an application assembly and patches each public instance method
 * they declare with the shared MethodCallPatch prefix and finalizer, plus its async postfix for
 * methods that return a Task, through InstrumentationHost.Patch. IsGrpcClient decides which types
 * qualify by walking the base-type chain. A type with at least one patched method marks "grpc"
 * covered with InstrumentationHost and logs how many methods were patched. A method that fails to
 * patch is logged and skipped, so one failure does not stop the others.
 */
namespace Renbera.Agent.Instrumentation
{
    using HarmonyLib;
    using System;
    using System.Reflection;

    /// <summary>
    /// gRPC calls: the methods of the application's generated gRPC clients (classes derived from
    /// Grpc.Core.ClientBase) become "Method" segments, the way project methods do. Once one is
    /// patched, "grpc" is marked covered, so the outbound HTTP recording skips those calls.
    /// </summary>
    internal static class GrpcPatches
    {
        private const string ClientBase = "Grpc.Core.ClientBase";

        public static void TryPatch(Assembly asm, Harmony harmony)
        {
            if (!MethodPatches.IsApplicationAssembly(asm)) return;
            Type[] types;
            // A partly loadable assembly throws ReflectionTypeLoadException, whose Types array
            // still holds the types that loaded and null for the others; that is why the loop
            // below skips null entries.
            try { types = asm.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { types = ex.Types; }

            HarmonyMethod prefix = new HarmonyMethod(typeof(MethodCallPatch).GetMethod("Prefix"));
            HarmonyMethod finalizer = new HarmonyMethod(typeof(MethodCallPatch).GetMethod("Finalizer"));
            HarmonyMethod asyncPostfix = new HarmonyMethod(typeof(MethodCallPatch).GetMethod("AsyncPostfix"));
            foreach (Type type in types)
            {
                if (type == null || type.IsAbstract || type.ContainsGenericParameters || !IsGrpcClient(type)) continue;
                int patched = 0;
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    // Property accessors and other special-name methods, generic method
                    // definitions and abstract methods are left out; DeclaredOnly keeps the
                    // methods inherited from ClientBase out.
                    if (method.IsSpecialName || method.IsGenericMethodDefinition || method.IsAbstract) continue;
                    try
                    {
                        // The async postfix is passed only when ReturnsTask is true; otherwise the
                        // postfix slot is null.
                        InstrumentationHost.Patch(harmony, method, prefix, MethodPatches.ReturnsTask(method) ? asyncPostfix : null, finalizer);
                        patched++;
                    }
                    catch (Exception ex)
                    {
                        InstrumentationHost.Log("RenbeRa instrumentation could not patch gRPC client " + type.FullName + "." + method.Name + ": " + ex.Message);
                    }
                }
                if (patched > 0)
                {
                    InstrumentationHost.MarkCovered("grpc");
                    InstrumentationHost.Log("RenbeRa instrumentation gRPC client " + type.FullName + ": " + patched + " methods");
                }
            }
        }

        /// <summary>True for a class derived from Grpc.Core.ClientBase or ClientBase&lt;T&gt;.</summary>
        internal static bool IsGrpcClient(Type type)
        {
            // Any exception while walking the base types, such as a base type that cannot be
            // loaded, makes the type count as not a client.
            try
            {
                for (Type baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
                {
                    // The FullName of a constructed generic base includes its type arguments, so
                    // the definition's name (ClientBase`1) is used instead; StartsWith then
                    // matches both ClientBase and ClientBase`1.
                    string name = baseType.IsGenericType ? baseType.GetGenericTypeDefinition().FullName : baseType.FullName;
                    if (name != null && name.StartsWith(ClientBase, StringComparison.Ordinal)) return true;
                }
            }
            catch
            {
            }
            return false;
        }
    }
}
