/*
 * Builds and runs SQL for item lot rows. InsertItemLot and UpdateItemLot only return statement
 * text, and the caller runs it. FindBy runs a parameterized query through the inherited
 * QuerySingle and maps the row onto ItemLot.
 */
using EvmeTor.Core.Common.Database;
using EvmeTor.Market.Core.Database.Helper;
using EvmeTor.Wholesale.DataService.DAL.Model.Entity;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EvmeTor.Wholesale.DataService.DAL.Dao
{
    public class ItemLotDao : WholesaleDao<ItemLot>
    {
        /// <summary>
        /// The VALUES list must follow the column list position by position. The qty value fills
        /// both lot_qty and lot_remain, so a new lot starts with its whole quantity remaining.
        /// lot_date comes from the database server clock, not from the caller.
        /// </summary>
        public string InsertItemLot(int item_lot_id, string relatedItemCode, decimal? qty, decimal? cost, decimal? aval)
        {
            StringBuilder Sb = new StringBuilder();

            Sb.Append(@"INSERT INTO DBA.t_item_lot (lot_no,lot_item,lot_date,lot_cost,lot_qty,lot_remain,lot_vdr_no,lot_hold,lot_sug_sale_dt,lot_adj_fl,lot_exp_date,lot_aval ) VALUES ( ");
            Sb.Append(DBValueConvert.ToDBNumber(item_lot_id) + ",");
            Sb.Append(DBValueConvert.ToDBString(relatedItemCode) + ",");
            Sb.Append("Getdate(), ");
            Sb.Append(DBValueConvert.ToDBNumber(cost) + ",");
            Sb.Append(DBValueConvert.ToDBNumber(qty) + ",");
            Sb.Append(DBValueConvert.ToDBNumber(qty) + ",");
            // These five literals fill, in order, lot_vdr_no, lot_hold, lot_sug_sale_dt,
            // lot_adj_fl and lot_exp_date. The lot is written with lot_hold 'N', which is the
            // state UpdateItemLot requires.
            Sb.Append("null,'N',null,'N',null,");
            Sb.Append(DBValueConvert.ToDBNumber(aval));
            Sb.Append(")");

            return Sb.ToString();
        }


        /// <summary>
        /// Sets lot_qty, lot_remain and lot_aval all to the same qty, restamps lot_date and
        /// replaces lot_cost. The lot_hold = 'N' condition means a held lot matches no row, and the
        /// statement then changes nothing.
        /// </summary>
        public string UpdateItemLot(int item_lot_id, string relatedItemCode, decimal? qty, decimal? cost)
        {
            StringBuilder Sb = new StringBuilder();
            Sb.Append("UPDATE DBA.t_item_lot ");
            Sb.Append("SET ");
            Sb.Append("lot_qty = " + DBValueConvert.ToDBNumber(qty) + ",");
            Sb.Append("lot_remain =  " + DBValueConvert.ToDBNumber(qty) + ",");
            Sb.Append("lot_aval = " + DBValueConvert.ToDBNumber(qty) + ",");
            Sb.Append("lot_date = Getdate(),");
            Sb.Append("lot_cost = " + DBValueConvert.ToDBNumber(cost));
            Sb.Append(" WHERE lot_item = " + DBValueConvert.ToDBString(relatedItemCode));
            Sb.Append(" AND lot_no = " + DBValueConvert.ToDBNumber(item_lot_id));
            Sb.Append(" AND lot_hold = 'N' ");

            return Sb.ToString();
        }


        /// <summary>
        /// The two placeholders are positional, and args receives lot_no before lot_item in that
        /// same order. Returns null when the result table has no rows.
        /// </summary>
        public ItemLot FindBy(long itemLotId, string itemNo)
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["lot_no"] = itemLotId;
            args["lot_item"] = itemNo;
            string sql = @"SELECT * FROM DBA.t_item_lot WHERE lot_no =? AND lot_item=? ";
            return this.QuerySingle(sql, args);
        }
    }
}
