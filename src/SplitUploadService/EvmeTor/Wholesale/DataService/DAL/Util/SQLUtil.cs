/*
 * Builds SQL text from entity classes by reflection: TableAttribute names the schema-qualified
 * table, ColumnAttribute properties give the columns, KeyAttribute properties give the row match,
 * and identity columns are left out of writes. FormatValue turns each value into a SQL literal, or
 * into a ? placeholder recorded in a caller's args dictionary. CreateSaveSQL joins the INSERT and
 * UPDATE builders into a T-SQL IF NOT EXISTS upsert, while InsertOrUpdateSQL4Mysql joins a
 * parameterised INSERT to an ON DUPLICATE KEY UPDATE clause.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace EvmeTor.Wholesale.DataService.DAL.Util
{
    public class SQLUtil
    {
        /// <summary>
        /// Columns come from typeof(T), not from obj's runtime type. Names and values are appended
        /// in one pass so they stay paired, and extColumn entries come last. A Brand with BndId 5
        /// and BndName "A" and no args gives INSERT INTO DBA.t_brand_lst (bnd_id, bnd_name,
        /// bnd_dsc, bnd_origin, bnd_code) VALUES (5, 'A', NULL, NULL, NULL).
        /// </summary>
        public static string GenerateInsertSql<T>(T obj, string tableNamePrefix = "", Dictionary<string, object> extColumn = null, Dictionary<string, object> args = null) {
            Type type = typeof(T);
            string tableName = GetTableName(type);
            PropertyInfo[] properties = type.GetProperties();

            var columns = new StringBuilder();
            var values = new StringBuilder();

            foreach (var prop in properties)
            {
                var columnAttr = prop.GetCustomAttribute<ColumnAttribute>();
                if (columnAttr != null)
                {
                    // 获取 DefaultValue 属性
                    var defaultValueAttr = prop.GetCustomAttribute<DefaultValueAttribute>();
                    var columnName = columnAttr.Name;
                    var value = prop.GetValue(obj);
                    // A null property takes its DefaultValue, so a Client without CustActive
                    // inserts 'Y'; with neither a value nor a default, NULL is written.
                    if (value == null && defaultValueAttr != null) {
                        value = defaultValueAttr.Value;
                    }

                    var databaseGeneratedAttr = prop.GetCustomAttribute<DatabaseGeneratedAttribute>();
                    // Identity columns are omitted so the database assigns them.
                    if (databaseGeneratedAttr != null && databaseGeneratedAttr.DatabaseGeneratedOption == DatabaseGeneratedOption.Identity)
                    {
                        continue; // 自动生成，不插入
                    }

                    // With args the value becomes ? and is stored under the next pN name, which
                    // keeps placeholders and entries in one order; a null still writes NULL and
                    // takes no parameter.
                    var formattedValue = FormatValue(value, args);
                    columns.Append($"{columnName}, ");
                    values.Append($"{formattedValue}, ");
                }
            }

            if(extColumn != null ) extColumn.ToList().ForEach(it => {
                var col = it.Key;
                var value = FormatValue(it.Value, args);
                columns.Append($"{col}, ");
                values.Append($"{value}, ");
            });

            // Drops the trailing ", " left by the last item.
            if (columns.Length > 0) columns.Length -= 2; // 移除最后的逗号和空格
            if (values.Length > 0) values.Length -= 2; // 移除最后的逗号和空格

            return $"INSERT INTO {tableNamePrefix}{tableName} ({columns}) VALUES ({values}) ";
        }

        /// <summary>
        /// Null properties are left out of SET and DefaultValue is not applied, so a column can be
        /// set to NULL only through an extColumn entry with a null value. Key columns stay in SET
        /// beside the WHERE, and values are always literals.
        /// </summary>
        public static string GenerateUpdateSql<T>(T obj, string tableNamePrefix = "", Dictionary<string, object> extColumn = null)
        {
            Type type = typeof(T);
            string tableName = GetTableName(type);
            PropertyInfo[] properties = type.GetProperties();

            var setClause = new StringBuilder();

            foreach (var prop in properties)
            {
                var columnAttr = prop.GetCustomAttribute<ColumnAttribute>();
                if (columnAttr != null)
                {
                    var columnName = columnAttr.Name;
                    var value = prop.GetValue(obj);
                    if (value == null) {
                        continue;
                    }

                    var databaseGeneratedAttr = prop.GetCustomAttribute<DatabaseGeneratedAttribute>();
                    if (databaseGeneratedAttr != null && databaseGeneratedAttr.DatabaseGeneratedOption == DatabaseGeneratedOption.Identity)
                    {
                        continue; // 跳过自动生成的主键
                    }

                    var formattedValue = FormatValue(value);
                    setClause.Append($"{columnName} = {formattedValue}, ");
                }
            }

            if (extColumn != null) extColumn.ToList().ForEach(it => {
                var col = it.Key;
                var value = FormatValue(it.Value);
                setClause.Append($"{col} = {value}, ");
            });

            if (setClause.Length > 0) setClause.Length -= 2; // 移除最后的逗号和空格

            // For the Brand above this gives UPDATE DBA.t_brand_lst SET bnd_id = 5, bnd_name = 'A'
            // WHERE 1=1 AND bnd_id = 5.
            return $"UPDATE {tableNamePrefix}{tableName} SET {setClause} {CreateWhere<T>(obj)} ";
        }

        /// <summary>
        /// 值写成 SQL 常量; 给了 args 时写成参数 ?, 值按顺序加入 args.
        /// </summary>
        private static string FormatValue(object value, Dictionary<string, object> args = null)
        {
            if (value == null)
                return "NULL";

            if (args != null)
            {
                // Names follow the dictionary's count, so an empty args receives p0, then p1, and
                // each entry keeps the value object itself.
                args.Add("p" + args.Count, value);
                return "?";
            }

            if (value is string)
            {
                // Doubling quotes keeps the text in one literal: O'Neil becomes 'O''Neil'.
                return $"'{value.ToString().Replace("'", "''")}'"; // 处理单引号转义
            }
            else if (value is DateTime)
            {
                // A boxed DateTime? with a value arrives as DateTime, so nullable dates take this
                // path too; milliseconds always get three digits, so 9.25 seconds prints as
                // 09.250.
                var dateTimeValue = (DateTime)value;
                var formattedDateTime = dateTimeValue.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture); // 使用 SQL Server 的兼容格式
                return $"'{formattedDateTime.Replace("'", "''")}'";
            }
            else if (value is bool)
            {
                return ((bool)value) ? "1" : "0";
            }
            else if (value is Guid)
            {
                return $"'{value}'";
            }
            else if (value is Enum)
            {
                // Enums are written by their numeric value, not their name.
                return ((Enum)value).ToString("D");
            }

            // Other types, including boxed int? and decimal?, use invariant culture, so decimal
            // 1234.5 prints with a dot under any locale.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// T must carry a TableAttribute, whose Name is read without a check; a non-empty Schema is
        /// joined with a dot, giving DBA.t_brand_lst for Brand.
        /// </summary>
        private static string GetTableName(Type type)
        {
            var tableAttr = type.GetCustomAttribute<TableAttribute>();
            var schema = string.Empty;
            if (tableAttr != null && !string.IsNullOrEmpty(tableAttr.Schema))
            {
                schema = tableAttr.Schema + ".";
            }
            return schema + tableAttr.Name;
        }


        /// <summary>
        /// Produces one T-SQL batch in which IF NOT EXISTS (SELECT 1 FROM table WHERE keys) runs
        /// the INSERT, and otherwise the UPDATE, both with literal values. tableNamePrefix goes
        /// before the schema, so "x." gives x.DBA.t_brand_lst in all three statements.
        /// </summary>
        public static string CreateSaveSQL<T>(T obj, string tableNamePrefix = "")
        {
            Type type = typeof(T);
            string tableName = GetTableName(type);
            var whereSQL = CreateWhere(obj);
            var insertSQL = GenerateInsertSql<T>(obj, tableNamePrefix);
            var updateSQL = GenerateUpdateSql<T>(obj, tableNamePrefix);
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.Append("IF NOT EXISTS (SELECT 1 FROM " + tableNamePrefix + tableName + " " + whereSQL + " )");
            sqlBuilder.Append(" BEGIN ");
            sqlBuilder.Append(insertSQL);
            sqlBuilder.Append(" END ");
            sqlBuilder.Append(" ELSE BEGIN ");
            sqlBuilder.Append(updateSQL);
            sqlBuilder.Append(" END ");
            return sqlBuilder.ToString();
        }

        /// <summary>
        /// WHERE 1=1 lets each key be appended as AND col = value. Several keys are all ANDed, a
        /// key without a Column attribute is ignored, and a type with no key leaves a condition
        /// that matches every row.
        /// </summary>
        private static string CreateWhere<T>(T obj)
        {
            Type type = typeof(T);
            PropertyInfo[] properties = type.GetProperties();

            var setClause = new StringBuilder();

            setClause.Append("WHERE 1=1 ");

            foreach (var prop in properties)
            {
                var iskey = false;
                var keyAttr = prop.GetCustomAttribute<KeyAttribute>();
                if (keyAttr != null)
                {
                    iskey = true;
                }

                var columnAttr = prop.GetCustomAttribute<ColumnAttribute>();
                if (columnAttr != null)
                {
                    var columnName = columnAttr.Name;
                    var value = prop.GetValue(obj);

                    var formattedValue = FormatValue(value);

                    if (iskey)
                    {
                        setClause.Append("AND " + columnName + " = " + formattedValue + " ");
                    }

                }
            }

            return setClause.ToString();
        }


        /// <summary>
        /// Lists every mapped column of T with no WHERE; for Brand this gives SELECT bnd_id, ...,
        /// bnd_code FROM DBA.t_brand_lst.
        /// </summary>
        public static string CreateSelectSQL<T>(string tableNamePrefix = "")
        {
            Type type = typeof(T);
            string tableName = GetTableName(type);
            PropertyInfo[] properties = type.GetProperties();

            var setClause = new StringBuilder();

            foreach (var prop in properties)
            {
                var columnAttr = prop.GetCustomAttribute<ColumnAttribute>();
                if (columnAttr != null)
                {
                    var columnName = columnAttr.Name;

                    setClause.Append(columnName).Append(", ");
                }
            }

            if (setClause.Length > 0) setClause.Length -= 2;

            return $"SELECT {setClause} FROM {tableNamePrefix}{tableName}";
        }


        /// <summary>
        /// Maps key column names to literal values; InsertOrUpdateSQL4Mysql uses only the names, to
        /// keep keys out of the duplicate-key update.
        /// </summary>
        private static Dictionary<string, object> ListAllKey<T>(T obj)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            Type type = typeof(T);
            PropertyInfo[] properties = type.GetProperties();

            var setClause = new StringBuilder();

            setClause.Append("WHERE 1=1 ");

            foreach (var prop in properties)
            {
                var iskey = false;
                var keyAttr = prop.GetCustomAttribute<KeyAttribute>();
                if (keyAttr != null)
                {
                    iskey = true;
                }

                var columnAttr = prop.GetCustomAttribute<ColumnAttribute>();
                if (columnAttr != null)
                {
                    var columnName = columnAttr.Name;
                    var value = prop.GetValue(obj);

                    var formattedValue = FormatValue(value);

                    if (iskey)
                    {
                        dict.Add(columnName, formattedValue);
                    }

                }
            }

            return dict;
        }


        /// <summary>
        /// Sets each column to VALUES(col), which is MySQL's reference to the value the INSERT row
        /// carried, so this clause needs no values of its own. Excluded, null and identity columns
        /// are skipped; a column that is null on the entity, which the INSERT filled from
        /// DefaultValue or NULL, keeps its stored value on a duplicate.
        /// </summary>
        public static string GenerateUpdateMysql<T>(T obj, string tableNamePrefix = "", Dictionary<string, object> excludeColumn = null) {

            Type type = typeof(T);
            string tableName = GetTableName(type);
            PropertyInfo[] properties = type.GetProperties();

            var setClause = new StringBuilder();

            var firstOne = true;

            foreach (var prop in properties)
            {
                var columnAttr = prop.GetCustomAttribute<ColumnAttribute>();
                if (columnAttr != null)
                {
                    var columnName = columnAttr.Name;

                    if (excludeColumn != null && excludeColumn.ContainsKey(columnName)) {
                        continue;
                    }

                    var value = prop.GetValue(obj);
                    if (value == null)
                    {
                        continue;
                    }

                    var databaseGeneratedAttr = prop.GetCustomAttribute<DatabaseGeneratedAttribute>();
                    if (databaseGeneratedAttr != null && databaseGeneratedAttr.DatabaseGeneratedOption == DatabaseGeneratedOption.Identity)
                    {
                        continue; // 跳过自动生成的主键
                    }

                    var formattedValue = FormatValue(value);

                    if (firstOne)
                    {
                        setClause.Append( columnName + " = VALUES(" +columnName+")");
                        firstOne = false;
                    }
                    else {
                        setClause.Append( ", " + columnName + " = VALUES(" + columnName + ")");
                    }

                }
            }

            return $"ON DUPLICATE KEY UPDATE {setClause} ";
        }


        /// <summary>
        /// MySQL 的插入或更新, 值以参数 ? 加入 args.
        /// </summary>
        public static string InsertOrUpdateSQL4Mysql<T>(T entity, Dictionary<string, object> args)
        {

            Type type = typeof(T);
            string tableName = GetTableName(type);

            var excludeMap = ListAllKey<T>(entity);

            // Only the INSERT puts values into args. For the Brand above with empty args this
            // gives INSERT INTO DBA.t_brand_lst (...) VALUES (?, ?, NULL, NULL, NULL) ON DUPLICATE
            // KEY UPDATE bnd_name = VALUES(bnd_name); with p0 = 5 and p1 = "A".
            var insertSQL = GenerateInsertSql<T>(entity, "", null, args);
            var updateSQL = GenerateUpdateMysql<T>(entity, "", excludeMap);

            return insertSQL + " "+ updateSQL + "; ";
        }



    }
}
