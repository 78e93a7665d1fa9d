/*
 * Checks one store's transactions and reports for a given day against counts and order numbers
 * from a cloud data-upload API. It then passes local table names to
 * MarketService.OnCreateUploadJson with a row finder for each table. The constructor loads the
 * private configuration once and caches the API URLs, merchant, store id and access token, which
 * every later call uses. IsLossTran compares daily transaction counts, and ListLossTrans narrows a
 * shortfall down to the missing order-number and station pairs. CheckMissingReportAsync compares
 * report counts table by table.
 */
using LazyCache;
using LazyCache.Providers;
using Microsoft.AspNetCore.SignalR.Client;
using EvmeTor.DataService.vposDataUploadService.Api;
using EvmeTor.DataService.vposDataUploadService.Configuration;
using EvmeTor.DataService.vposDataUploadService.Exceptions;
using EvmeTor.DataService.vposDataUploadService.Logic.VPOS;
using EvmeTor.DataService.vposDataUploadService.Model.BO;
using EvmeTor.DataService.vposDataUploadService.Model.VO;
using EvmeTor.DataService.vposDataUploadService.Repository;
using EvmeTor.DataService.vposDataUploadService.Service;
using EvmeTor.DataService.vposDataUploadService.Util;
using EvmeTor.Market.Common.Util;
using EvmeTor.Market.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace EvmeTor.DataService.vposDataUploadService.Service.Impl
{

    public class TranOrderServiceImpl
    {

        private static string TAG = "TranOrderRepository";

        /// <summary>
        /// Constructor sets these once from the private configuration; if none is stored they keep
        /// their default values.
        /// </summary>
        private string dataAuthUrl;
        private string merchantId;
        private long storeId;
        private string accessToken;
        private string dataUploadUrl;

        CloudRepository cloudRepository = null;
        AppRepository appRepository = null;
        PaytypeService paytypeService = null;
        MarketService marketDbService = null;

        public TranOrderServiceImpl()
        {
            Constructor();
        }
        /// <summary>
        /// The token is fetched synchronously with GetAwaiter().GetResult(). Creating the service
        /// therefore blocks until GetSavedToken completes, and any exception it raises is thrown
        /// from the constructor.
        /// </summary>
        private void Constructor()
        {
            this.paytypeService = new PaytypeServiceImpl();
            this.marketDbService = new MarketServiceImpl();
            cloudRepository = new CloudRepository();

            appRepository = new AppRepository();
            // true selects the private solution, the copy that AppRepository.SaveConfig(config,
            // true) writes.
            GlobalConfiguration config = appRepository.LoadConfig(true);
            if (config != null)
            {
                this.dataAuthUrl = config.access_token_url;
                this.merchantId = config.merchantId;
                this.storeId = config.store_id;
                this.dataUploadUrl = config.cloud_sync_url;
                this.accessToken = cloudRepository.GetSavedToken(dataAuthUrl, merchantId).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Returns true only when the local count is greater than the cloud count. A null response
        /// throws WebApiException. When the response lacks "$.count", the cloud count becomes -1,
        /// so a local count of 0 still returns true.
        /// </summary>
        public async Task<bool> IsLossTran(DateTime orderDate)
        {
            //2023-08-11
            string dateStr = orderDate.ToString("yyyy-MM-dd");
            DataUploadApi dataUploadApi = ApiService.Instance.GetDataUploadApi(dataUploadUrl);
            JObject respData = await dataUploadApi.GetTranCount(dateStr, storeId, accessToken);
            if (respData == null)
            {
                throw new WebApiException("The 'count' property could not be found.");
            }
            int remoteTranCnt = respData.SelectToken("$.count")?.ToObject<int>() ?? -1;
            // paytypeService.GetCount counts local transactions for the same day that was sent to
            // the API.
            int localTranCnt = paytypeService.GetCount(orderDate);
            // Equal counts, or more records in the cloud, return false.
            return localTranCnt > remoteTranCnt;
        }

        /// <summary>
        /// Returns an empty list when IsLossTran is false, and then skips the order-number request.
        /// Exceptions from IsLossTran pass through unchanged.
        /// </summary>
        public async Task<List<TransVO>> ListLossTrans(DateTime orderDate)
        {
            //2023-08-11
            string dateStr = orderDate.ToString("yyyy-MM-dd");
            List<TransVO> missingOrders = new List<TransVO>();
            bool missing = await IsLossTran(orderDate);
            if (missing)
            {
                DataUploadApi dataUploadApi = ApiService.Instance.GetDataUploadApi(dataUploadUrl);
                JArray respData = await dataUploadApi.GetTransNo(dateStr, storeId, accessToken);
                if (respData == null)
                {
                    throw new WebApiException("The order numbers could not be found.");
                }

                // Each cloud element must carry sale_order_no and station; if one is absent,
                // SelectToken returns null and the ToObject call on it throws.
                List<PaytypeBO> cloudOrders = respData.Select(it => new PaytypeBO()
                {
                    SaleOrderNo = it.SelectToken("$.sale_order_no").ToObject<string>(),
                    Station = it.SelectToken("$.station").ToObject<int>()
                }).ToList();

                List<PaytypeBO> localOrders = paytypeService.ListAll(orderDate);

                // A local order counts as missing when no cloud entry matches both its order
                // number and its station. For example, local (A,1) and (A,2) against cloud (A,1)
                // gives only (A,2). Each local order scans the whole cloud list.
                missingOrders = localOrders
                .Where(record => !cloudOrders.Any(dbRecord =>
                    dbRecord.SaleOrderNo == record.SaleOrderNo &&
                    dbRecord.Station == record.Station))
                .Select(it => new TransVO()
                {
                    SaleOrderNo = it.SaleOrderNo,
                    Station = it.Station
                }).ToList();
            }
            return missingOrders;
        }

        public async Task OnUploadOrderAsync(string orderNo, int station)
        {
            await OnUploadLocalOrderAsync(orderNo, station);
        }

        /// <summary>
        /// Builds 15 DELETE statements that target the database named after storeId, each limited
        /// to one station and order number. They are returned in this order and not run here.
        /// </summary>
        private List<string> CreateDeleteCloudOrderSqls(long storeId, string saleOrderNo, int station)
        {
            string dbName = $"[{storeId}].[dbo]";
            // Doubling single quotes keeps an order number such as O'1 inside the SQL string
            // literal. A null number stays null and is inserted as empty text.
            saleOrderNo = saleOrderNo?.Replace("'", "''");
            List<string> sqls = new List<string>();
           
            // Here the order number is compared with the first 12 characters of pccw_tran_id, not
            // with a whole column.
            sqls.Add($"DELETE FROM {dbName}.[t_pccw_trns] WHERE pccw_stn = {station} AND SUBSTRING(pccw_tran_id, 1, 12) = '{saleOrderNo}'  ");
           
            sqls.Add($"DELETE FROM {dbName}.[t_trn_detail] WHERE station = {station} AND sale_order_no = '{saleOrderNo}'  ");

            sqls.Add($"DELETE FROM {dbName}.[t_pos_tender] WHERE pt_stn_no = {station} AND pt_trn_no = '{saleOrderNo}'  ");

            sqls.Add($"DELETE FROM {dbName}.[t_pos_payment] WHERE pp_station = {station} AND pp_trn_no = '{saleOrderNo}'  ");

            sqls.Add($"DELETE FROM {dbName}.[t_pos_tax_info] WHERE ti_stn = {station} AND ti_trn_no = '{saleOrderNo}'  ");

            sqls.Add($"DELETE FROM {dbName}.[t_loty_trns] WHERE lt_station = {station} AND lt_trn_no = '{saleOrderNo}'  ");

            sqls.Add($"DELETE FROM {dbName}.[t_cmr_deposit] WHERE dpt_cmpl_stn = {station} AND dpt_cmpl_trn = '{saleOrderNo}'  ");

            // t_cmr_deposit is deleted twice, once by the completion station and transaction
            // columns and once by the deposit ones.
            sqls.Add($"DELETE FROM {dbName}.[t_cmr_deposit] WHERE dpt_stn_no = {station} AND dpt_trn_code = '{saleOrderNo}'  ");

            sqls.Add($"DELETE FROM {dbName}.[t_pos_coupon] WHERE cu_station = {station} AND cu_trn = '{saleOrderNo}'  ");

            sqls.Add($"DELETE FROM {dbName}.[t_pos_ticket] WHERE pt_station = {station} AND pt_trn = '{saleOrderNo}'  ");

            sqls.Add($"DELETE FROM {dbName}.[t_pos_subcharge] WHERE ps_stn = {station} AND ps_trn_no = '{saleOrderNo}'  ");

            sqls.Add($"DELETE FROM {dbName}.[t_sales_commission] WHERE cms_stn = {station} AND cms_trn_no = '{saleOrderNo}'  ");

            // These three tables are keyed by a two-digit zero-padded station followed by the
            // order number, read from paytype. For example, station 3 and order X give '03X', and
            // station 12 gives '12X'.
            sqls.Add($"DELETE FROM {dbName}.[t_pos_rewards_issued] WHERE pri_i_trn in (SELECT RIGHT('00' + CONVERT(VARCHAR, station), 2)+sale_order_no FROM {dbName}.paytype WHERE sale_order_no = '{saleOrderNo}' AND station = {station})  ");

            sqls.Add($"DELETE FROM {dbName}.[t_pos_rewards_issued] WHERE pri_r_trn in (SELECT RIGHT('00' + CONVERT(VARCHAR, station), 2)+sale_order_no FROM {dbName}.paytype WHERE sale_order_no = '{saleOrderNo}' AND station = {station})  ");
            sqls.Add($"DELETE FROM {dbName}.[t_parking_voucher] WHERE pv_trn_no in (SELECT RIGHT('00' + CONVERT(VARCHAR, station), 2)+sale_order_no FROM {dbName}.paytype WHERE sale_order_no = '{saleOrderNo}' AND station = {station})  ");

            return sqls;
        }

        /// <summary>
        /// The table list includes paytype and t_cleanup_trn as well as the tables deleted above,
        /// and each table's processer finds its rows with FindDataBy(orderNo, station).
        /// </summary>
        public async Task OnUploadLocalOrderAsync(string orderNo, int station)
        {
            List<string> tableNames = new List<string>() { "t_pccw_trns", "t_trn_detail", "t_pos_tender", "t_pos_payment", "t_pos_tax_info", "t_loty_trns", "t_cmr_deposit", "t_pos_coupon", "t_pos_ticket", "t_pos_subcharge", "t_sales_commission", "t_pos_rewards_issued", "t_parking_voucher","t_cleanup_trn","paytype" };
            // Task.Run moves the synchronous OnCreateUploadJson off the caller's thread; its
            // exceptions surface when this task is awaited.
            await Task.Run(() =>
            {
                this.marketDbService.OnCreateUploadJson(tableNames, (processer) => 
                {
                    return processer.FindDataBy(orderNo, station);
                });
            });
        }

        /// <summary>
        /// Handles only the two report tables, and each table's processer selects its rows with
        /// FindReport for the chosen day.
        /// </summary>
        public async Task OnUploadReportAsync(DateTime selectDate)
        {
            List<string> tableNames = new List<string>() { "t_stn_sum_rpt", "t_dept_sales_rpt" };
            await Task.Run(() =>
            {
                this.marketDbService.OnCreateUploadJson(tableNames, (processer) => 
                {
                    return processer.FindReport(selectDate);
                });
            });
        }

        /// <summary>
        /// Returns true at the first table whose cloud count differs from its local count in either
        /// direction, and false for an empty list. A null response or a missing count_report_lst
        /// throws WebApiException.
        /// </summary>
        public async Task<bool> CheckMissingReportAsync(DateTime selectDate)
        {
            bool missing = false;
            string dateStr = selectDate.ToString("yyyy-MM-dd");
            DataUploadApi dataUploadApi = ApiService.Instance.GetDataUploadApi(dataUploadUrl);
            JObject respData = await dataUploadApi.GetReportCount(dateStr, storeId, accessToken);
            JArray reports = (JArray)respData?.SelectToken("$.count_report_lst");
            if (reports == null)
            {
                throw new WebApiException("The 'count_report_lst' property could not be found.");
            }
            MarketUploadJsonFactory factory = new MarketUploadJsonFactory();
            foreach (var report in reports)
            {
                string tableName = report.SelectToken("$.tbl_name").ToObject<string>();
                long cloudCnt = report.SelectToken("$.cnt").ToObject<long>();
                // The factory builds a processer from each table name the cloud returns, so the
                // cloud decides which tables are checked.
                MarketCreateUploadJsonProcesser processer = factory.CreateProcess(tableName);
                // A null FindReport result counts as 0, so a cloud count of 0 matches it; for
                // example, a cloud count of 5 against 4 local rows marks the report missing.
                long localCnt = processer.FindReport(selectDate)?.Count ?? 0;
                if (cloudCnt != localCnt)
                {
                    missing = true;
                    break;
                }
            }
            return missing;
        }
    }
}
