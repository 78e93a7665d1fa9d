/*
 * Reports service messages and status to a SignalR hub over one connection object that lives as
 * long as the monitor. RefreshConfiguration stores the configuration that GetStoreInfo reads and
 * starts a reconnect; until it has run, SendPlainText drops its message. SendPlainText and
 * ReportStatus wrap their payload with the store info in a coded package (1000 for messages, 1001
 * for status) and send it without waiting. ReportShutdown sends a code-1000 package and blocks
 * until that send completes.
 */
using EvmeTor.DataService.vposDataUploadService.Configuration;
using EvmeTor.DataService.vposDataUploadService.Enums;
using EvmeTor.DataService.vposDataUploadService.Model;
using EvmeTor.Ming.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvmeTor.DataService.vposDataUploadService.Logic.Monitor
{
    public class SignalRServiceMonitor : BaseServiceMonitor
    {
        private string host = null;
        private SignalRConnection signalRConnection = new SignalRConnection();
        public bool CanShutdown { get; set; }

        public override void RefreshConfiguration(GlobalConfiguration config)
        {
            _config = config;
            host = config.SignalRHost;

            // The reconnect is fire-and-forget, so this method returns before it finishes; _config
            // and host are set first so store info is available at once.
            Task.Run(async () =>
            {
                signalRConnection.SetConnectStr(config.SignalRHost, config.store_id, config.store_name);
                await signalRConnection.ReConnectAsync();
            });
        }

        public override void SendPlainText(string msg)
        {
            var packageInfo = GetStoreInfo();
            if (packageInfo is null)
            {
                return;
            }

            var data = new JObject
            { { "message", msg }, { "store", packageInfo } };
            var package = new SignalRProtocol<JObject>
            {
                Code = 1000,
                Msg = "Message from Push Service Client.",
                Data = data
            };
            this.Send(package);
        }

        /// <summary>
        /// Serializes on the calling thread, then hands the text to a thread-pool task the caller
        /// never awaits, so send failures do not reach the caller.
        /// </summary>
        private void Send(SignalRProtocol<JObject> package)
        {
            var message = Market.Common.Util.JSON.ToJSONString(package);
            Task.Run(async () =>
            {
                await signalRConnection.SendMessageAsync(message);
            });
        }

        public override void ReportStatus(ServiceStatus status)
        {
            // Unlike SendPlainText, this does not return early when configuration is missing; the
            // store entry is whatever GetStoreInfo returns.
            var data = new JObject
            { { "tips", EnumExtractor.GetEnumTips(status) }, { "status", EnumExtractor.GetEnumDesc(status) }, { "store", GetStoreInfo() } };
            var package = new SignalRProtocol<JObject>
            {
                Code = 1001,
                Msg = "Status from Push Service Client.",
                Data = data
            };
            this.Send(package);
        }

        public override void Dispose()
        {
            // Only blocks the caller for two seconds; the connection is closed by DisposeCurrent,
            // not here.
            Thread.Sleep(2000);
        }

        public override void DisposeCurrent()
        {
            Task.Run(async () =>
            {
                await signalRConnection.DisconnectAsync();
            });
        }

        public void ReportShutdown()
        {
            this.CanShutdown = false;
            var packageInfo = GetStoreInfo();
            var data = new JObject
            { { "message", "Service shutdown." }, { "store", packageInfo } };
            var package = new SignalRProtocol<JObject>
            {
                Code = 1000,
                Msg = "Message from Push Service Client.",
                Data = data
            };
            var message = Market.Common.Util.JSON.ToJSONString(package);
            // Waits synchronously, so the caller blocks until the send finishes and GetResult
            // rethrows any exception from it.
            signalRConnection.SendMessageWithReturnAsync(message).GetAwaiter().GetResult();
        }
    }
}
