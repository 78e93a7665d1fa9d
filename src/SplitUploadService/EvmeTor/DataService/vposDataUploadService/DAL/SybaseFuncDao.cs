/*
 * Reads column metadata for a table from the Sybase catalog view sys.syscolumns, plus the server's
 * current time, through the query helpers inherited from BaseDao. ListColumns is the shared source
 * for the autoincrement-column lookup and the column name-to-type map.
 */
using EvmeTor.DataService.vposDataUploadService.Model.Entity;
using EvmeTor.Market.Core.Dao;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace EvmeTor.DataService.vposDataUploadService.DAL
{
    public class SybaseFuncDao:BaseDao
    {
        /// <summary>
        /// Returns the database server's clock, not the local machine's, as a one-row JObject under
        /// the key CurrentDateTime.
        /// </summary>
        public JObject GetCurrentDate() {
            string sql = "SELECT GETDATE() AS CurrentDateTime;";
           return QuerySingle<JObject>(sql);
        }

        /// <summary>
        /// 获取表的所有列
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public List<SysColumns> ListColumns(string tableName)
        {
            Dictionary<string, object> dic = new Dictionary<string, object> { { "tname", tableName } };
            // The positional ? is bound from the dictionary, and ordering by colno keeps columns
            // in their defined table order.
            string sql = "SELECT * FROM sys.syscolumns WHERE tname =? ORDER BY colno ASC";
            return Query<SysColumns>(sql, dic);
        }
        /// <summary>
        /// 获取指定列信息
        /// </summary>
        /// <param name="colName"></param>
        /// <returns></returns>
        public SysColumns GetColumnInfo(string colName)
        {
            Dictionary<string, object> dic = new Dictionary<string, object> { { "cname", colName } };
            // There is no table filter, so a column name used in several tables matches rows from
            // all of them.
            string sql = "SELECT * FROM sys.syscolumns WHERE cname =? ";
            return QuerySingle<SysColumns>(sql, dic);
        }

        /// <summary>
        /// 获取表有表默认值为autoincrement的列名,一般是主键列
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public string GetColNameOfAutoincrement(string tableName) {
            var cols=this.ListColumns(tableName);
            // Find takes the first match in colno order, so only one column name is returned even
            // if several columns qualify.
            var col=cols.Find(it=>it.DefaultValue== "autoincrement");
            if (col == null) {
                return string.Empty;
            }
            return col.CName;
        }

        /// <summary>
        /// 获取表的所有列信息
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public Dictionary<string,string> GetCols(string tableName) {
            var cols= this.ListColumns(tableName);
            // ToDictionary throws if two rows share the same CName.
            return cols.ToDictionary(it => it.CName, it => it.ColType);
        }
    }
}
