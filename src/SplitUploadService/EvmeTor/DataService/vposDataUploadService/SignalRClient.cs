/*
 * A single shared reporter that logs service status and errors and also forwards them to a SignalR
 * monitor once configuration arrives. The SignalR monitor is created lazily by the first
 * RefreshConfiguration call, so any report made before then is only logged. The monitor handed to
 * Init receives configuration refreshes but no reports.
 */
using EvmeTor.DataService.vposDataUploadService.Configuration;
using EvmeTor.DataService.vposDataUploadService.Enums;
using EvmeTor.DataService.vposDataUploadService.Logic.Monitor;
using EvmeTor.Market.Common.Util;

namespace EvmeTor.DataService.vposDataUploadService
{
    /// <summary>
    /// 服务的状态和错误经 SignalR 报告给云端 (配置之前只写日志); Init 交来的监视器(Kafka)同样使用新配置
    /// </summary>
    public class SignalRClient
    {
        private const string TAG = "SignalRClient";

        public static SignalRClient Instance { get; } = new SignalRClient();

        private ServiceMonitor signalRMonitor;
        private ServiceMonitor monitor;

        public void Init(ServiceMonitor monitor)
        {
            this.monitor = monitor;
        }

        public void RefreshConfiguration(GlobalConfiguration config)
        {
            // Created once and reused; later calls only push the new configuration into the
            // existing monitor.
            if (signalRMonitor == null)
            {
                signalRMonitor = new SignalRServiceMonitor();
            }
            signalRMonitor.RefreshConfiguration(config);
            monitor?.RefreshConfiguration(config);
        }

        public void ReportStatus(ServiceStatus status)
        {
            Log.i(TAG, "Status: " + status);
            // Null-conditional, so statuses reported before the first RefreshConfiguration reach
            // only the log.
            signalRMonitor?.ReportStatus(status);
        }

        public void ReportError(string msg)
        {
            Log.e(TAG, msg);
            signalRMonitor?.SendPlainText(msg);
        }
    }
}
