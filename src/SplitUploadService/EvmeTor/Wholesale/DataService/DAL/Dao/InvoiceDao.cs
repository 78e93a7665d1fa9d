/*
 * Loads one invoice from DBA.t_invoice_lst by its numeric inv_id, bound to the query's single ?
 * placeholder.
 */
using EvmeTor.Wholesale.DataService.DAL.Model.Entity;
using System;
using System.Collections.Generic;

namespace EvmeTor.Wholesale.DataService.DAL.Dao
{
    public class InvoiceDao : WholesaleDao<Invoice>
    {
        public Invoice FindById(long id)
        {
            var param = new Dictionary<string, Object>();
            param["inv_id"] = id;

            var sql = "SELECT * FROM DBA.t_invoice_lst WHERE inv_id =? ";
            return QuerySingle(sql, param);
        }
    }
}
