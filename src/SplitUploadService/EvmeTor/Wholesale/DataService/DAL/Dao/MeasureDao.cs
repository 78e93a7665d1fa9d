/*
 * Loads every measure row through the generic base ListAll and turns it into a lookup from Desc to
 * ShortDesc. When the base returns null, an empty dictionary is returned instead.
 */
using EvmeTor.Wholesale.DataService.DAL.Model.Entity;
using System.Collections.Generic;
using System.Linq;

namespace EvmeTor.Wholesale.DataService.DAL.Dao
{
    public class MeasureDao : WholesaleDao<Measure>
    {
        public Dictionary<string, string> ListAll()
        {
            var data = base.ListAll();
            // ToDictionary throws if two rows share a Desc or a Desc is null.
            var result = data?.ToDictionary(it => it.Desc, it => it.ShortDesc);

            if (result == null)
            {
                result = new Dictionary<string, string>();
            }

            return result;
        }
    }
}
