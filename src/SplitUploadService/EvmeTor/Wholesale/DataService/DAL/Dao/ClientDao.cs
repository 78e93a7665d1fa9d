/*
 * Loads one client row from DBA.client whose ccode equals the given code, binding the code to the
 * query's single ? placeholder.
 */
using EvmeTor.Wholesale.DataService.DAL.Model.Entity;
using System;
using System.Collections.Generic;

namespace EvmeTor.Wholesale.DataService.DAL.Dao
{
    public class ClientDao : WholesaleDao<Client>
    {
        public Client FindById(string code)
        {
            var param = new Dictionary<string, Object>();
            param["ccode"] = code;

            var sql = "SELECT * FROM DBA.client WHERE ccode =? ";
            return QuerySingle(sql, param);
        }
    }
}
