/*
 * Contract for objects that report to the cloud: they take configuration updates, send start or
 * stop status and plain text messages, and are disposed.
 */
using EvmeTor.DataService.vposDataUploadService.Configuration;
using EvmeTor.DataService.vposDataUploadService.Enums;

namespace EvmeTor.DataService.vposDataUploadService.Logic.Monitor
{
    /// <summary>
    /// 向云端报告服务的状态和消息
    /// </summary>
    public interface ServiceMonitor
    {
        void RefreshConfiguration(GlobalConfiguration config);

        void ReportStatus(ServiceStatus status);

        void SendPlainText(string msg);

        void Dispose();
    }
}
