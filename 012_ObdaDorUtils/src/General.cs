using System;
using System.Globalization;

namespace ObdaDor.Utils
{
    public static class General
    {
        /// <summary>
        /// The date format that the modules' SQL and their saved state use.
        /// </summary>
        public const string DB_DATE_FORMAT = "yyyy-MM-dd HH:mm:ss.fff";

        public static DateTime ParseDateTime(string value)
        {
            // The invariant culture makes parsing independent of the machine's regional settings.
            return DateTime.Parse(value, CultureInfo.InvariantCulture);
        }

        public static DateTime ParseDateTimeDB(string value)
        {
            DateTime result;
            // The exact format is tried first; other text falls back to a general invariant parse,
            // which throws FormatException if that fails too.
            if (DateTime.TryParseExact(value, DB_DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                return result;
            return DateTime.Parse(value, CultureInfo.InvariantCulture);
        }

        public static string ParseDateTimeDB(DateTime value)
        {
            return value.ToString(DB_DATE_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Splits "DOMAIN\user" or "user@domain"; a plain user name is a local account (".").
        /// </summary>
        public static void ParserDomainFromUser(string fullUser, out string domain, out string user)
        {
            // "DOMAIN\name" gives DOMAIN and name; "name@domain" gives domain and name; null gives
            // "." and an empty user. A backslash wins when both appear.
            domain = ".";
            user = fullUser ?? string.Empty;
            int slash = user.IndexOf('\\');
            int at = user.IndexOf('@');
            if (slash >= 0)
            {
                domain = user.Substring(0, slash);
                user = user.Substring(slash + 1);
            }
            else if (at >= 0)
            {
                domain = user.Substring(at + 1);
                user = user.Substring(0, at);
            }
        }
    }
}
