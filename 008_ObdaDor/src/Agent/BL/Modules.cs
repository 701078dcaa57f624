/*
 * Loads plugin modules from a "Modules" folder next to the running assembly and caches one
 * instance for each module name and server platform. GetModule first reads the cache. On a miss or
 * a forced reload, it takes a per-key lock, checks the cache again, and confines the DLL path to
 * that folder. It then loads the assembly, picks an IBasicModule type, instantiates it and caches
 * it with the assembly version. Any failure is logged and yields null.
 */
using System;
using System.IO;
using System.Reflection;
using ObdaDor.Utils;
using ObdaDor.Utils.Cache;
using ObdaDor.Agent.BO;
namespace ObdaDor.Agent.BL
{
    internal class Modules
    {
        private static Modules instance;
        private FileDependency direcotryFileDependency;
        private const string MODULES_DIRECTORY = "Modules";
        
        internal static Modules Instance
        {
            get
            {
                if (instance == null)
                    instance = new Modules();
                return instance;
            }
        }

        private readonly string pathDirectory;

        private Modules()
        {
            pathDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), MODULES_DIRECTORY);
        }

        internal ModuleInfo GetModule(string moduleName, IServer server)
        {
            return GetModule(moduleName, false, server);
        }

        internal ModuleInfo GetModule(string moduleName, bool reload, IServer server)
        {
            Object o;
            string platform = server.PlatformType.ToString();
            // Module "Disk" on platform P gives "Modules_Disk_P", so each platform keeps its own
            // cached instance.
            string key = "Modules_" + moduleName + "_" + platform;
            ModuleInfo info = null;
            try
            {
                if (!reload && ObdaDorCache.Instance.TryGetValue(key, out o))
                {
                    info = o as ModuleInfo;
                }
                else
                {
                    lock (ObdaDorCache.Instance.GetSyncObject(key))
                    {
                        // Callers that waited on the lock reuse the instance the first caller
                        // loaded instead of loading it again; a reload skips this.
                        if (!reload && ObdaDorCache.Instance.TryGetValue(key, out o))
                        {
                            info = o as ModuleInfo;
                            return info;
                        }

                        // The trailing separator keeps a sibling folder such as "ModulesX" from
                        // passing the prefix test, and names like "..\x" resolve outside and
                        // throw.
                        string baseDirectory = Path.GetFullPath(pathDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                        string moduleFile = Path.GetFullPath(Path.Combine(pathDirectory, moduleName + ".dll"));
                        if (!moduleFile.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
                            throw new ArgumentException("Module path is outside the modules directory.", "moduleName");

                        Assembly assembly = Assembly.LoadFrom(moduleFile);

                        Type[] types = assembly.GetTypes();
                        Type typeToUse = null;
                        // A type named exactly after the platform wins and ends the loop;
                        // otherwise the first IBasicModule type seen is kept. Interfaces are
                        // matched by name only.
                        foreach (Type t in types)
                        {
                            if (t.Name == platform && t.GetInterface("IBasicModule") != null)
                            {
                                typeToUse = t;
                                break;
                            }
                            else if (typeToUse == null && t.GetInterface("IBasicModule") != null)
                                typeToUse = t;
                        }

                        // With no matching type nothing is cached and null is returned.
                        if (typeToUse != null)
                        {
                            ObdaDor.Agent.Module.Basic.IBasicModule mod = (ObdaDor.Agent.Module.Basic.IBasicModule)assembly.CreateInstance(typeToUse.FullName);
                            Version v = assembly.GetName().Version;
                            info = new ModuleInfo(mod, v);
                            ObdaDorCache.Instance.Insert(key, info, 604800d, true, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The path-check exception lands here too, so callers only ever see null.
                Logger.WriteError("ObdaDor.Agent.Logic.Modules", 0, "Error on loading module " + moduleName, ex);
            }

            return info;
        }
    }
}
