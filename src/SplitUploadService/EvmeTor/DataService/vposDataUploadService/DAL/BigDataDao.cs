/*
 * Reads one large binary or text value from a database row through BaseDao's ExecuteSQLWithReturn.
 * The generic readers build a SELECT from a table name, a column list and a dictionary. The
 * dictionary keys become WHERE columns and its values are passed as the parameters. A DBNull
 * result becomes null for bytes or an empty string for text.
 */
using EvmeTor.Market.Core.Dao;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvmeTor.DataService.vposDataUploadService.DAL
{
    public class BigDataDao : BaseDao
    {
        public byte[] GetItemMediaByCode(string code, int type)
        {
            var paras = new Dictionary<string, object>();
            paras.Add("md_code", code ?? string.Empty);
            paras.Add("md_type", type);
            var val = ExecuteSQLWithReturn("SELECT md_pic FROM DBA.t_item_media WHERE md_code=? AND md_type=?", paras);

            // A DBNull picture becomes null; any other value is cast to byte[].
            return Convert.IsDBNull(val)? null : (byte[])val;
        }

        private object GetBigDataFromDatabase(string tableName, string columns, Dictionary<string,object> uniqueValue)
        {
            // Keys are joined with AND, so {a:1, b:2} gives "WHERE a = ? AND b = ? "; an empty
            // dictionary leaves a bare WHERE.
            string sql = "SELECT "+columns +" FROM DBA."+tableName+" ";
            //筛选条件
            string whereClause = "WHERE"+ string.Join("AND", uniqueValue.Select(col => " "+col.Key+" = ? "));
            sql += whereClause;
            return  ExecuteSQLWithReturn(sql,uniqueValue);
        }

        public byte[] GetBytesFromDatabase(string tableName, string columns, Dictionary<string, object> uniqueValue)
        {
            var val = GetBigDataFromDatabase(tableName, columns, uniqueValue);
            return Convert.IsDBNull(val) ? null : (byte[])val;
        }

        public string GetBigStringFromDatabase(string tableName, string columns, Dictionary<string, object> uniquePair)
        {
            var val = GetBigDataFromDatabase(tableName, columns, uniquePair);
            return Convert.IsDBNull(val) ? string.Empty : (string)val;
        }
    }
}
