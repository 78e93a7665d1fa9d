/*
 * Manages the outgoing message queue in t_out_csmsg. Add inserts rows with status 'R', and the
 * list methods read rows in ascending oc_id order: all of them, by table, by id range or in
 * TOP-limited batches. UpdateStatus and Delelte then act on the ids the caller has handled.
 * Numeric ids and counts are written into the SQL text, while string values go through ?
 * placeholders. Rows map onto OutCsMsg by its JsonProperty column names.
 */
using EvmeTor.Market.Core.Dao;
using EvmeTor.DataService.vposDataUploadService.Model.Entity;
using EvmeTor.DataService.vposDataUploadService.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EvmeTor.DataService.vposDataUploadService.DAL
{
    public class OutMsgDao : BaseDao
    {
        public static String TAG = "OutMsgDao";

        public List<OutCsMsg> ListAll()
        {
            // Every pending ('R') row, oldest id first.
            var sql = "SELECT * FROM DBA.t_out_csmsg WHERE oc_status = 'R' order by oc_id";
            return Query<OutCsMsg>(sql);
        }
        public List<OutCsMsg> ListAll(List<long> ids)
        {
            // Ids are joined with commas, so [3, 7] gives "oc_id IN (3,7)"; the list must be
            // non-empty, since an empty one yields IN ().
            string str = string.Join(",", ids.Select(it=>Convert.ToString(it)).ToArray());
            string sql = "SELECT * FROM DBA.t_out_csmsg WHERE oc_id IN ("+str+")";
            return Query<OutCsMsg>(sql);
        }

        public List<OutCsMsg> ListRange(long from ,long to)
        {
            StringBuilder sb = new StringBuilder();
            // Both bounds are inclusive: from 5 to 8 returns pending rows 5, 6, 7 and 8 where they
            // exist.
            sb.Append("SELECT * FROM DBA.t_out_csmsg WHERE oc_status = 'R' ")
                .Append($"AND oc_id >={from} AND oc_id <={to} ")
                .Append($"ORDER BY oc_id");

            return Query<OutCsMsg>(sb.ToString());
        }


        public long GetMixId()
        {
            // Returns the smallest oc_id of any status, or 0 when the table has no rows.
            string sql = $"SELECT ISNULL(min(oc_id), 0) FROM DBA.t_out_csmsg ";
            return (long)ExecuteSQLWithReturn(sql);
        }

        public int Delelte(List<long> ids)
        {
            string str = string.Join(",", ids.Select(it => Convert.ToString(it)).ToArray());
            string sql = $"DELETE FROM DBA.t_out_csmsg WHERE oc_id IN (" + str+")";
            int result = ExecuteSQL(sql);
            return result;
        }

        public List<OutCsMsg> ListRangeFrom(long fromId, int count)
        {
            StringBuilder sb = new StringBuilder();
            // At most count pending rows from fromId inclusive; WHERE 1=1 lets every later
            // condition start with AND.
            sb.Append($"SELECT TOP {count} * FROM DBA.t_out_csmsg WHERE 1=1 ")
                .Append("AND oc_status = 'R' ")
                .Append($"AND oc_id >={fromId} ")
                .Append($"ORDER BY oc_id");

            return Query<OutCsMsg>(sb.ToString());
        }

        public int UpdateStatus(long id,string status,string msg)
        {
            // Values are added in the order of the ? placeholders: status, message, then id.
            var para = new Dictionary<string, object>();
            para.Add("oc_status", status);
            para.Add("oc_err_msg", msg);
            para.Add("oc_id", id);
            var sql = $"UPDATE DBA.t_out_csmsg SET oc_status =?, oc_execute_time = GetDate(), oc_err_msg=? WHERE oc_id =? ";
            return ExecuteSQL(sql,para);
        }


        public int UpdateStatus(List<long> ids, string status)
        {
            string str = string.Join(",", ids.Select(it => Convert.ToString(it)).ToArray());
            var para = new Dictionary<string, object>();
            para.Add("oc_status", status ?? string.Empty);
            // Stamps oc_execute_time with the server's GetDate() for every listed id; a null
            // status is stored as an empty string.
            string sql = "UPDATE DBA.t_out_csmsg SET oc_status = ?, oc_execute_time = GetDate() WHERE oc_id IN (" + str + ")";
            return ExecuteSQL(sql, para);
        }

        public int UpdateStatus(List<long> ids, string status,string reson)
        {
            string str = string.Join(",", ids.Select(it => Convert.ToString(it)).ToArray());
            var para = new Dictionary<string, object>();
            para.Add("oc_status", status ?? string.Empty);
            para.Add("oc_err_msg", reson ?? string.Empty);
            string sql = "UPDATE DBA.t_out_csmsg SET oc_status = ?, oc_execute_time = GetDate(), oc_err_msg=? WHERE oc_id IN (" + str + ")";
            return ExecuteSQL(sql, para);
        }

        /// <summary>
        /// Unlike ListAll, this takes any status, not only 'R'.
        /// </summary>
        public List<OutCsMsg> ListAllStatus(string status)
        {
            var para = new Dictionary<string, object>();
            para.Add("oc_status", status);
            var sql = "SELECT * FROM DBA.t_out_csmsg WHERE oc_status = ? order by oc_id";
            return Query<OutCsMsg>(sql, para);
        }

        public List<OutCsMsg> ListAllNotIn(List<string> keys,int count, long? fromId=null)
        {
            string where = string.Empty;
            var para = new Dictionary<string, object>();
            // Null or empty keys add no table filter.
            if (keys!=null && keys.Count>0)
            {
                // One ? per excluded table, bound as oc_table0, oc_table1 and so on. Keys
                // ["a","b"], count 50 and fromId 10 give TOP 50 rows WHERE oc_status = 'R' AND
                // oc_table NOT IN (?,?) AND oc_id >= 10 order by oc_id.
                string str = string.Join(",", keys.Select(it => "?").ToArray());
                where = "AND oc_table NOT IN (" + str + ") ";
                for (int i = 0; i < keys.Count; i++)
                {
                    para.Add("oc_table" + i, keys[i]);
                }
            }
            if (fromId != null)
            {
                where += $"AND oc_id >= {fromId} ";
            }
            var sql = $"SELECT TOP {count} * FROM DBA.t_out_csmsg WHERE oc_status = 'R' {where} order by oc_id";
            return Query<OutCsMsg>(sql, para);
        }


        /// <summary>
        /// Only oc_table is selected, so each returned OutCsMsg carries just tableName, one per
        /// table with pending rows.
        /// </summary>
        public List<OutCsMsg> ListPendingTable()
        {
            var sql = "SELECT distinct oc_table FROM DBA.t_out_csmsg WHERE oc_status = 'R'";
            return Query<OutCsMsg>(sql);
        }

        /// <summary>
        /// Oldest readCount pending rows of one table; a null table name becomes an empty string
        /// and so matches only rows whose oc_table is empty.
        /// </summary>
        public List<OutCsMsg> ListPedingJob(string tableName,int readCount)
        {
            var para = new Dictionary<string, object>();
            para.Add("oc_table", tableName ?? string.Empty);
            var sql = $"SELECT TOP {readCount} * FROM DBA.t_out_csmsg WHERE oc_status = 'R' AND oc_table =? order by oc_id";
            return Query<OutCsMsg>(sql, para);
        }
        /// <summary>
        /// Oldest cnt pending rows of any table.
        /// </summary>
        public List<OutCsMsg> ListPedingJob(int cnt)
        {
            var sql = $"SELECT TOP {cnt} * FROM DBA.t_out_csmsg WHERE oc_status = 'R' order by oc_id";
            return Query<OutCsMsg>(sql);
        }

        public int Add(OutCsMsg entity)
        {
            // Creation time is sent as a local-time string with microseconds, formatted yyyy-MM-dd
            // HH:mm:ss.ffffff.
            var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffffff");
            var para = new Dictionary<string, object>();
            para.Add("oc_data", entity.Data);
            para.Add("oc_create_time", now);
            para.Add("oc_status", "R");
            para.Add("oc_table", entity.tableName);

            // oc_id, oc_execute_time, oc_err_msg and oc_bin_col are inserted as NULL; the four ?
            // take data, creation time, status 'R' and table, in that order.
            var sql = "INSERT INTO \"DBA\".\"t_out_csmsg\"(\"oc_id\", \"oc_data\", \"oc_create_time\", \"oc_execute_time\", \"oc_status\", \"oc_err_msg\", \"oc_table\", \"oc_bin_col\") VALUES(NULL, ?, ?, NULL, ?, NULL, ?, NULL)";
            return ExecuteSQL(sql,para);
        }

        public List<OutCsMsg> ListPedingJob(string tableName)
        {
            var para = new Dictionary<string, object>();
            para.Add("oc_table", tableName ?? string.Empty);
            var sql = "SELECT * FROM DBA.t_out_csmsg WHERE oc_status = 'R' AND oc_table =? order by oc_id";
            return Query<OutCsMsg>(sql, para);
        }
        public List<OutCsMsg> ListPedingJobExclude(string [] tableNames)
        {
            // Excluded names bind as oc_table0 upward; an empty array yields NOT IN ().
            string str = string.Join(",", tableNames.Select(name => "?").ToArray());
            var para = new Dictionary<string, object>();
            for (int i = 0; i < tableNames.Length; i++)
            {
                para.Add("oc_table" + i, tableNames[i]);
            }
            var sql = "SELECT * FROM DBA.t_out_csmsg WHERE oc_status = 'R' AND  oc_table NOT IN (" + str + ")  order by oc_id";
            return Query<OutCsMsg>(sql, para);
        }
    }

}
