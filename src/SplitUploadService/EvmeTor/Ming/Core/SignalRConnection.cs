/*
 * Keeps one SignalR hub connection for a store and sends text through the hub method named in
 * METHOD. SetConnectStr must run before ReConnectAsync, which starts the connection and then
 * releases the senders waiting on firstConnect, whether or not the start worked. Each send waits
 * for that release for at most 10 seconds and drops the message when the state is not Connected.
 */
using EvmeTor.Market.Common.Util;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Threading.Tasks;

namespace EvmeTor.Ming.Core
{
    /// <summary>
    /// 与云端 SignalR hub 的连接: 门店身份在连接地址的参数中, 消息经 hub 方法 SendMessage 发送.
    /// 连接完成之前要发送的消息等待连接 (最多 10 秒).
    /// </summary>
    public class SignalRConnection
    {
        private const string TAG = "SignalRConnection";
        private const string METHOD = "SendMessage";

        private HubConnection connection;
        /// <summary>
        /// Completed by ReConnectAsync; SetConnectStr puts in a fresh one, so senders wait again
        /// for the next connect attempt.
        /// </summary>
        private TaskCompletionSource<bool> firstConnect = new TaskCompletionSource<bool>();

        public void SetConnectStr(string host, long storeId, string storeName)
        {
            // The store name is escaped so that, for example, "A&B" goes out as A%26B and does not
            // start a new parameter; a null name is sent as an empty value.
            var url = $"{host}?storeId={storeId}&storeName={Uri.EscapeDataString(storeName ?? string.Empty)}";
            var old = connection;
            firstConnect = new TaskCompletionSource<bool>();
            // Automatic reconnect only covers a connection that was once established; a failed
            // first start is retried only by calling ReConnectAsync again.
            connection = new HubConnectionBuilder().WithUrl(url).WithAutomaticReconnect().Build();
            old?.DisposeAsync();
        }

        public async Task ReConnectAsync()
        {
            try
            {
                // StartAsync needs the Disconnected state, so a connecting, connected or
                // reconnecting connection is stopped first.
                if (connection.State != HubConnectionState.Disconnected)
                {
                    await connection.StopAsync();
                }
                await connection.StartAsync();
            }
            catch (Exception e)
            {
                Log.e(TAG, "Failed to connect to the hub. " + e.Message);
            }
            finally
            {
                // Done in finally, so waiting senders are let go even after a failed start and
                // then see a state that is not Connected.
                firstConnect.TrySetResult(true);
            }
        }

        private async Task<bool> IsConnectedAsync()
        {
            await Task.WhenAny(firstConnect.Task, Task.Delay(10000));
            return connection?.State == HubConnectionState.Connected;
        }

        public async Task SendMessageAsync(string message)
        {
            if (await IsConnectedAsync())
            {
                await connection.SendAsync(METHOD, message);
            }
        }

        /// <summary>
        /// 发送并等待 hub 处理完
        /// </summary>
        public async Task SendMessageWithReturnAsync(string message)
        {
            if (await IsConnectedAsync())
            {
                await connection.InvokeAsync(METHOD, message);
            }
        }

        public async Task DisconnectAsync()
        {
            if (connection != null)
            {
                await connection.StopAsync();
            }
        }
    }
}
