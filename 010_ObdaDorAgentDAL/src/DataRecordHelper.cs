using System;
using System.Data;
using System.Globalization;
using System.Text;

namespace ObdaDor.Agent.DAL
{
    /// <summary>
    /// Reads a column of a data record by name. A NULL value gives null, zero, false or
    /// DateTime.MinValue; a column that the record does not hold throws.
    /// </summary>
    public static class DataRecordHelper
    {
        public static int GetInt32(IDataRecord record, string column)
        {
            return GetInt32(record, column, 0);
        }

        public static int GetInt32(IDataRecord record, string column, int defaultValue)
        {
            object value = record[column];
            return value == null || value is DBNull ? defaultValue : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public static string GetString(IDataRecord record, string column)
        {
            object value = record[column];
            return value == null || value is DBNull ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static bool GetBoolean(IDataRecord record, string column)
        {
            object value = record[column];
            if (value == null || value is DBNull)
                return false;
            string text = value as string;
            if (text != null)
                return text == "1" || text.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
            return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        public static DateTime GetDateTime(IDataRecord record, string column)
        {
            object value = record[column];
            if (value == null || value is DBNull)
                return DateTime.MinValue;
            if (value is DateTime)
                return (DateTime)value;
            return DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A binary column as "0x" and upper-case hex, the form SQL Server's CONVERT style 1 reads
        /// back.
        /// </summary>
        public static string GetByteArrayToString(DataRow row, string column)
        {
            byte[] value = row[column] as byte[];
            if (value == null)
                return string.Empty;
            StringBuilder sb = new StringBuilder("0x", 2 + value.Length * 2);
            foreach (byte b in value)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }
    }
}
