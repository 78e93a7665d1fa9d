/*
 * Reads and writes quote header rows in DBA.t_quote_lst. Lookups and date-range listing use
 * parameterized queries through the base class. Insert gets the new identity from the base
 * InsertWithReturnAutoincrement. UpdateCustom builds a full UPDATE from the entity plus the
 * current company location and runs it directly through DbHelperOdbc.
 */
using EvmeTor.Core.Common.Database;
using EvmeTor.Market.Core.Database.Helper;
using EvmeTor.Wholesale.DataService.DAL.Model.Entity;
using SummitDataService;
using System;
using System.Collections.Generic;
using System.Text;

namespace EvmeTor.Wholesale.DataService.DAL.Dao
{
    public class QuoteDao : WholesaleDao<Quote>
    {
        /// <summary>
        /// Looks the quote up by qo_no, which is a different column from the qo_id used by
        /// UpdateCustom. Returns null when no row matches.
        /// </summary>
        public Quote FindById(long id)
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["qo_no"] = id;
            string sql = @"SELECT * FROM DBA.t_quote_lst  WHERE qo_no = ?";
            return this.QuerySingle(sql, args);
        }

        public bool Insert(Quote entity, out long identity, string orderStatus)
        {
            identity =Convert.ToInt64(this.InsertWithReturnAutoincrement(entity));
            return true;
        }

        public bool UpdateCustom(Quote entity)
        {
            // Both dates are formatted as text before being passed to DBValueConvert.ToDBDate. A
            // null DeliveryDate is passed on as an empty string.
            var quoteDate = entity.QuoteDate.ToString("yyyy-MM-dd HH:mm:ss");
            var deliveryDate = entity.DeliveryDate?.ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty;

            // The company location is read anew on every call and written to qo_loc. Each update
            // therefore stamps the current location, whatever value the entity held.
            var loc = new WholesaleDBManager().getCompanyLoc();

            var sql = new StringBuilder();
            sql.Append(@" UPDATE DBA.t_quote_lst set  ");
            sql.Append($" qo_date = {DBValueConvert.ToDBString(DBValueConvert.ToDBDate(quoteDate))},");
            sql.Append($" qo_cust_no = {DBValueConvert.ToDBString(entity.CustomerNumber)},");
            sql.Append($" qo_cleared_fl = {DBValueConvert.ToDBString(entity.ClearedFlag)},");
            sql.Append($" qo_ref = {DBValueConvert.ToDBString(entity.ReferenceNumber)},");
            sql.Append($" qo_total = {DBValueConvert.ToDBNumber(entity.Total)},");
            sql.Append($" qo_memo = {DBValueConvert.ToDBString(entity.Memo)},");
            sql.Append($" qo_sales_no = {DBValueConvert.ToDBNumber(entity.SalesNumber)},");
            sql.Append($" qo_cmr_nm = {DBValueConvert.ToDBString(entity.CustomerName)},");
            sql.Append($" qo_cmr_cnm = {DBValueConvert.ToDBString(entity.CustomerCompanyName)},");
            sql.Append($" qo_cmr_addr = {DBValueConvert.ToDBString(entity.CustomerAddress)},");
            sql.Append($" qo_cmr_city = {DBValueConvert.ToDBString(entity.CustomerCity)},");
            sql.Append($" qo_cmr_st = {DBValueConvert.ToDBString(entity.CustomerState)},");
            sql.Append($" qo_cmr_zip = {DBValueConvert.ToDBString(entity.CustomerZip)},");
            sql.Append($" qo_loc = {DBValueConvert.ToDBNumber(loc)},");
            // updt_time takes the database server time.
            sql.Append($" updt_time = GETDATE(),");
            sql.Append($" qo_delvy_date = {DBValueConvert.ToDBString(DBValueConvert.ToDBDate(deliveryDate))},");
            sql.Append($" qo_shp_nm = {DBValueConvert.ToDBString(entity.ShipName)},");
            sql.Append($" qo_shp_cnm = {DBValueConvert.ToDBString(entity.ShipCompanyName)},");
            sql.Append($" qo_shp_addr = {DBValueConvert.ToDBString(entity.ShipAddress)},");
            sql.Append($" qo_shp_city = {DBValueConvert.ToDBString(entity.ShipCity)},");
            sql.Append($" qo_shp_st = {DBValueConvert.ToDBString(entity.ShipState)},");
            sql.Append($" qo_shp_zip = {DBValueConvert.ToDBString(entity.ShipZip)},");
            sql.Append($" qo_ship_via = {DBValueConvert.ToDBNumber(entity.ShipVia)}");
            // entity.Id is placed in the statement as a number, and the row is matched by qo_id.
            sql.Append($" WHERE qo_id = {entity.Id}");
            var sqlText = sql.ToString();

            // Returns false when no row has that qo_id, for example when the quote was deleted.
            var lines = DbHelperOdbc.ExecuteSql(sqlText);
            return lines > 0;
        }

        /// <summary>
        /// Both bounds are inclusive and are passed as strings, unconverted. args holds start
        /// before end, the same order as the placeholders. Returns null when the dataset has no
        /// table. This overload takes two arguments, so the parameterless base ListAll stays
        /// reachable.
        /// </summary>
        public List<Quote> ListAll(string start, string end)
        {
            var sql = "SELECT * FROM DBA.t_quote_lst WHERE qo_date >= ? AND qo_date <= ? ";
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["start"] = start;
            args["end"] = end;

            return this.Query(sql, args);
        }
    }
}
