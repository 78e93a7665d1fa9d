/*
 * Data access for the outbound message backup table. It saves history rows with
 * WholesaleDao.InsertOrUpdate and deletes rows by request id, either through one inline IN list or
 * through per-id parameterized deletes.
 */
using EvmeTor.DataService.vposDataUploadService.Model.Entity;
using EvmeTor.Market.Core.Dao;
using EvmeTor.Wholesale.DataService.DAL.Dao;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvmeTor.DataService.vposDataUploadService.Repository
{
    public class OutMsgBkupRepository : WholesaleDao<OutCsMsgBkup>
    {
        private BaseDao baseDao = new BaseDao();
        public bool AddAllHistory(List<OutCsMsgBkup> bos)
        {
           return base.InsertOrUpdate(bos) > 0;  
        }

        [Obsolete]
        public int RemoveAll(List<string> reqIds)
        {
            // Single quotes inside each id are doubled, so ab'c is written as 'ab''c', and the ids
            // are joined into one IN list.
            var reqIdsStr = string.Join(",", reqIds.Select(it=>$"'{Convert.ToString(it)?.Replace("'", "''")}'").ToArray());
            var sql = $"DELETE FROM DBA.t_out_csmsg_bkup WHERE ob_req_id IN ({reqIdsStr})";
            var fins = baseDao.ExecuteSQL(sql);
            return fins;
        }

        /// <summary>
        /// The same parameterized delete runs once per request id inside one ExecuteSQLByTran call,
        /// and the DAO's count is returned as is.
        /// </summary>
        public int RemoveAllBkup(List<string> reqIds)
        {
            var sql = "DELETE FROM DBA.t_out_csmsg_bkup WHERE ob_req_id = ?";
            var paramList = reqIds.Select(it =>
            {
                return new Dictionary<string, object>() { { "ob_req_id", it } };
            }).ToList();
            var fins = baseDao.ExecuteSQLByTran(sql, paramList);
            return fins;
        }
    }
}
