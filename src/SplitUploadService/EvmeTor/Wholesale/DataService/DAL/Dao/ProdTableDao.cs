/*
 * Reads one product row, either by item number (with measure descriptions joined in) or by product
 * code, through the inherited QuerySingle.
 */
using EvmeTor.Wholesale.DataService.DAL.Model.Entity;
using System.Collections.Generic;

namespace EvmeTor.Wholesale.DataService.DAL.Dao
{
    public class ProdTableDao : WholesaleDao<ProdTable>
    {
        public ProdTable FindByItemNo(string itemNumber)
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["item_no"] = itemNumber;
            // dba.t_measure_dsc is joined twice, as a and b, to fetch short descriptions for
            // item_dsc and pkg_dsc. The *= operator is the old outer-join form, so a product with
            // no matching measure still comes back with null descriptions. qo_sp_fl is 'N' when
            // item_type is 'I' and 'Y' for every other type. The aliases must match the column
            // names the mapper looks for on ProdTable.
            var sql = @"select p_code,proname,cpronam,item_pk_ct,c_item_dsc = a.mes_short_dsc,sale_tax,c_pkg_dsc = b.mes_short_dsc,qo_sp_fl = (CASE WHEN item_type = 'I' THEN 'N' ELSE 'Y' END),pkg_3_dim,item_type,amt_type,item_gw,pkg_ct from dba.prodtable,dba.t_measure_dsc a,dba.t_measure_dsc b where item_no = ? and item_dsc *= a.mes_dsc and pkg_dsc *= b.mes_dsc";

            return this.QuerySingle(sql, args);
        }

        public ProdTable FindById(string goodsId)
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["p_code"] = goodsId;
            string sql = @"SELECT * FROM DBA.prodtable WHERE p_code = ? ";
            return this.QuerySingle(sql, args);
        }
    }
}
