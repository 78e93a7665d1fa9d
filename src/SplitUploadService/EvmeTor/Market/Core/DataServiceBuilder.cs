/*
 * A fluent builder that creates an MQDataService from a download service and an auto-start flag.
 * DependOn should be called before Build, because Start and Stop use that service directly.
 */
using EvmeTor.DataService.vposDataDownloadService;

namespace EvmeTor.Market.Core
{
    public class DataServiceBuilder
    {
        /// <summary>
        /// Defaults to false, so the service does not start when the window is shown unless this is
        /// set.
        /// </summary>
        private bool autoStartUp;
        private DownloadService service;

        /// <summary>
        /// 主窗口显示后自动启动服务
        /// </summary>
        public DataServiceBuilder AutoStartUp(bool autoStartUp)
        {
            this.autoStartUp = autoStartUp;
            return this;
        }

        public DataServiceBuilder DependOn(DownloadService service)
        {
            this.service = service;
            return this;
        }

        public MQDataService Build()
        {
            return new MQDataService(service, autoStartUp);
        }
    }
}
