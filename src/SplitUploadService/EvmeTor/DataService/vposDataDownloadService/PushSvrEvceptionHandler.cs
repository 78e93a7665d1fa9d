/*
 * Handles uncaught exceptions: the full text with its stack trace goes to the local log, while
 * only the message is sent to the cloud through the shared SignalR client.
 */
using EvmeTor.DataService.vposDataUploadService;
using EvmeTor.Market.Common.Util;
using EvmeTor.Simple.Builder;
using System;

namespace EvmeTor.DataService.vposDataDownloadService
{
    /// <summary>
    /// 未处理的异常: 写日志并报告给云端
    /// </summary>
    public class PushSvrEvceptionHandler : IExceptionHandler
    {
        private const string TAG = "PushSvrEvceptionHandler";

        public void HandleException(Exception exception)
        {
            Log.e(TAG, exception.ToString());
            SignalRClient.Instance.ReportError("Unhandled error: " + exception.Message);
        }
    }
}
