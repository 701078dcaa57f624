using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Renbera.Agent.Module.IIS_Data
{
    /// <summary>
    /// Locates files that belong to this Renbera installation by walking a few
    /// candidate root folders in order: an environment variable, the registry,
    /// the default install path and finally the folder of this assembly.
    /// </summary>
    static partial class AgentFolder
    {
        // RegistryPath and RegistryValueName are declared in 001's part of this class.
        public const string RegistryPath32 = @"SOFTWARE\Wow6432Node\Renbera";

        /// <summary>
        /// Returns the first existing directory that contains subFolder\fileName,
        /// or null if there is none.
        /// </summary>
        public static string Find(string subFolder, string fileName)
        {
            // Candidates are yielded lazily, so later roots (registry, assembly location) are only
            // read if earlier ones fail to contain the file.
            foreach (var root in RootCandidates())
            {
                try
                {
                    // Registry lookups and the assembly folder can yield null; skipping them here
                    // keeps Path.Combine from throwing.
                    if (string.IsNullOrEmpty(root)) continue;
                    var dir = Path.Combine(root, subFolder);
                    if (File.Exists(Path.Combine(dir, fileName))) return dir;
                }
                catch { /* skip invalid paths */ }
            }
            return null;
        }

        /// <summary>
        /// Yields the candidate root folders, in order of preference.
        /// </summary>
        private static IEnumerable<string> RootCandidates()
        {
            var devDir = Environment.GetEnvironmentVariable("RENBERA_INSTALL_DIR");
            // The environment variable points at the install root, so "Modules" is appended;
            // registry values are used as they stand.
            if (!string.IsNullOrEmpty(devDir)) yield return Path.Combine(devDir, "Modules");

            // The native key is tried before the Wow6432Node key, so a 64-bit registration wins
            // when both exist.
            foreach (var regPath in new[] { RegistryPath, RegistryPath32 })
            {
                yield return ReadRegistry(regPath);
            }

            // Default install path, in case the registry value is missing.
            foreach (var pf in new[] { "ProgramFiles(x86)", "ProgramFiles" })
            {
                var path = Environment.GetEnvironmentVariable(pf);
                if (!string.IsNullOrEmpty(path)) yield return Path.Combine(path, @"RenbeRa\Monitor\Agent\Modules");
            }

            // Last resort: wherever this assembly itself is on disk.
            string ownDir = null;
            // Location can be empty for assemblies loaded from bytes; any failure leaves ownDir
            // null, which Find skips.
            try { ownDir = Path.GetDirectoryName(typeof(AgentFolder).Assembly.Location); }
            catch { }
            yield return ownDir;
        }

        private static string ReadRegistry(string path)
        {
            try
            {
                // A missing key gives null; a value of any type other than string also gives null
                // through the "as" cast.
                using (var key = Registry.LocalMachine.OpenSubKey(path))
                    return key == null ? null : key.GetValue(RegistryValueName) as string;
            }
            catch { return null; }
        }
    }
}
