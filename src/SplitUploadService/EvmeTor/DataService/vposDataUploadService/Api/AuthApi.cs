/*
 * Wraps the authorization server: it looks up a merchant's grant client for production or dev,
 * then exchanges the client id and secret for an access token. Each call uses a new
 * HttpClientWrapper on the stored base URL.
 */
using EvmeTor.DataService.vposDataUploadService.Util;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvmeTor.DataService.vposDataUploadService.Api
{
    /// <summary>
    /// 授权: api/clients 取商户的账户密码, api/token 取 access token
    /// </summary>
    public class AuthApi
    {
        private readonly string url;

        public AuthApi(string url)
        {
            this.url = url;
        }

        private async Task<JObject> GetGrantClient(string merchantId, string env)
        {
            var res = await new HttpClientWrapper(url).GetAsync($"/api/clients?merchant_id={merchantId}&env={env}");
            // Null when the request gives no result.
            return res?.Data;
        }

        public Task<JObject> GetGrantClientByProduction(string merchantId)
        {
            return GetGrantClient(merchantId, "production");
        }

        public Task<JObject> GetGrantClientByDev(string merchantId)
        {
            return GetGrantClient(merchantId, "dev");
        }

        /// <summary>
        /// The secret comes first and the id second, the reverse of the order of the form fields.
        /// </summary>
        public async Task<string> GetAccessToken(string clientSecret, string clientId)
        {
            var res = await new HttpClientWrapper(url).PostAsync("/api/token", new Dictionary<string, string>
            {
                { "grant_type", "client_credentials" },
                { "client_id", clientId },
                { "client_secret", clientSecret },
            });
            // Null when the response or its access_token field is missing.
            return res?.SelectToken("$.access_token")?.ToObject<string>();
        }
    }
}
