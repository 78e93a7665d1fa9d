using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Threading.Tasks;

namespace EvmeTor.Ming.Core
{
    /// <summary>
    /// 与云端 SignalR hub 的连接: 门店身份在连接地址的参数中, 消息经 hub 方法 SendMessage 发送
    /// </summary>
    public class SignalRConnection
    {
        private const string METHOD = "SendMessage";

        private HubConnection connection;

        public void SetConnectStr(string host, long storeId, string storeName)
        {
            var url = $"{host}?storeId={storeId}&storeName={Uri.EscapeDataString(storeName ?? string.Empty)}";
            connection = new HubConnectionBuilder().WithUrl(url).WithAutomaticReconnect().Build();
        }

        public async Task ReConnectAsync()
        {
            if (connection.State != HubConnectionState.Disconnected)
            {
                await connection.StopAsync();
            }
            await connection.StartAsync();
        }

        public async Task SendMessageAsync(string message)
        {
            if (connection?.State == HubConnectionState.Connected)
            {
                await connection.SendAsync(METHOD, message);
            }
        }

        /// <summary>
        /// 发送并等待 hub 处理完
        /// </summary>
        public async Task SendMessageWithReturnAsync(string message)
        {
            if (connection?.State == HubConnectionState.Connected)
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
