/*
 * Reads paytype rows for one order date. It can return their count, the sale order number and
 * station pairs, or the full rows of one order and station. ListAll maps the two selected columns
 * by hand from JObject rows. ListAll2 maps whole rows onto Paytype through its JsonProperty names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EvmeTor.Market.Core.Dao;
using EvmeTor.DataService.vposDataUploadService.Model.Entity;
namespace EvmeTor.DataService.vposDataUploadService.DAL
{
    public class PaytypeDao : BaseDao
    {
        public long GetCount(string orderDate)
        {
            Dictionary<string, object> paras = new Dictionary<string, object>();
            paras.Add("order_date", orderDate);
            string sql = "SELECT Count(*)  FROM  DBA.paytype WHERE order_date = ?";
            object result = ExecuteSQLWithReturn(sql,paras);
            // Count(*) is converted to int and then widened to the long return type.
            return Convert.ToInt32(result);
        }
        public List<Paytype> ListAll(string orderDate)
        {
            Dictionary<string, object> paras = new Dictionary<string, object>();
            paras.Add("order_date", orderDate);
            string sql = "SELECT sale_order_no,station FROM DBA.paytype WHERE order_date = ?";
            List<JObject> cnt = Query<JObject>(sql, paras);
            // Each row's sale_order_no and station tokens are read by JSONPath and copied into a
            // new Paytype.
            return cnt.Select(it => new Paytype { SaleOrderNo=it.SelectToken("$.sale_order_no").ToObject<string>(),Station= it.SelectToken("$.station").ToObject <int>()}).ToList();
        }
        public List<Paytype> ListAll2(string orderDate, string saleOrderNo,int station)
        {
            Dictionary<string, object> paras = new Dictionary<string, object>();
            paras.Add("order_date", orderDate);
            paras.Add("sale_order_no", saleOrderNo);
            paras.Add("station", station);
            string sql = "SELECT * FROM DBA.paytype WHERE order_date = ? AND sale_order_no = ? AND station =? ";
            var list = Query<Paytype>(sql, paras);
            return list;
        }
    }
}
