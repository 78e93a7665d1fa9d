/*
 * Maps table names to processors that each query one Sybase table and return the rows for an order
 * or a report date as JObject lists. A caller passes a table name to CreateProcess, which runs the
 * registered constructor and returns a new processor. The caller then calls FindDataBy with an
 * order number and station for order tables, or FindReport with a date for the two report tables,
 * because the base version of the other method throws. Every query is built from fixed SQL with ?
 * markers plus a dictionary of values, and runs through a new SybaseFuncDao on each call.
 */
using EvmeTor.DataService.vposDataUploadService.DAL;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace EvmeTor.DataService.vposDataUploadService.Logic.VPOS
{
    /// <summary>
    /// 每个处理器只需要返回要上传的json对象即可，这边会把它作用至相对应的上传报文中
    /// </summary>
    public class MarketUploadJsonFactory
    {
        /// <summary>
        /// Keys are the TABLE_NAME values read when the factory is built and are compared
        /// case-sensitively. Each value is a constructor delegate, so every CreateProcess call gets
        /// its own instance.
        /// </summary>
        private readonly Dictionary<string, Func<MarketCreateUploadJsonProcesser>> _processMap;

        public MarketUploadJsonFactory()
        {
            // Built with collection-initializer Add calls, so two processors sharing a TABLE_NAME
            // would make this constructor throw ArgumentException.
            _processMap = new Dictionary<string, Func<MarketCreateUploadJsonProcesser>>()
        {
            { ProcessTablePccwTrns.TABLE_NAME, () => new ProcessTablePccwTrns() },
            { ProcessTableTrnDetail.TABLE_NAME, () => new ProcessTableTrnDetail() },
            { ProcessTablePosTender.TABLE_NAME, () => new ProcessTablePosTender() },
            { ProcessTablePosPayment.TABLE_NAME, () => new ProcessTablePosPayment() },
            { ProcessTablePosTaxInfo.TABLE_NAME, () => new ProcessTablePosTaxInfo() },
            { ProcessTableLotyTrns.TABLE_NAME, () => new ProcessTableLotyTrns() },
            { ProcessTableCmrDeposit.TABLE_NAME, () => new ProcessTableCmrDeposit() },
            { ProcessTablePosCoupon.TABLE_NAME, () => new ProcessTablePosCoupon() },
            { ProcessTablePosTicket.TABLE_NAME, () => new ProcessTablePosTicket() },
            { ProcessTableSubcharge.TABLE_NAME, () => new ProcessTableSubcharge() },
            { ProcessTableSalesCommission.TABLE_NAME, () => new ProcessTableSalesCommission() },
            { ProcessTablePosRewardsIssued.TABLE_NAME, () => new ProcessTablePosRewardsIssued() },
            { ProcessTableParkingVoucher.TABLE_NAME, () => new ProcessTableParkingVoucher() },
            { ProcessTableCleanUpTrn.TABLE_NAME, () => new ProcessTableCleanUpTrn() },
            { ProcessTablePaytype.TABLE_NAME, () => new ProcessTablePaytype() },
            { ProcessTableStnSumRpt.TABLE_NAME, () => new ProcessTableStnSumRpt() },
            { ProcessTableDeptSaleRpt.TABLE_NAME, () => new ProcessTableDeptSaleRpt() }
        };
        }

        /// <summary>
        /// Returns a new processor only on an exact key match; for example, "t_pos_tender" yields a
        /// ProcessTablePosTender. An unknown name throws ArgumentException, and a null name throws
        /// ArgumentNullException from ContainsKey.
        /// </summary>
        internal MarketCreateUploadJsonProcesser CreateProcess(string type)
        {
            if (_processMap.ContainsKey(type))
            {
                return _processMap[type]();
            }

            throw new ArgumentException("Invalid type", nameof(type));
        }
    }

    public class ProcessTablePccwTrns : BaseMarketCreateUploadJsonProcesser
    {
        /// <summary>
        /// Serves as both the factory key and the table name in the SQL, so one change affects
        /// both.
        /// </summary>
        public static string TABLE_NAME = "t_pccw_trns";

        /// <summary>
        /// Matches rows by station and transaction id; the dictionary lists the values in the same
        /// order as the ? markers, station first, then order number.
        /// </summary>
        public override List<JObject> FindDataBy(string orderNo, int station)
        {
            var sql = "SELECT * FROM DBA." + TABLE_NAME + " WHERE pccw_stn = ? AND pccw_tran_id = ?";
            var param = new Dictionary<string, object> {
                { "pccw_stn", station },
                { "pccw_tran_id", orderNo }
            };
            return new SybaseFuncDao().Query<JObject>(sql, param);
        }
    }

    public class ProcessTableTrnDetail : BaseMarketCreateUploadJsonProcesser
    {
        public static string TABLE_NAME = "t_trn_detail";

        public override List<JObject> FindDataBy(string orderNo, int station)
        {
            // Uses the same station and sale_order_no pair as ProcessTablePaytype, while the other
            // order tables use their own column names for these two values.
            var sql = "SELECT * FROM DBA." + TABLE_NAME + " WHERE station = ? AND sale_order_no = ?";
            var param = new Dictionary<string, object> {
                { "station", station },
                { "sale_order_no", orderNo }
            };
            return new SybaseFuncDao().Query<JObject>(sql, param);
        }
    }
    //pos_tender
    public class ProcessTablePosTender : BaseMarketCreateUploadJsonProcesser
    {
        public static string TABLE_NAME = "t_pos_tender";

        public override List<JObject> FindDataBy(string orderNo, int station)
        {
            var sql = "SELECT * FROM DBA." + TABLE_NAME + " WHERE pt_stn_no = ? AND pt_trn_no = ?";
            var param = new Dictionary<string, object> {
                { "pt_stn_no", station },
                { "pt_trn_no", orderNo }
            };
            return new SybaseFuncDao().Query<JObject>(sql, param);
        }
    }

    public class ProcessTablePosPayment : BaseMarketCreateUploadJsonProcesser
    {
        public static string TABLE_NAME = "t_pos_payment";

        public override List<JObject> FindDataBy(string orderNo, int station)
        {
            var sql = "SELECT * FROM DBA." + TABLE_NAME + " WHERE pp_station = ? AND pp_trn_no = ?";
            var param = new Dictionary<string, object> {
                { "pp_station", station },
                { "pp_trn_no", orderNo }
            };
            return new SybaseFuncDao().Query<JObject>(sql, param);
        }
    }

    public class ProcessTablePosTaxInfo : BaseMarketCreateUploadJsonProcesser
    {
        public static string TABLE_NAME = "t_pos_tax_info";

        public override List<JObject> FindDataBy(string orderNo, int station)
        {
            var sql = "SELECT * FROM DBA." + TABLE_NAME + " WHERE ti_stn = ? AND ti_trn_no = ?";
            var param = new Dictionary<string, object> {
                { "ti_stn", station },
                { "ti_trn_no", orderNo }
            };
            return new SybaseFuncDao().Query<JObject>(sql, param);
        }
    }

    public class ProcessTableLotyTrns : BaseMarketCreateUploadJsonProcesser
    {
        public static string TABLE_NAME = "t_loty_trns";

        public override List<JObject> FindDataBy(string orderNo, int station)
        {
            var sql = "SELECT * FROM DBA." + TABLE_NAME + " WHERE lt_station = ? AND lt_trn_no = ?";
            var param = new Dictionary<string, object> {
                { "lt_station", station },
                { "lt_trn_no", orderNo }
            };
            return new SybaseFuncDao().Query<JObject>(sql, param);
        }
    }

    public class ProcessTableCmrDeposit : BaseMarketCreateUploadJsonProcesser
    {
        public static string TABLE_NAME = "t_cmr_deposit";

        public override List<JObject> FindDataBy(string orderNo, int station)
        {
            // Returns a deposit row when either the pair (dpt_cmpl_stn, dpt_cmpl_trn) or the pair
            // (dpt_stn_no, dpt_trn_code) equals the station and order number; a row matching both
            // pairs is still returned only once.
            var sql = "SELECT * FROM DBA." + TABLE_NAME + " WHERE (dpt_cmpl_stn = ? AND dpt_cmpl_trn = ?) OR " + 
                " (dpt_stn_no = ? AND dpt_trn_code = ?)";
            // Station and order number each appear twice because the OR repeats both conditions.
            // The keys must differ because a Dictionary rejects duplicate keys, and they are
            // listed in marker order.
            var param = new Dictionary<string, object>
            {
                { "dpt_cmpl_stn", station },
                { "dpt_cmpl_trn", orderNo },
                { "dpt_stn_no", station },
                { "dpt_trn_code", orderNo }
            };
            return new SybaseFuncDao().Query<JObject>(sql, param);
        }
    }

    public class ProcessTablePosCoupon : BaseMarketCreateUploadJsonProcesser
    {
        public static string TABLE_NAME = "t_pos_coupon";

        public override List<JObject> FindDataBy(string orderNo, int station)
        {
            var sql = "SELECT * FROM DBA." + TABLE_NAME + " WHERE cu_station = ? AND cu_trn = ?";
            var param = new Dictionary<string, object> {
                { "cu_station", station },
                { "cu_trn", orderNo }
            };
            return new SybaseFuncDao().Query<JObject>(sql, param);
        }
    }

    public class ProcessTablePosTicket : BaseMarketCreateUploadJsonProcesser
    {
        public static string TABLE_NAME = "t_pos_ticket";

        public override List<JObject> FindDataBy(string orderNo, int station)
        {
            // Despite the shared pt_ prefix, these columns are pt_station and pt_trn, not the
            // pt_stn_no and pt_trn_no of ProcessTablePosTender, so the two queries cannot be
            // swapped.
            var sql = "SELECT * FROM DBA." + TABLE_NAME + " WHERE pt_station = ? AND pt_trn = ?";
            var param = new Dictionary<string, object> {
                { "pt_station", station },
                { "pt_trn", orderNo }
            };
            return new SybaseFuncDao().Query<JObject>(sql, param);
        }
    }

    public class ProcessTableSubcharge : BaseMarketCreateUploadJsonProcesser
    {
        public static string TABLE_NAME = "t_pos_subcharge";

        public override List<JObject> FindDataBy(string orderNo, int station)
        {
            var sql = "SELECT * FROM DBA." + TABLE_NAME + " WHERE ps_stn = ? AND ps_trn_no = ?";
            var param = new Dictionary<string, object> {
                { "ps_stn", station },
                { "ps_trn_no", orderNo }
            };
            return new SybaseFuncDao().Query<JObject>(sql, param);
        }
    }

    public class ProcessTableSalesCommission : BaseMarketCreateUploadJsonProcesser
    {
        public static string TABLE_NAME = "t_sales_commission";

        public override List<JObject> FindDataBy(string orderNo, int station)
        {
            var sql = "SELECT * FROM DBA." + TABLE_NAME + " WHERE cms_stn = ? AND cms_trn_no = ?";
            var param = new Dictionary<string, object> {
                { "cms_stn", station },
                { "cms_trn_no", orderNo }
            };
            return new SybaseFuncDao().Query<JObject>(sql, param);
        }
    }

    public class ProcessTablePosRewardsIssued : BaseMarketCreateUploadJsonProcesser
    {
        public static string TABLE_NAME = "t_pos_rewards_issued";

        public override List<JObject> FindDataBy(string orderNo, int station)
        {
            var sourceKeyName1 = "pri_i_trn";
            var sourceKeyName2 = "pri_r_trn";
            // The subquery turns each matching paytype row into a two-digit station prefix
            // followed by the order number. Station 3 with order "12345" gives RIGHT('003', 2) +
            // "12345" = "0312345"; station 123 keeps only "23".
            var sourceSuffix = " IN (SELECT RIGHT('00' + CONVERT(VARCHAR, station), 2)+sale_order_no FROM DBA.paytype WHERE sale_order_no = ? AND station = ?)";
            var sourceKey1 = sourceKeyName1 + sourceSuffix;
            var sourceKey2 = sourceKeyName2 + sourceSuffix;
            // A reward row is returned if either pri_i_trn or pri_r_trn equals that composite key;
            // the subquery appears twice, so four values are needed.
            var sql = "SELECT * FROM DBA." + TABLE_NAME + " WHERE " + sourceKey1 + " OR " + sourceKey2;
            // sale_order_no1 and station2 are separate keys for the second copy of the subquery,
            // because a Dictionary cannot hold the same key twice. The order follows the markers:
            // order number, station, order number, station.
            var param = new Dictionary<string, object> {
                { "sale_order_no", orderNo },
                { "station", station },
                { "sale_order_no1", orderNo },
                { "station2", station }
            };
            return new SybaseFuncDao().Query<JObject>(sql, param);
        }
    }

    public class ProcessTableParkingVoucher : BaseMarketCreateUploadJsonProcesser
    {
        public static string TABLE_NAME = "t_parking_voucher";

        public override List<JObject> FindDataBy(string orderNo, int station)
        {
            // Uses the same composite station-plus-order key as ProcessTablePosRewardsIssued, but
            // against the single column pv_trn_no, so only two values are needed.
            const string SOURCE_KEY = "pv_trn_no";
            const string SOURCE_SUFFIX = " IN (SELECT RIGHT('00' + CONVERT(VARCHAR, station), 2)+sale_order_no FROM DBA.paytype WHERE sale_order_no = ? AND station = ?)";
            const string sourceKey = SOURCE_KEY + SOURCE_SUFFIX;
            var sql = "SELECT * FROM DBA." + TABLE_NAME + " WHERE " + sourceKey + " ";
            var param = new Dictionary<string, object> {
                { "sale_order_no", orderNo },
                { "station", station }
            };
            return new SybaseFuncDao().Query<JObject>(sql, param);
        }
    }

    public class ProcessTableCleanUpTrn : BaseMarketCreateUploadJsonProcesser
    {
        public static string TABLE_NAME = "t_cleanup_trn";

        public override List<JObject> FindDataBy(string orderNo, int station)
        {
            // Does not use TABLE_NAME and returns selected columns instead of SELECT *. Each
            // detail line of the order is paired with cleanup rows that have the same item code
            // and a location equal to the station. Because WHERE compares tcu.cu_date with
            // pt.order_date, a detail line without a paytype row is dropped even though that join
            // is LEFT. An item that appears on several detail lines returns its cleanup rows once
            // per line.
            string sql = @" 
               SELECT 
                    cu_item,
                    convert(varchar(20), tcu.cu_date,23) as cu_date,
                    cu_loc,
                    cu_trn_type,
                    cu_qty,
                    cu_sett_qty,
                    cu_amt,
                    cu_cost 
                FROM 
                    dba.t_trn_detail td
                JOIN 
                    dba.t_cleanup_trn tcu
                    ON td.p_code = tcu.cu_item    
                    AND td.station = tcu.cu_loc   
                LEFT JOIN 
                    dba.paytype pt
                    ON td.sale_order_no = pt.sale_order_no
                    AND td.station = pt.station
                WHERE 
                    td.sale_order_no = ? 
                    AND td.station = ?
                    AND tcu.cu_date = pt.order_date; 
            ";
            // Values follow marker order: the order number for td.sale_order_no, then the station
            // for td.station.
            var param = new Dictionary<string, object> {
                { "sale_order_no", orderNo },
                { "station", station }
            };
            return new SybaseFuncDao().Query<JObject>(sql, param);
        }
    }

    public class ProcessTablePaytype : BaseMarketCreateUploadJsonProcesser
    {
        public static string TABLE_NAME = "paytype";

        public override List<JObject> FindDataBy(string orderNo, int station)
        {
            // Reads the order's paytype rows; this same table supplies the composite key used by
            // the rewards and parking voucher queries.
            var sql = "SELECT * FROM DBA." + TABLE_NAME + " WHERE station = ? AND sale_order_no = ?";
            var param = new Dictionary<string, object> {
                { "station", station },
                { "sale_order_no", orderNo }
            };
            return new SybaseFuncDao().Query<JObject>(sql, param);
        }
    }

    public class ProcessTableStnSumRpt : BaseMarketCreateUploadJsonProcesser
    {
        public static string TABLE_NAME = "t_stn_sum_rpt";
        /// <summary>
        /// Overrides FindReport only, so calling FindDataBy on this processor throws
        /// NotImplementedException from the base class.
        /// </summary>
        public override List<JObject> FindReport(DateTime searchDate)
        {
            // 1=1 is always true and has no effect. The date is sent as a year-month-day string,
            // so the time part of searchDate plays no part.
            var sql = "SELECT * FROM DBA." + TABLE_NAME + " WHERE 1=1 AND ss_date = ? ";
            var param = new Dictionary<string, object> {
                { "ss_date", searchDate.ToString("yyyy-MM-dd") },
            };
            return new SybaseFuncDao().Query<JObject>(sql, param);
        }
    }

    public class ProcessTableDeptSaleRpt : BaseMarketCreateUploadJsonProcesser
    {
        public static string TABLE_NAME = "t_dept_sales_rpt";
        public override List<JObject> FindReport(DateTime searchDate)
        {
            // Works like ProcessTableStnSumRpt but filters on dsr_date; the extra space after 1=1
            // has no effect.
            var sql = "SELECT * FROM DBA." + TABLE_NAME + " WHERE 1=1  AND dsr_date = ? ";
            var param = new Dictionary<string, object> {
                { "dsr_date", searchDate.ToString("yyyy-MM-dd") },
            };
            return new SybaseFuncDao().Query<JObject>(sql, param);
        }
    }

}
