/*
 * Finds ship-via rows by exact sh_via_name, returning either the whole row or only its ShViaNo.
 */
using EvmeTor.Wholesale.DataService.DAL.Model.Entity;
using System.Collections.Generic;

namespace EvmeTor.Wholesale.DataService.DAL.Dao
{
    public class ShipViaDao : WholesaleDao<ShipVia>
    {
        /// <summary>
        /// The single value sits under the key "args" and fills the lone placeholder. Returns null
        /// when no row has that name.
        /// </summary>
        public int? GetIdByShipViaName(string shipvia)
        {
            var sql = "SELECT * FROM DBA.t_ship_via WHERE sh_via_name = ?";
            Dictionary<string, object> parameter = new Dictionary<string, object>();
            parameter.Add("args", shipvia);

            var result = this.QuerySingle(sql, parameter);
            return result?.ShViaNo;
        }

        public ShipVia FindByShipViaName(string shipvia)
        {
            var sql = @"SELECT * FROM DBA.t_ship_via WHERE sh_via_name = ?";
            Dictionary<string, object> parameter = new Dictionary<string, object>();
            parameter.Add("args", shipvia);

            return this.QuerySingle(sql, parameter);
        }
    }
}
