/*
 * Generic base for the table DAOs. SQLUtil builds the save, insert, update and select text for T,
 * and DbHelperOdbc runs it. Reads take the first DataTable of the result and map each row onto a
 * new T by reflection, matching a property's Column attribute name or else its property name. The
 * list overloads pass all their statements to UseTranExecuteSqls together. GetMaxId finds its
 * table and key column from the Table, Key and Column attributes on T.
 */
using EvmeTor.Market.Core.Database.Helper;
using EvmeTor.Wholesale.DataService.DAL.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;

namespace EvmeTor.Wholesale.DataService.DAL.Dao
{
    public class WholesaleDao<T>
    {
        #region 增加/修改
        /// <summary>
        /// CreateSaveSQL decides the statement text. The result is the affected row count.
        /// </summary>
        public int InsertOrUpdate(T entity)
        {
            var sql = SQLUtil.CreateSaveSQL(entity);
            return DbHelperOdbc.ExecuteSql(sql);
        }

        /// <summary>
        /// Each entity yields one statement, in list order, and all are passed to
        /// UseTranExecuteSqls at once.
        /// </summary>
        public int InsertOrUpdate(List<T> entities)
        {
            var sqls = entities.Select(it => SQLUtil.CreateSaveSQL(it)).ToList();
            return DbHelperOdbc.UseTranExecuteSqls(sqls);
        }
        #endregion

        #region 查询
        public List<T> ListAll()
        {
            var sql = SQLUtil.CreateSelectSQL<T>();
            var result = this.UseDataAnnotationQuery(sql);
            return result;
        }

        /// <summary>
        /// Returns null when the dataset has no table, and an empty list when the table has no
        /// rows. MeasureDao handles the null case.
        /// </summary>
        private List<T> UseDataAnnotationQuery(string sql)
        {
            List<T> result = null;
            var ds = DbHelperOdbc.Query(sql);
            if (ds.Tables.Count > 0)
            {
                DataTable table = ds.Tables[0];
                result = MapDataTableToModelList(table);
            }
            return result;
        }

        /// <summary>
        /// T must have a public parameterless constructor for Activator.CreateInstance. A property
        /// with no matching column, or whose value is DBNull, keeps its default value.
        /// </summary>
        public List<T> MapDataTableToModelList(DataTable table)
        {
            List<T> result = new List<T>();
            PropertyInfo[] properties = typeof(T).GetProperties();

            foreach (DataRow row in table.Rows)
            {
                T model = (T)Activator.CreateInstance(typeof(T));

                foreach (PropertyInfo property in properties)
                {
                    ColumnAttribute resultAttribute = property.GetCustomAttributes(typeof(ColumnAttribute), false).Cast<ColumnAttribute>().FirstOrDefault();

                    string columnName = resultAttribute != null ? resultAttribute.Name : property.Name;

                    if (table.Columns.Contains(columnName) && row[columnName] != DBNull.Value)
                    {
                        // 从行中获取字段值
                        object columnValue = row[columnName];

                        // 根据目标属性类型进行实时类型转换
                        if (columnValue != null && columnValue != DBNull.Value)
                        {
                            // A nullable property is converted to its underlying type. For
                            // example, an int value 5 bound for a decimal? property becomes 5m.
                            Type targetType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;

                            // 枚举属性不做类型转换
                            if (!targetType.IsEnum)
                            {
                                // ChangeType throws when the value cannot be converted, for
                                // example the string "abc" bound for an int property.
                                columnValue = Convert.ChangeType(columnValue, targetType);
                            }
                        }

                        // 设置模型的属性值
                        property.SetValue(model, columnValue);
                    }
                }

                // 添加模型到结果集合
                result.Add(model);
            }

            return result;
        }

        #endregion

        #region 增删查改

        /// <summary>
        /// Returns the affected row count.
        /// </summary>
        public int Insert(T entity)
        {
            var sql = SQLUtil.GenerateInsertSql(entity);
            return DbHelperOdbc.ExecuteSql(sql);
        }

        public int Insert(List<T> entities)
        {
            var sqls = entities.Select(it => SQLUtil.GenerateInsertSql(it)).ToList();
            return DbHelperOdbc.UseTranExecuteSqls(sqls);
        }

        public decimal InsertWithReturnAutoincrement(T entity)
        {
            var sql = SQLUtil.GenerateInsertSql(entity);
            var line = "\r\n";
            var sbSql = new StringBuilder();
            sbSql.Append("BEGIN " + line);
            sbSql.Append(" DECLARE @identity_insert NUMERIC(8,0) " + line);
            sbSql.Append(sql + line);
            sbSql.Append(" SET @identity_insert = @@identity " + line);
            sbSql.Append(" SELECT @identity_insert " + line);
            sbSql.Append("END");
            decimal result = 0;

            var analysesql = sbSql.ToString();
            var obj = DbHelperOdbc.ExecuteScalar(analysesql);
            result = Convert.ToDecimal(obj);
            return result;
        }

        public int Update(T entity)
        {
            var sql = SQLUtil.GenerateUpdateSql(entity);
            return DbHelperOdbc.ExecuteSql(sql);
        }

        public int Update(List<T> entities)
        {
            var sqls = entities.Select(it => SQLUtil.GenerateUpdateSql(it)).ToList();
            return DbHelperOdbc.UseTranExecuteSqls(sqls);
        }

        /// <summary>
        /// Returns null when the dataset has no table, and an empty list when the table has no
        /// rows.
        /// </summary>
        public List<T> Query(string sql, Dictionary<string, object> args)
        {
            List<T> result = null;
            var ds = DbHelperOdbc.QueryWithParams(sql, args);
            if (ds.Tables.Count > 0)
            {
                DataTable table = ds.Tables[0];

                result = MapDataTableToModelList(table);
            }
            return result;
        }

        /// <summary>
        /// Runs with an empty argument set, so the SQL must contain no placeholders.
        /// </summary>
        public List<T> Query(string sql)
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            return this.Query(sql, args);
        }

        /// <summary>
        /// Returns the first mapped row, or default(T) when the table has no rows. Any extra rows
        /// are ignored.
        /// </summary>
        public T QuerySingle(string sql, Dictionary<string, object> args)
        {
            return this.Query(sql, args).FirstOrDefault();
        }

        #endregion

        #region 通用操作
        /// <summary>
        /// ISNULL makes an empty table return 0, and the key is cast to int in SQL. For example,
        /// keys 1 to 42 give 42.
        /// </summary>
        public long GetMaxId()
        {
            var keyColumn = this.GetKeyColumnName<T>();
            var tableInfo = this.GetTableInfo<T>();
            var sql = $"SELECT ISNULL(CONVERT(int,max({keyColumn})), 0) FROM {tableInfo} ";
            var obj = DbHelperOdbc.ExecuteScalar(sql);
            return Convert.ToInt32(obj);
        }

        /// <summary>
        /// This method's own T hides the class T, but every call here passes the class T. The first
        /// property marked [Key] is used, and the method throws when there is none. The name comes
        /// from its Column attribute, or else the property name.
        /// </summary>
        private string GetKeyColumnName<T>()
        {
            PropertyInfo[] properties = typeof(T).GetProperties();

            // 使用 LINQ 查询具有 [Key] 特性的属性
            PropertyInfo keyProperty = properties.FirstOrDefault(p => p.GetCustomAttribute<KeyAttribute>() != null);

            if (keyProperty == null)
            {
                throw new InvalidOperationException("No property with [Key] attribute found.");
            }

            ColumnAttribute columnAttribute = keyProperty.GetCustomAttribute<ColumnAttribute>();
            return columnAttribute != null ? columnAttribute.Name : keyProperty.Name;
        }

        /// <summary>
        /// The schema is prepended when set. For example, Table("t_quote_lst", Schema = "DBA")
        /// gives DBA.t_quote_lst, and with no schema only the bare name is returned.
        /// </summary>
        private string GetTableInfo<T>()
        {
            TableAttribute tableAttribute = typeof(T).GetCustomAttribute<TableAttribute>();

            if (tableAttribute == null)
            {
                throw new InvalidOperationException("No [Table] attribute found on the class.");
            }
            var tableInfo = tableAttribute.Name;
            if (!string.IsNullOrEmpty(tableAttribute.Schema))
            {
                tableInfo = $"{tableAttribute.Schema}.{tableAttribute.Name}";
            }
            return tableInfo;
        }
        #endregion
    }
}
