/*
 * Reads the company's location code from the company table.
 */
using EvmeTor.Market.Core.Database.Helper;
using System;

namespace SummitDataService
{
    /// <summary>
    /// 公司资料.
    /// </summary>
    public class WholesaleDBManager
    {
        /// <summary>
        /// 本公司的地点编号 (DBA.t_company), 没有时为 null.
        /// </summary>
        public int? getCompanyLoc()
        {
            var loc = DbHelperOdbc.ExecuteScalar("SELECT co_loc FROM DBA.t_company");
            // The scalar may come back as null or DBNull, and both mean no location; any other
            // value is converted, so a decimal 3 becomes 3.
            return loc == null || loc is DBNull ? (int?)null : Convert.ToInt32(loc);
        }
    }
}
