namespace EvmeTor.DataService.vposDataUploadService.Model.DTO
{
    /// <summary>
    /// An order is identified by the order number together with its station, as in FindDataBy.
    /// </summary>
    public class OrderDTO
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }
        /// <summary>
        /// 机台号
        /// </summary>
        public int Station { get; set; }
    }
}
