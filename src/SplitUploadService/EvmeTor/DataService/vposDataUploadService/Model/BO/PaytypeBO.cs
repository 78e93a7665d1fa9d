/*
 * Carries the order number and station pair the paytype queries filter on.
 */
namespace EvmeTor.DataService.vposDataUploadService.Model.BO
{
    public class PaytypeBO
    {
        public string SaleOrderNo { get; set; }
        public int Station { get; set; }
    }

}
