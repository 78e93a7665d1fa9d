/*
 * Reads the fast-line table names from the upload server. The constructor keeps the configuration
 * and passes it to a CloudRepository. GetFastLineConfigAsync then fetches a saved access token,
 * asks the data upload API for the list and returns the tablename of each entry.
 */
using EvmeTor.Market.Core;
using EvmeTor.DataService.vposDataUploadService.Api;
using EvmeTor.DataService.vposDataUploadService.Configuration;
using EvmeTor.DataService.vposDataUploadService.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace EvmeTor.DataService.vposDataUploadService.Service.Impl
{
    public class CloudServiceImpl : CloudService
    {

        // data upload
        private GlobalConfiguration _config;
        // data auth
        private CloudRepository _cloudRepository;

        public CloudServiceImpl(MGConfig config)
        {
            // Only a GlobalConfiguration is kept for the URL, store and merchant fields, while the
            // repository receives config whatever its type.
            if (config is GlobalConfiguration)
            {
                _config = (GlobalConfiguration)config;
            }
            _cloudRepository = new CloudRepository();
            _cloudRepository.SetConfig(config);
        }
        
        // Get the fast line table names stored in the upload server
        public async Task<List<String>> GetFastLineConfigAsync()
        {
            var dataAuthUrl = _config.access_token_url;
            var merchantId = _config.merchantId;
            var dataUploadUrl = _config.cloud_sync_url;
            var storeId = _config.store_id;
            var userId = _config.UserId;

            // The token is looked up by auth URL and merchant ID before the API call, because the
            // fast-line request is sent with it.
            var accessToken = await _cloudRepository.GetSavedToken(dataAuthUrl, merchantId);

            var dataUploadApi = ApiService.Instance.GetDataUploadApi(dataUploadUrl);
            var lst = await dataUploadApi.GetFastLineNameAsync(storeId, accessToken);

            // A null or empty reply yields an empty list rather than null, so callers can iterate
            // without a check.
            if (lst == null || lst.Count == 0)
            {
                return new List<string>();
            }

            // Each element is expected to hold a tablename field read as a string, e.g.
            // [{"tablename":"t_pos_tender"}] gives ["t_pos_tender"].
            return lst.Select(it=>it.SelectToken("$.tablename").ToObject<String>()).ToList();
        }

    }
}
