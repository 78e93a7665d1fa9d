/*
 * Builds SQL literal text from values: a null string or number becomes the bare NULL keyword,
 * strings are quoted with inner quotes doubled (O'Neil becomes 'O''Neil'), numbers use invariant
 * formatting, and date text is reformatted.
 */
using System;
using System.Globalization;

namespace EvmeTor.Core.Common.Database
{
    /// <summary>
    /// 值转为 SQL 文本.
    /// </summary>
    public static class DBValueConvert
    {
        public static string ToDBString(string value)
        {
            return value == null ? "NULL" : "'" + value.Replace("'", "''") + "'";
        }

        public static string ToDBNumber(decimal? value)
        {
            return value == null ? "NULL" : value.Value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 日期文本转为数据库格式, 空文本为 null.
        /// </summary>
        public static string ToDBDate(string value)
        {
            return string.IsNullOrEmpty(value) ? null : DateTime.Parse(value).ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
