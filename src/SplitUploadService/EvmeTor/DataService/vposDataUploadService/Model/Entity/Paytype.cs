/*
 * Holds a sale order number and station pair read from the paytype table by PaytypeDao.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvmeTor.DataService.vposDataUploadService.Model.Entity
{
    public class Paytype
    {
        [JsonProperty("sale_order_no")]
        public string SaleOrderNo { get; set; }
        [JsonProperty("station")]
        public int Station { get; set; }
    }
}
