using EvmeTor.Market.Core;

namespace EvmeTor.DataService.vposDataUploadService.Configuration
{
    /// <summary>
    /// 上传服务的配置 (由设置窗口保存在 LocalStorage 中)
    /// </summary>
    public class GlobalConfiguration : MGConfig
    {
        /// <summary>
        /// 门店
        /// </summary>
        public long store_id { get; set; }
        public string store_name { get; set; }
        public string merchantId { get; set; }
        public string UserId { get; set; }

        /// <summary>
        /// 云端接口: 取 token 的地址, 数据上传的地址, SignalR 的地址, Kafka 服务器
        /// </summary>
        public string access_token_url { get; set; }
        public string cloud_sync_url { get; set; }
        public string SignalRHost { get; set; }
        public string kafkaServerIp { get; set; }

        /// <summary>
        /// 慢线的间隔(秒), 快线的间隔(秒), 快线的表(由云端提供, 逗号分隔)
        /// </summary>
        public int interval { get; set; }
        /// <summary>
        /// Nullable, so an unset fast-line period can be told apart from zero.
        /// </summary>
        public int? fastLinePeriod { get; set; }
        public string fastLineTables { get; set; }

        /// <summary>
        /// 上传后保留记录 (t_out_csmsg_bkup)
        /// </summary>
        public bool? IsKeepHistory { get; set; }

        /// <summary>
        /// Stays true whenever the stored configuration does not set it.
        /// </summary>
        public bool IsFirstRun { get; set; } = true;
    }
}
