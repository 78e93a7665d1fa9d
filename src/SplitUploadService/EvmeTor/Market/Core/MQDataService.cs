/*
 * Wraps a download service together with its auto-start flag and forwards Start, with the main
 * window, and Stop to that service.
 */
using EvmeTor.DataService.vposDataDownloadService;
using EvmeTor.Market.Core.UI;

namespace EvmeTor.Market.Core
{
    /// <summary>
    /// 主窗口运行的数据服务
    /// </summary>
    public class MQDataService
    {
        public DownloadService Service { get; }

        public bool IsAutoStartUp { get; }

        public MQDataService(DownloadService service, bool autoStartUp)
        {
            Service = service;
            IsAutoStartUp = autoStartUp;
        }

        public void Start(HomeWindow window)
        {
            Service.Start(window);
        }

        public void Stop()
        {
            Service.Stop();
        }
    }
}
