/*
 * Posts a JSON string to an ERP cloud endpoint with a Bearer token and returns the response text
 * unparsed; no market or user headers are added.
 */
using EvmeTor.DataService.vposDataUploadService.Util;
using System.Threading.Tasks;

namespace EvmeTor.DataService.vposDataUploadService.Api
{
    /// <summary>
    /// ERP 云端接口: 返回内容原样交给调用者
    /// </summary>
    public class ERPCloudApi
    {
        private readonly string url;

        public ERPCloudApi(string url)
        {
            this.url = url;
        }

        public Task<string> PostAsync(string endpoint, string json, string accessToken)
        {
            var client = new HttpClientWrapper(url);
            client.AddDefaultHeader("Authorization", "Bearer " + accessToken);
            return client.PostStringAsync(endpoint, json);
        }
    }
}
