/*
 * Builds SQL statement text from a table name and either a dictionary or a list of SybaseDBField
 * entries, writing every value inline as a literal through SqlGenerator.FormatValue. The
 * list-based methods follow one rule: every field goes into the column or SET list, and only
 * fields flagged IsPrimaryKey go into a WHERE clause that starts from " WHERE 1=1 ". CreateSaveSQL
 * runs the update, insert and clause builders over the same list and passes the three strings to
 * SqlGenerator.CreateSaveSQL, which wraps them in an IF NOT EXISTS check.
 */
namespace EvmeTor.Market.Database.Ctrl
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Collections.Generic;

    public class DatabaseExtCtrl
    {
        /// <summary>
        /// Example: {A=1, B="x"} gives "INSERT INTO  t (A, B) VALUES (1, 'x');". A null dictionary
        /// is skipped by ?. and gives empty column and value lists.
        /// </summary>
        public static string GenerateInsertSql(  string tableName, Dictionary<string, object> keyValuePairs)
        {
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            keyValuePairs?.ToList().ForEach(it =>
            {
                string columnName = it.Key;
                string valueString = SqlGenerator.FormatValue(it.Value);
                columns.Append(columnName).Append(", ");
                values.Append(valueString).Append(", ");
            });
            // Removes the trailing ", " left by the last append; the Length check keeps an empty
            // builder from being cut.
            if (columns.Length > 0) columns.Length -= 2;
            if (values.Length > 0) values.Length -= 2;
           
            return $"INSERT INTO  {tableName} ({columns}) VALUES ({values});";
        }

        /// <summary>
        /// Every field, key or not, goes into SET; only key fields extend the WHERE. Example:
        /// Id(key)=5 and Name="x" give "UPDATE t SET Id=5, Name='x' WHERE 1=1  AND Id = 5", with no
        /// trailing semicolon.
        /// </summary>
        public static string GenerateUpdateSql( string tableName,  List<SybaseDBField> keyValuePairs)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("UPDATE ");
            sql.Append(tableName);
            sql.Append(" SET ");
            StringBuilder clause = new StringBuilder();
            clause.Append(" WHERE 1=1 ");
            // Separators are written before each item after the first, instead of being trimmed
            // afterwards.
            bool isFirst = true;
            keyValuePairs?.ToList().ForEach(it =>
            {
                string columnName = it.ColumnName;
                string valueString = SqlGenerator.FormatValue(it.Value);
                if (!isFirst)
                {
                    sql.Append(", ");
                }
                sql.Append(columnName).Append("=").Append(valueString);
                if (it.IsPrimaryKey)
                {
                    clause.Append(" AND " + columnName + " = " + valueString);
                }
                isFirst = false;
            });
            return sql.Append(clause).ToString();
        }

        /// <summary>
        /// Gives the same text as the dictionary overload but ends in a space with no semicolon;
        /// CreateSaveSQL places it between BEGIN and END.
        /// </summary>
        public static string GenerateInsertSql( string tableName,  List<SybaseDBField> keyValuePairs)
        {
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            keyValuePairs?.ToList().ForEach(it =>
            {
                string columnName = it.ColumnName;
                string valueString = SqlGenerator.FormatValue(it.Value);
                columns.Append(columnName).Append(", ");
                values.Append(valueString).Append(", ");
            });
            if (columns.Length > 0) columns.Length -= 2;
            if (values.Length > 0) values.Length -= 2;
            return $"INSERT INTO  {tableName} ({columns}) VALUES ({values}) ";
        }


        #region 需要确认是否生成where1=1 然后在进行追加 （如没有主键该sql将会更新所有数据）

        /// <summary>
        /// Returns " WHERE 1=1 " followed by " AND col = value" for each key field in list order,
        /// ready to follow a table name.
        /// </summary>
        public static string CreateClause(  List<SybaseDBField> keyValuePairs)
        {
            StringBuilder clause = new StringBuilder();
            clause.Append(" WHERE 1=1 ");
            keyValuePairs?.ToList().ForEach(it =>
            {
                string columnName = it.ColumnName;
                string valueString = SqlGenerator.FormatValue(it.Value);
                if (it.IsPrimaryKey)
                {
                    clause.Append(" AND " + columnName + " = " + valueString);
                }
            });
            return clause.ToString();
        }
        /// <summary>
        /// 根据List SQLKeyValuePairs or SQLKeyValuePairsTOSQL
        /// 
        /// 执行
        /// CreateClause(vals);
        /// GenerateUpdateSql
        /// GenerateInsertSql
        /// CreateSaveSQL
        /// </summary>
        public static string CreateSaveSQL( string tableName,  List<SybaseDBField> vals)
        {
            string updateSQL = GenerateUpdateSql(tableName, vals);
            string insertSQL = GenerateInsertSql(tableName, vals);
            // The clause already starts with WHERE, so the table-name overload is used, which
            // inserts it as given.
            string saveSQL = SqlGenerator.CreateSaveSQL(tableName, CreateClause(vals), insertSQL, updateSQL);
            return saveSQL;
        }


        /// <summary>
        /// 根据List SQLKeyValuePairs or SQLKeyValuePairsTOSQL then CreateClause(keyValuePairs);
        /// </summary>
        public static string CreateDeleteSQL(  string tableName,  List<SybaseDBField> keyValuePairs)
        {
            
            // A null list leaves primaryKeyPairs null, so both null and key-less input throw
            // before any text is built.
            List<SybaseDBField> primaryKeyPairs = keyValuePairs?.ToList().Where(it => it.IsPrimaryKey)?.ToList(); ;
            if (primaryKeyPairs == null || primaryKeyPairs.Count == 0)
            {
                throw new InvalidOperationException("Primary Key not found.");
            }
            string clause = CreateClause(keyValuePairs);
            return "DELETE FROM " + tableName + " " + clause + ";";
        }
        #endregion
    }
}
