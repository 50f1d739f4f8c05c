/*
 * Static helpers for building SQL text by hand: they escape and quote literal values and generate
 * increasing numeric string keys from the clock.
 */
using System;
namespace RenveRix.DB
{
    public class Util
    {
        public Util()
        {
        }
        /// <summary>
        /// Doubles every single quote and trims the result. A null or whitespace-only input gives
        /// "", and " it's " becomes "it''s".
        /// </summary>
        public static string FormatSql(string sql)
        {
            if (sql != null && !(sql.Trim().Equals("")))
            {
                return sql.Replace("'", "''").Trim();
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// A null value becomes the unquoted keyword NULL; otherwise the value is escaped and
        /// wrapped in quotes, so a'b gives 'a''b'.
        /// </summary>
        public static string FormatSqlParamter(string sqlParamterValue)
        {
            if (sqlParamterValue == null)
            {
                return "NULL";
            }
            return "'" + FormatSql(sqlParamterValue) + "'";
        }
        public static string FormatSqlParamter(int sqlParamterValue)
        {
            return sqlParamterValue.ToString();
        }
        /// <summary>
        /// The invariant culture always uses '.' as the decimal separator, so 1.5 is written as 1.5
        /// under any current culture.
        /// </summary>
        public static string FormatSqlParamter(double sqlParamterValue)
        {
            return sqlParamterValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        public static string FormatSqlParamter(DateTime sqlParamterValue, bool IfRequireTime)
        {
            if (IfRequireTime)
            {
                // This format keeps hours and minutes but drops the seconds.
                return "'" + sqlParamterValue.ToString("yyyy-MM-dd HH:mm") + "'";
            }
            return "'" + sqlParamterValue.ToString("yyyy-MM-dd") + "'";
        }
        public static string GetPrimaryKey()
        {
            return GetPrimaryKey(0);
        }
        /// <summary>
        /// The last key handed out; it is shared by all callers and guarded by the lock on
        /// typeof(Util).
        /// </summary>
        private static long lastPrimaryKey;
        public static string GetPrimaryKey(int index)
        {
            lock (typeof(Util))
            {
                // A key is never lower than the previous key plus one; for example, if the last
                // key was 1000 and the current ticks plus index equal 900, the result is 1001.
                lastPrimaryKey = Math.Max(DateTime.Now.Ticks + index, lastPrimaryKey + 1);
                return lastPrimaryKey.ToString();
            }
        }
    }
}
