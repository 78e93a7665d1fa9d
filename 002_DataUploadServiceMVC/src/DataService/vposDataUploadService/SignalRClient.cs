using EvmeTor.DataService.vposDataUploadService.Configuration;
using EvmeTor.DataService.vposDataUploadService.Enums;
using EvmeTor.DataService.vposDataUploadService.Logic.Monitor;
using EvmeTor.Market.Common.Util;

namespace EvmeTor.DataService.vposDataUploadService
{
    /// <summary>
    /// 服务的状态和错误经 SignalR 报告给云端 (配置之前只写日志)
    /// </summary>
    public class SignalRClient
    {
        private const string TAG = "SignalRClient";

        public static SignalRClient Instance { get; } = new SignalRClient();

        private ServiceMonitor monitor;

        public void RefreshConfiguration(GlobalConfiguration config)
        {
            if (monitor == null)
            {
                monitor = new SignalRServiceMonitor();
            }
            monitor.RefreshConfiguration(config);
        }

        public void ReportStatus(ServiceStatus status)
        {
            Log.i(TAG, "Status: " + status);
            monitor?.ReportStatus(status);
        }

        public void ReportError(string msg)
        {
            Log.e(TAG, msg);
            monitor?.SendPlainText(msg);
        }
    }
}
