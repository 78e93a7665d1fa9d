/*
 * Pairs a station number with a sale order number.
 */
namespace EvmeTor.DataService.vposDataUploadService.Model.VO
{
    public class TransVO
    {
        public int Station { get; set; }
        public string SaleOrderNo { get; set; }
    }
}
