/*
 * Builds an InstrumentationConfig by starting from the property defaults and overriding them from
 * a "key = value" file, one line at a time. The setters are private, so Load is the only way to
 * change a value. A value that fails to parse keeps the current value, so a bad line never wipes
 * out a default or an earlier valid line. List keys always replace the whole list, and when a key
 * repeats, the last line that parses wins.
 */
namespace Renbera.Agent.Instrumentation
{
    using System;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Static instrumentation configuration, read from a "key = value" file. Empty lines
    /// and lines starting with '#' are ignored. A missing file keeps the defaults.
    ///
    /// File format:
    ///   enabled = true
    ///   obfuscateSql = true
    ///   codeFlowPatterns = *Controller.*;*Service.*;*Repository.*
    ///   codeFlowBaseTypes = System.Web.UI.Page;System.Web.Mvc.Controller;System.Web.Http.ApiController;Microsoft.AspNetCore.Mvc.ControllerBase
    ///   minMethodMs = 5
    ///   maxMethods = 500
    ///   includeAssemblies =
    ///   excludeAssemblies =
    ///   allowWithProfiler = false
    /// </summary>
    public sealed class InstrumentationConfig
    {
        /// <summary>
        /// These initialisers are the values used when the file is missing, the key is absent or
        /// the value does not parse.
        /// </summary>
        public bool Enabled { get; private set; } = true;
        public bool ObfuscateSql { get; private set; } = true;
        public string[] CodeFlowPatterns { get; private set; } = new string[] { "*Controller.*", "*Service.*", "*Repository.*" };
        public string[] CodeFlowBaseTypes { get; private set; } = new string[]
        {
            "System.Web.UI.Page",
            "System.Web.Mvc.Controller",
            "System.Web.Http.ApiController",
            "Microsoft.AspNetCore.Mvc.ControllerBase",
        };
        public int MinMethodMs { get; private set; } = 5;
        public int MaxMethods { get; private set; } = 500;
        public string[] IncludeAssemblies { get; private set; } = new string[0];
        public string[] ExcludeAssemblies { get; private set; } = new string[0];
        public bool AllowWithProfiler { get; private set; }

        /// <summary>
        /// Returns the defaults for a null or empty path or a missing file. Exceptions from
        /// File.ReadAllLines, such as access denied, are not caught here and reach the caller.
        /// </summary>
        public static InstrumentationConfig Load(string path)
        {
            InstrumentationConfig config = new InstrumentationConfig();
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return config;
            }

            string[] lines = File.ReadAllLines(path);
            foreach (string rawLine in lines)
            {
                string line = rawLine.Trim();
                // A line is skipped as a comment only when its trimmed text starts with '#'. A '#'
                // after a value stays part of that value.
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                int separator = line.IndexOf('=');
                // A result of -1 means there is no '=' and 0 means the key is empty, so a line
                // such as "=5" is skipped.
                if (separator <= 0)
                {
                    continue;
                }

                // The key is lowercased, so "MinMethodMs" and "minmethodms" match the same case.
                // The value keeps its case. The split is at the first '=', so a value may itself
                // contain '='.
                string key = line.Substring(0, separator).Trim().ToLowerInvariant();
                string value = line.Substring(separator + 1).Trim();
                switch (key)
                {
                    case "enabled":
                        config.Enabled = ParseBool(value, config.Enabled);
                        break;
                    case "obfuscatesql":
                        config.ObfuscateSql = ParseBool(value, config.ObfuscateSql);
                        break;
                    case "codeflowpatterns":
                        // An empty value such as "codeFlowPatterns =" gives an empty array, which
                        // turns pattern matching off instead of keeping the defaults.
                        config.CodeFlowPatterns = SplitList(value);
                        break;
                    case "codeflowbasetypes":
                        config.CodeFlowBaseTypes = SplitList(value);
                        break;
                    case "minmethodms":
                        config.MinMethodMs = ParseInt(value, config.MinMethodMs);
                        break;
                    case "maxmethods":
                        config.MaxMethods = ParseInt(value, config.MaxMethods);
                        break;
                    case "includeassemblies":
                        config.IncludeAssemblies = SplitList(value);
                        break;
                    case "excludeassemblies":
                        config.ExcludeAssemblies = SplitList(value);
                        break;
                    case "allowwithprofiler":
                        config.AllowWithProfiler = ParseBool(value, config.AllowWithProfiler);
                        break;
                }
            }

            return config;
        }

        /// <summary>
        /// bool.TryParse accepts only "true" or "false", in any case. A value such as "1" or "yes"
        /// falls back.
        /// </summary>
        private static bool ParseBool(string value, bool fallback)
        {
            bool result;
            return bool.TryParse(value, out result) ? result : fallback;
        }

        private static int ParseInt(string value, int fallback)
        {
            int result;
            // Negative and non-integer values fall back, so "-3" keeps the previous value. Zero is
            // accepted: maxMethods = 0 lets no method be patched, and minMethodMs = 0 means no
            // segment is ever discarded as too short.
            return (int.TryParse(value, out result) && result >= 0) ? result : fallback;
        }

        private static string[] SplitList(string value)
        {
            // Both ';' and ',' separate entries, so "a; b,,c" gives ["a", "b", "c"]. The Where
            // step drops entries that held only whitespace.
            return value.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(delegate (string s) { return s.Trim(); })
                .Where(delegate (string s) { return s.Length > 0; })
                .ToArray();
        }
    }
}
