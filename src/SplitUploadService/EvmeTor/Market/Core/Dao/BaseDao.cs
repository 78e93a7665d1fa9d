/*
 * A base class for data access over the ODBC helper. Query turns each row of the first result
 * table into a JObject keyed by column name and then converts it to the requested type, so rows
 * map to properties by name. The other methods pass their SQL and positional arguments straight
 * through.
 */
using EvmeTor.Market.Core.Database.Helper;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EvmeTor.Market.Core.Dao
{
    /// <summary>
    /// DAO 基类: 查询结果的每一行按列名转为 JObject, 再按实体的 JsonProperty 名映射.
    /// </summary>
    public class BaseDao
    {
        public List<T> Query<T>(string sql, Dictionary<string, object> args = null)
        {
            // Only the first result set is used; any further tables are ignored.
            DataTable table = DbHelperOdbc.QueryWithParams(sql, args).Tables[0];
            return table.Rows.Cast<DataRow>()
                .Select(row => new JObject(table.Columns.Cast<DataColumn>()
                    .Select(col => new JProperty(col.ColumnName, row.IsNull(col) ? null : row[col]))))
                .Select(it => it.ToObject<T>())
                .ToList();
        }

        public T QuerySingle<T>(string sql, Dictionary<string, object> args = null)
        {
            // Runs the full query and keeps the first row; no rows gives default(T).
            return Query<T>(sql, args).FirstOrDefault();
        }

        public int ExecuteSQL(string sql, Dictionary<string, object> args = null)
        {
            return DbHelperOdbc.ExecuteSql(sql, args);
        }

        public object ExecuteSQLWithReturn(string sql, Dictionary<string, object> args = null)
        {
            return DbHelperOdbc.ExecuteScalar(sql, args);
        }

        /// <summary>
        /// Runs the same SQL once per argument set inside one transaction.
        /// </summary>
        public int ExecuteSQLByTran(string sql, List<Dictionary<string, object>> argsList)
        {
            return DbHelperOdbc.UseTranExecuteSqls(sql, argsList);
        }
    }
}
