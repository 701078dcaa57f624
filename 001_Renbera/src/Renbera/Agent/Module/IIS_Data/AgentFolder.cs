using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Renbera.Agent.Module.IIS_Data
{
    /// <summary>
    /// Resolves the folder that holds a given file inside the agent package.
    /// Candidates are tried in order: the install directory from the environment, the
    /// registry location written by the installer, the default install locations and
    /// finally the folder of this assembly.
    /// </summary>
    internal static partial class AgentFolder
    {
        public const string RegistryPath = @"SOFTWARE\Renbera";
        public const string RegistryValueName = "ModulesDir";

        /// <summary>
        /// Returns the first candidate folder holding fileName, so the order of Candidates sets
        /// precedence. Returns null when no candidate matches.
        /// </summary>
        public static string Find(string fileName)
        {
            foreach (var dir in Candidates())
            {
                try
                {
                    // Null or empty candidates are skipped. Path.Combine or File.Exists may throw
                    // on a malformed path, and the catch then moves on to the next candidate.
                    if (!string.IsNullOrEmpty(dir) && File.Exists(Path.Combine(dir, fileName)))
                        return dir;
                }
                catch
                {
                    // an unusable candidate is simply not used
                }
            }
            return null;
        }

        private static IEnumerable<string> Candidates()
        {
            var installDir = Environment.GetEnvironmentVariable("RENBERA_INSTALL_DIR");
            if (!string.IsNullOrEmpty(installDir))
            {
                // The Modules subfolder is tried before the install directory itself.
                yield return Path.Combine(installDir, "Modules");
                yield return installDir;
            }

            // Both the 64-bit and the 32-bit registry views are read.
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                var modulesDir = ReadRegistry(view);
                yield return modulesDir;
                // The parent of the registry folder is also tried. Trimming first matters:
                // "C:\A\Modules\" would otherwise give "C:\A\Modules" again instead of "C:\A".
                if (!string.IsNullOrEmpty(modulesDir))
                    yield return Path.GetDirectoryName(modulesDir.TrimEnd('\\'));
            }

            // The default install locations.
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                @"RenbeRa\Monitor\Agent\Modules");
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                @"RenbeRa\Monitor\Agent\Modules");

            string own = null;
            // Any exception here leaves own null, which Find skips.
            try { own = Path.GetDirectoryName(typeof(AgentFolder).Assembly.Location); }
            catch { }
            yield return own;
        }

        private static string ReadRegistry(RegistryView view)
        {
            try
            {
                using (var hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (var key = hive.OpenSubKey(RegistryPath))
                    return key?.GetValue(RegistryValueName) as string;
            }
            catch
            {
                return null;
            }
        }
    }
}
