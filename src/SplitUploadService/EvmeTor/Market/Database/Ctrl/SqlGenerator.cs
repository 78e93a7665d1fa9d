/*
 * Turns objects and key/value pairs into SQL statement text by reflection and literal formatting.
 * The insert and update builders read the public properties of the static type T, take the table
 * name from its TableAttribute and column names from ColumnAttribute, then append any extra
 * columns; FormatValue writes every value inline. The save builders wrap an insert and an update
 * in IF NOT EXISTS (SELECT 1 ...), so one batch inserts when no row matches and updates otherwise.
 * The delete builder reuses CreateClause for its WHERE.
 */
namespace EvmeTor.Market.Database.Ctrl
{
    using System;
    using System.Text;
    using System.Linq;
    using System.Collections.Generic;
    using global::EvmeTor.Market.Core.DataService.Attributes;
    using System.Reflection;
    using System.Globalization;

    public static class SqlGenerator
    {
        #region SaveSQLCtrl
        /// <summary>
        /// 根据entity生成insert界面
        /// </summary>
        public static string GenerateInsertSql<T>(T obj, string tableNamePrefix = "", Dictionary<string, object> extColumn = null)
        {
            // Uses typeof(T) rather than obj.GetType(), so a derived instance passed as its base
            // type contributes only the base type's attributed properties.
            Type type = typeof(T);
            string tableName = GetTableName(type);
            PropertyInfo[] properties = type.GetProperties();

            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();

            foreach (var property in properties)
            {
                // Properties without ColumnAttribute are skipped; one property may map to several
                // columns, and each of them gets the same formatted value.
                var columnAttribute = property.GetCustomAttribute<ColumnAttribute>();
                if (columnAttribute != null)
                {
                    object value = property.GetValue(obj);
                    string valueString = FormatValue(value);

                    columnAttribute.ColumnNames.ToList().ForEach(columnName =>
                    {
                        columns.Append(columnName).Append(", ");
                        values.Append(valueString).Append(", ");
                    });
                }
            }
            // Extra columns follow the attributed ones, in dictionary enumeration order.
            if (extColumn != null)
            {
                extColumn.ToList().ForEach(it =>
                {
                    string columnName = it.Key;
                    string valueString = FormatValue(it.Value);
                    columns.Append(columnName).Append(", ");
                    values.Append(valueString).Append(", ");
                });
            }
            if (columns.Length > 0) columns.Length -= 2;
            if (values.Length > 0) values.Length -= 2;

            // A type without TableAttribute yields an empty name and leaves only tableNamePrefix.
            // Example: prefix "dbo." and Name "Orders" give "INSERT INTO dbo.Orders (...)".
            return $"INSERT INTO {tableNamePrefix}{tableName} ({columns}) VALUES ({values});";
        }

        /// <summary>
        /// 根据entity生成更新界面
        /// </summary>
        public static string GenerateUpdateSql<T>(T obj, string whereClause, string tableNamePrefix = "", Dictionary<string, object> extColumn = null)
        {
            Type type = typeof(T);
            string tableName = GetTableName(type);
            PropertyInfo[] properties = type.GetProperties();

            StringBuilder setClause = new StringBuilder();

            foreach (var property in properties)
            {
                var columnAttribute = property.GetCustomAttribute<ColumnAttribute>();
                if (columnAttribute != null)
                {
                    object value = property.GetValue(obj);
                    string valueString = FormatValue(value);

                    columnAttribute.ColumnNames.ToList().ForEach(columnName =>
                    {
                          setClause.Append(columnName + " = " + valueString + ", ");
                    });
                }
            }
            if (extColumn != null)
            {
                extColumn.ToList().ForEach(it =>
                {
                    string columnName = it.Key;
                    string valueString = FormatValue(it.Value);
                    setClause.Append(columnName + " = " + valueString + ", ");
                });
            }
            if (setClause.Length > 0) setClause.Length -= 2;
            
            return $"UPDATE {tableNamePrefix}{tableName} SET {setClause} WHERE {whereClause};";
        }
        /// <summary>
        /// 数据转义格式
        /// Date TO String
        /// Bool To Bit
        /// string 加上单引号
        ///  null TO NULL
        /// </summary>
        public static string FormatValue(object value)
        {
            if (value == null) return "NULL";
            else if (value is string)
            {
                return "'" + value.ToString().Replace("'", "''") + "'"; // 防止sql注入
            }
            else if (value is DateTime)
            {
                DateTime dateTime = (DateTime)value;
                string dateString = dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); // 适应SQL日期时间格式
                return "'" + dateString.Replace("'", "''") + "'";  // 考虑可能的SQL注入
            }
            else if (value is bool)
            {
                return ((bool)value) ? "1" : "0";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// 从类型颞部获取TableAttribute的配置
        /// </summary>
        private static string GetTableName(Type type)  
        {   
            var tableAttribute = type.GetCustomAttribute<TableAttribute>();
            return tableAttribute != null ? tableAttribute.Name : string.Empty;
        }
        #endregion
        #region  需要确认是否生成where1=1 然后在进行追加 （如没有主键该sql将会更新所有数据）

        /// <summary>
        /// 根据entity生成save界面（已经存在执行修改sql、否则保存）
        /// </summary>
        public static string CreateSaveSQL<T>(T obj, string whereClause, string inserSql, string updateSql, string tableNamePrefix = "")
        {
            Type type = typeof(T);
            string tableName = GetTableName(type);
            return CreateSaveSQL(tableNamePrefix + tableName, " WHERE " + whereClause, inserSql, updateSql);
        }
        /// <summary>
        /// 根据表名和，where字检查，添加，修改语句
        /// </summary>
        public static string CreateSaveSQL(string table, string whereClause, string inserSql, string updateSql)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("IF NOT EXISTS (SELECT 1 FROM " + table + " " + whereClause + " )");
            sql.Append(" BEGIN ");
            sql.Append(inserSql);
            sql.Append(" END ");
            sql.Append(" ELSE BEGIN ");
            sql.Append(updateSql);
            sql.Append(" END ");
            return sql.ToString();
        }
        /// <summary>
        /// 根据entity生成Delect界面
        /// </summary>
        public static string CreateDeleteSQL(string tableName, Dictionary<string, object> keyValuePairs)
        {
            string clause = CreateClause(keyValuePairs);
            return "DELETE FROM " + tableName + " " + clause + " ";
        }
        /// <summary>
        /// 生成Where + SQL条件
        /// </summary>
        public static string CreateClause(Dictionary<string, object> keyValuePairs)
        {
            StringBuilder clause = new StringBuilder();
            clause.Append(" WHERE 1=1 ");
            keyValuePairs.ToList().ForEach(it =>
            {
                clause.Append("AND ");
                string columnName = it.Key;
                string valueString = FormatValue(it.Value);
                clause.Append(columnName + " = " + valueString + " ");
            });
            return clause.ToString();
        }
        #endregion
    }

}
