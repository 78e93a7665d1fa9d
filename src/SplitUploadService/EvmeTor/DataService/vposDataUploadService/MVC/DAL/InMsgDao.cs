/*
 * Manages the incoming message table t_in_csmsg. Insert queues rows with status 'R', the count and
 * list methods read rows by status, MarkAsError records a status and message for one id, and
 * Delete removes rows. The JObject-based readers copy only ic_id, ic_status and ic_data into
 * InCsMsg, so Tip and StoreId stay at their defaults.
 */
using EvmeTor.Market.Core.Dao;
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeTor.DataService.vposDataUploadService.Model.Entity;
using Newtonsoft.Json.Linq;

namespace EvmeTor.DataService.vposDataUploadService.MVC.DAL
{
    public class InMsgDao : BaseDao
    {
        public int ListCountByStatus(string status)
        {
            Dictionary<string, object> paras = new Dictionary<string, object>();
            paras.Add("ic_status", status);
            string sql = "SELECT Count(*)  FROM  DBA.t_in_csmsg WHERE ic_status = ?";
            object result = ExecuteSQLWithReturn(sql, paras);
            return Convert.ToInt32(result);
        }

        public List<InCsMsg> ListRecordByStatus(string status)
        {
            Dictionary<string, object> paras = new Dictionary<string, object>();
            paras.Add("ic_status", status);
            string sql = "SELECT * FROM DBA.t_in_csmsg WHERE ic_status = ?";
            List<JObject> cnt = Query<JObject>(sql, paras);
            return cnt.Select(it => new InCsMsg { Id = it.SelectToken("$.ic_id").ToObject<long>(), Status = it.SelectToken("$.ic_status").ToObject<string>(), Data = it.SelectToken("$.ic_data").ToObject<string>() }).ToList();
        }
        public List<InCsMsg> ListPendingTopRecord(int num)
        {
            Dictionary<string, object> paras = new Dictionary<string, object>();
            paras.Add("ic_status1", 'A');
            paras.Add("ic_status2", 'R');
            paras.Add("ic_status3", 'D');
            // Rows in status A, R or D are read here; there is no ORDER BY, so which num rows come
            // back is left to the database.
            string sql = $"SELECT TOP {num} * FROM DBA.t_in_csmsg WHERE (ic_status = ? OR ic_status = ? OR ic_status = ?) AND 1=1";
            List<JObject> cnt = Query<JObject>(sql, paras);
            return cnt.Select(it => new InCsMsg { Id = it.SelectToken("$.ic_id").ToObject<long>(), Status = it.SelectToken("$.ic_status").ToObject<string>(), Data = it.SelectToken("$.ic_data").ToObject<string>() }).ToList();
        }

        public void MarkAsError(long id, string status,string err)
        {
            // Values follow the ? order of status, message, then id; the result of ExecuteSQL is
            // discarded.
            var para = new Dictionary<string, object>();
            para.Add("oc_status", status);
            para.Add("oc_err_msg", err);
            para.Add("oc_id", id);
            var sql = $"UPDATE DBA.t_in_csmsg SET ic_status =?, ic_execute_time = GetDate(), ic_msg=? WHERE ic_id =? ";
            ExecuteSQL(sql, para);
        }

        public int Delete(long id)
        {
            string sql = $"DELETE FROM DBA.t_in_csmsg WHERE ic_id = {id} ";
            int result = ExecuteSQL(sql);
            return result;
        }

        public int Delete(List<long> ids)
        {
            // Ids are comma-joined, so [4, 9] gives IN (4,9); an empty list yields IN ().
            string str = string.Join(",", ids.Select(it => Convert.ToString(it)).ToArray());
            string sql = $"DELETE FROM DBA.t_in_csmsg WHERE ic_id IN (" + str + ")";
            int result = ExecuteSQL(sql);
            return result;
        }

        public int Insert(InCsMsg entity)
        {
            // Overwrites the caller's Status with 'R', so the entity matches the stored row.
            entity.Status = "R";
            var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffffff");
            var para = new Dictionary<string, object>();
            para.Add("ic_data", entity.Data);
          
            para.Add("ic_create_time", now);
            para.Add("ic_store_id", entity.StoreId);
            para.Add("ic_status", entity.Status);
            // ic_id, ic_execute_time, ic_complete_time and ic_msg are inserted as NULL; the ? take
            // data, creation time, store id and status, in that order.
            var sql = "INSERT INTO \"DBA\".\"t_in_csmsg\"(\"ic_id\", \"ic_data\", \"ic_create_time\", \"ic_execute_time\",   \"ic_complete_time\", \"ic_store_id\", \"ic_status\",   \"ic_msg\") VALUES(NULL, ?, ?,NULL,NULL, ?, ?, NULL)";
            return ExecuteSQL(sql, para);
        }


    }
}
