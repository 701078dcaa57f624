// Stand-in for System.Management (Windows WMI) on Linux, where Mono's assembly throws
// NotImplementedException: the types and members this project calls. Queries in root\CIMV2 of
// this machine are answered by Cimv2 (Cimv2.cs); another host is unreachable, as a Windows host
// without WMI access would be.
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// Imitates the WMI client types on top of Cimv2. ManagementObjectSearcher.Get connects its
    /// scope if it is not connected yet, parses a WQL SELECT with optional AND-joined comparisons,
    /// and keeps the Cimv2.Instances that meet every comparison. Each ManagementObject holds a
    /// case-insensitive copy of its properties and an optional callback that InvokeMethod runs.
    /// </summary>
    public enum ImpersonationLevel
    {
        Default,
        Anonymous,
        Identify,
        Impersonate,
        Delegate
    }

    public class ConnectionOptions
    {
        public ImpersonationLevel Impersonation { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public TimeSpan Timeout { get; set; }
    }

    public class EnumerationOptions
    {
        public TimeSpan Timeout { get; set; }
    }

    public class InvokeMethodOptions
    {
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    /// <summary>A WMI namespace on a host, path \\host\root\CIMV2.</summary>
    public class ManagementScope
    {
        private readonly string path;

        public ManagementScope(string path, ConnectionOptions options)
        {
            this.path = path;
            Options = options;
        }

        public ConnectionOptions Options { get; private set; }

        public bool IsConnected { get; private set; }

        public void Connect()
        {
            // Options are never read, so Username and Password go unused; the real class refuses
            // credentials on a local connection and uses them on a remote one.
            Match match = Regex.Match(path ?? string.Empty, @"^(?:\\\\([^\\]+)\\)?(.+)$");
            if (!match.Success || !string.Equals(match.Groups[2].Value, @"root\CIMV2", StringComparison.OrdinalIgnoreCase))
                throw new ManagementException("Invalid namespace");
            if (match.Groups[1].Success && !Cimv2.IsThisMachine(match.Groups[1].Value))
                throw new Runtime.InteropServices.COMException("The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)", unchecked((int)0x800706BA));
            IsConnected = true;
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; set; }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex Select = new Regex(@"^\s*SELECT\s+.+?\s+FROM\s+(\w+)(?:\s+WHERE\s+(.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Condition = new Regex(@"^\s*(\w+)\s*(<>|!=|>=|<=|=|>|<)\s*(?:'([^']*)'|""([^""]*)""|(\S+))\s*$");
        private readonly ManagementScope scope;
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query, EnumerationOptions options)
        {
            this.scope = scope;
            this.query = query;
        }

        /// <summary>The instances of the queried class that meet the WHERE conditions (joined by AND).</summary>
        public ManagementObjectCollection Get()
        {
            if (!scope.IsConnected)
                scope.Connect();
            Match match = Select.Match(query.QueryString ?? string.Empty);
            if (!match.Success)
                throw new ManagementException("Invalid query");
            List<Match> conditions = new List<Match>();
            if (match.Groups[2].Success)
                foreach (string part in Regex.Split(match.Groups[2].Value, @"\s+AND\s+", RegexOptions.IgnoreCase))
                {
                    Match condition = Condition.Match(part);
                    if (!condition.Success)
                        throw new ManagementException("Invalid query");
                    conditions.Add(condition);
                }

            // The selected property list is ignored and every property of the class comes back,
            // whereas WMI returns only the properties named in the query.
            List<ManagementObject> found = new List<ManagementObject>();
            foreach (ManagementObject instance in Cimv2.Instances(match.Groups[1].Value))
                if (conditions.TrueForAll(c => Meets(instance, c)))
                    found.Add(instance);
            return new ManagementObjectCollection(found);
        }

        private static bool Meets(ManagementObject instance, Match condition)
        {
            object value;
            if (!instance.Properties.TryGetValue(condition.Groups[1].Value, out value) || value == null)
                return false;
            string literal = condition.Groups[3].Success ? condition.Groups[3].Value : condition.Groups[4].Success ? condition.Groups[4].Value : condition.Groups[5].Value;
            double left, right;
            int order = double.TryParse(Convert.ToString(value, Globalization.CultureInfo.InvariantCulture), Globalization.NumberStyles.Float, Globalization.CultureInfo.InvariantCulture, out left)
                && double.TryParse(literal, Globalization.NumberStyles.Float, Globalization.CultureInfo.InvariantCulture, out right)
                ? left.CompareTo(right)
                : string.Compare(value.ToString(), literal, StringComparison.OrdinalIgnoreCase);
            switch (condition.Groups[2].Value)
            {
                case "=": return order == 0;
                case "<>":
                case "!=": return order != 0;
                case ">": return order > 0;
                case "<": return order < 0;
                case ">=": return order >= 0;
                default: return order <= 0;
            }
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> instances;

        internal ManagementObjectCollection(List<ManagementObject> instances)
        {
            this.instances = instances;
        }

        public int Count
        {
            get { return instances.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return instances.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementBaseObject
    {
        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            Properties = new Dictionary<string, object>(properties, StringComparer.OrdinalIgnoreCase);
        }

        internal Dictionary<string, object> Properties { get; private set; }

        public object this[string propertyName]
        {
            get
            {
                object value;
                if (!Properties.TryGetValue(propertyName, out value))
                    throw new ManagementException("Not found");
                return value;
            }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        private readonly Func<string, object[], uint> invoke;

        internal ManagementObject(Dictionary<string, object> properties, Func<string, object[], uint> invoke)
            : base(properties)
        {
            this.invoke = invoke;
        }

        /// <summary>Runs a method of the instance; returns its ReturnValue.</summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            if (invoke == null)
                throw new ManagementException("Invalid method");
            return invoke(methodName, args ?? new object[0]);
        }

        /// <summary>Runs a method of the instance; returns the out parameters with ReturnValue.</summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            // inParameters is ignored and an empty argument list is passed, so a Change made
            // through this overload records nothing; the real call hands the in parameters to the
            // method.
            object result = InvokeMethod(methodName, new object[0]);
            return new ManagementBaseObject(new Dictionary<string, object> { { "ReturnValue", result } });
        }
    }

    public static class ManagementDateTimeConverter
    {
        /// <summary>DMTF datetime: yyyymmddHHMMSS.mmmmmmsUUU, UUU the offset from UTC in minutes.</summary>
        public static string ToDmtfDateTime(DateTime date)
        {
            TimeSpan offset = date.Kind == DateTimeKind.Utc ? TimeSpan.Zero : TimeZoneInfo.Local.GetUtcOffset(date);
            return date.ToString("yyyyMMddHHmmss.ffffff", Globalization.CultureInfo.InvariantCulture)
                + (offset < TimeSpan.Zero ? "-" : "+") + ((int)Math.Abs(offset.TotalMinutes)).ToString("000");
        }
    }
}
