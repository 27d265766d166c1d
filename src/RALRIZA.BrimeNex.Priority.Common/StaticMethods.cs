using System;
using System.Data;
using System.Text;

namespace RALRIZA.BrimeNex.Priority.Common
{
    public static class StaticMethods
    {
        public static string GetString(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// The column's value as T; the default where the column is missing or DBNull.
        /// </summary>
        public static T setValue<T>(DataRow row, string column, T defaultValue)
        {
            if (!row.Table.Columns.Contains(column) || row.IsNull(column))
            {
                return defaultValue;
            }

            return (T)Convert.ChangeType(row[column], typeof(T));
        }
    }
}
