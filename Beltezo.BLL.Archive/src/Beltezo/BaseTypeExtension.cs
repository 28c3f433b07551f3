using System;
using System.Data;
using System.Globalization;

namespace Beltezo
{
    /// <summary>
    /// Conversion and null tests on database, XML and control values, shared by the server and the client.
    /// </summary>
    public static class BaseTypeExtension
    {
        /// <summary>
        /// Converts a value to T. Null, DBNull, empty text and text that does not convert give
        /// default(T); a string result is never null.
        /// </summary>
        public static T To<T>(this object value)
        {
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(string)) return (T)(object)(value == null || value == DBNull.Value ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture));
            if (value.IsNull()) return default(T);
            if (value is T same) return same;
            try
            {
                if (type.IsEnum) return (T)Enum.Parse(type, value.ToString(), true);
                if (type == typeof(DateTime) && value is string text)
                    return (T)(object)DateTime.Parse(text, CultureInfo.InvariantCulture);
                if (value is string number && type != typeof(bool) && type != typeof(DateTime))
                    return (T)Convert.ChangeType(decimal.Parse(number.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
                return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
            {
                return default(T);
            }
        }

        /// <summary>True for null, DBNull and empty text.</summary>
        public static bool IsNull(this object value)
        {
            return value == null || value == DBNull.Value || value.ToString().Length == 0;
        }

        public static bool IsNotNull(this object value)
        {
            return !value.IsNull();
        }

        /// <summary>Copies every column of source into the target column of the same name.</summary>
        public static void SetMatchValue(this DataRow target, DataRow source)
        {
            foreach (DataColumn column in source.Table.Columns)
            {
                if (target.Table.Columns.Contains(column.ColumnName))
                    target[column.ColumnName] = source[column];
            }
        }
    }
}
