using System;
using System.IO;

namespace Renbera.Agent.Module.IIS_Data
{
    /// <summary>
    /// Copies DLLs of the agent folder to a private folder before they are loaded, so the live
    /// files stay unlocked and the agent can be updated while web applications run.
    /// </summary>
    internal static class ShadowCopy
    {
        /// <summary>
        /// Returns the folder holding the copies of fileNames from folder, or null when no copy
        /// was made (the caller then loads the originals). The copies go to
        /// %TEMP%\RenbeRa\subFolder\stamp, where the stamp is the newest write time of the files,
        /// so an updated set gets a new folder and an unchanged one is reused.
        /// </summary>
        public static string Prepare(string folder, string subFolder, string[] fileNames, Action<string> log)
        {
            try
            {
                long stamp = 0;
                foreach (string name in fileNames)
                    stamp = Math.Max(stamp, File.GetLastWriteTimeUtc(Path.Combine(folder, name)).Ticks);

                string target = Path.Combine(Path.GetTempPath(), "RenbeRa", subFolder, stamp.ToString());
                Directory.CreateDirectory(target);
                foreach (string name in fileNames)
                {
                    string source = Path.Combine(folder, name);
                    string copy = Path.Combine(target, name);
                    // A copy of the same size is one made earlier (maybe loaded by another
                    // process): it is left as it is.
                    if (!File.Exists(copy) || new FileInfo(copy).Length != new FileInfo(source).Length)
                        File.Copy(source, copy, true);
                }
                return target;
            }
            catch (Exception ex)
            {
                log?.Invoke("Renbera V2 module: shadow copy of " + subFolder + " failed, loading in place - " + ex.Message);
                return null;
            }
        }
    }
}
