/*
 * Calls the data upload service: every request gets a new client carrying a Bearer token and a
 * marketid header, plus userId on the two POST calls. Bodies are sent as compact UTF-8 JSON; GET
 * calls return the Data part of the result, or null.
 */
using EvmeTor.DataService.vposDataUploadService.Util;
using EvmeTor.Market.Core;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace EvmeTor.DataService.vposDataUploadService.Api
{
    /// <summary>
    /// 数据上传的云端接口 (请求头: Authorization, marketid, userId)
    /// </summary>
    public class DataUploadApi
    {
        private readonly string url;

        public DataUploadApi(string url)
        {
            this.url = url;
        }

        private HttpClientWrapper CreateClient(string accessToken, long marketId, string userId = null)
        {
            var client = new HttpClientWrapper(url);
            client.AddDefaultHeader("Authorization", "Bearer " + accessToken);
            client.AddDefaultHeader("marketid", marketId.ToString());
            // GET calls pass no user id, so they leave this header out.
            if (userId != null)
            {
                client.AddDefaultHeader("userId", userId);
            }
            return client;
        }

        private static HttpContent ToContent(JToken body)
        {
            return new StringContent(body.ToString(Newtonsoft.Json.Formatting.None), Encoding.UTF8, "application/json");
        }

        public Task<CommResult<JObject>> PostSyncDataAsync(JObject body, long marketId, string userId, string accessToken)
        {
            // The full sync payload goes to /SyncData as one JSON object.
            return CreateClient(accessToken, marketId, userId).PostAsync<JObject>("/SyncData", ToContent(body));
        }

        public Task<CommResult<JObject>> PostAsync(string methodName, JArray body, long marketId, string userId, string accessToken)
        {
            // methodName becomes the path, e.g. "Orders" posts to /Orders; the body is a JSON
            // array.
            return CreateClient(accessToken, marketId, userId).PostAsync<JObject>("/" + methodName, ToContent(body));
        }

        public async Task<JObject> GetTranCount(string date, long marketId, string accessToken)
        {
            // date goes into the query as given, so its format is whatever the caller passes.
            return (await CreateClient(accessToken, marketId).GetAsync($"/GetTranCount?date={date}"))?.Data;
        }

        public async Task<JArray> GetTransNo(string date, long marketId, string accessToken)
        {
            // Returns the list as a JSON array, or null when the call gives no result.
            return (await CreateClient(accessToken, marketId).GetAsync<JArray>($"/GetTransNo?date={date}"))?.Data;
        }

        public async Task<JObject> GetReportCount(string date, long marketId, string accessToken)
        {
            return (await CreateClient(accessToken, marketId).GetAsync($"/GetReportCount?date={date}"))?.Data;
        }

        public async Task<JArray> GetFastLineNameAsync(long marketId, string accessToken)
        {
            return (await CreateClient(accessToken, marketId).GetAsync<JArray>("/GetFastLineTables"))?.Data;
        }

        public async Task<JObject> GetMarketInfo(long marketId, string accessToken)
        {
            return (await CreateClient(accessToken, marketId).GetAsync("/Getmktinfo"))?.Data;
        }
    }
}
