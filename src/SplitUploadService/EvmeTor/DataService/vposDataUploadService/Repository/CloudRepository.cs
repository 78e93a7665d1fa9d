/*
 * Sends pending change records to the cloud sync endpoint and turns the server's reply into an
 * UploadResult. It also manages the bearer token cached on disk under the "accessToken" key.
 * SetConfig must run first, because the upload, query and verify methods read URLs and ids from
 * _config. UploadData builds a body from PushJobVO records, posts it through HttpUtil and, on no
 * reply or a 201, polls QueryJobStatus. UploadDataToCloud builds a body from ready JObjects and
 * posts it once through UploadDataNoRetry. Both read job_id, block_id and processed_ids from the
 * reply, and a 401 triggers RefreshTokenAsync so that later calls pick up a new cached token.
 */
using Microsoft.AspNetCore.SignalR.Client;
using EvmeTor.DataService.vposDataUploadService.Api;
using EvmeTor.DataService.vposDataUploadService.Configuration;
using EvmeTor.DataService.vposDataUploadService.Exceptions;
using EvmeTor.DataService.vposDataUploadService.Model;
using EvmeTor.DataService.vposDataUploadService.Service;
using EvmeTor.DataService.vposDataUploadService.Service.Impl;
using EvmeTor.DataService.vposDataUploadService.Util;
using EvmeTor.Market.Common.Util;
using EvmeTor.Market.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace EvmeTor.DataService.vposDataUploadService.Repository
{
    public class CloudRepository : BaseRepository
    {
        /// <summary>
        /// Rebuilt by every SetConfig call from the config passed in, whatever its type.
        /// </summary>
        ProcessOutMsgService processMsgService;
        /// <summary>
        /// Stays null until SetConfig receives a GlobalConfiguration; the methods that read URLs,
        /// merchantId, store_id or UserId from it assume it has been set.
        /// </summary>
        protected GlobalConfiguration _config;
        static String TAG = "CloudRepository";
        /// <summary>
        /// The single LruDiskCache key shared by GetSavedToken, GetCacheToken and RefreshTokenAsync
        /// for reading, writing and removing the bearer token.
        /// </summary>
        public static String ACCESS_TOKEN = "accessToken";

        public CloudRepository() : base()
        {
        }

        /// <summary>
        /// Only a GlobalConfiguration replaces _config; any other MGConfig leaves _config as it was
        /// but still builds processMsgService.
        /// </summary>
        public void SetConfig(MGConfig config)
        {
            if (config is GlobalConfiguration)
            {
                _config = (GlobalConfiguration)config;
            }

            processMsgService = new ProcessOutMsgServiceImpl(config);
        }

        /// <summary>
        /// 查询工作状态
        /// </summary>
        /// <param name="jobId">作业ID</param>
        /// <param name="headers">请求头</param>
        /// <returns></returns>
        CommResult<JObject> QueryJobStatus(String jobId, Dictionary<String, String> headers = null)
        {
            // Queries the same SyncData resource the post uses, selecting the job by the id that
            // BuildPostData put into the body.
            var url = _config.cloud_sync_url + "/SyncData?job_id=" + jobId;
            CommResult<JObject> result = null;
            try
            {
                // Any failure in the GET or in parsing is logged and swallowed, so the caller gets
                // null; UploadData's polling loop treats that like a non-200 reply and moves on to
                // the next attempt.
                var api_res = HttpUtil.Get(url, headers);
                result = JSON.ParseObject<CommResult<JObject>>(api_res);
            }
            catch (Exception e)
            {
                Log.e(TAG, "Failed to query status. " + e.Message);
            }
            return result;
        }

        /// <summary>
        /// 上传更新的数据 - 弃用
        /// </summary>
        /// <param name="data"></param>
        /// <param name="headers"></param>
        /// <returns></returns>
        [Obsolete("弃用")]
        public CommResult<JObject> PostSyncData(JObject data, Dictionary<String, String> headers = null)
        {
            var url = _config.cloud_sync_url + "/SyncData";
            var post_data = JSON.ToJSONString(data);
            string api_res = string.Empty;
            try
            {
                // Failures are still caught below: a WebException is reported over SignalR and
                // printed by ProcessWebException, any other exception is reported and logged, and
                // both leave api_res empty.
                api_res = HttpUtil.HttpPostIgnoreException(url, post_data, headers);
            }
            catch (WebException ex)
            {
                SignalRClient.Instance.ReportError("An error has occurred.\r\nReason: " + ex.Message);

                ProcessWebException(ex);
            }
            catch (Exception ex)
            {
                SignalRClient.Instance.ReportError("An error has occurred.\r\nReason: " + ex.Message);
                Log.e(TAG, "CloudRepository::PostSyncData -> " + ex.Message);
            }

            // An empty reply, including one left empty by a caught failure, returns null;
            // UploadData treats null like a 201 and starts polling the job status.
            if (string.IsNullOrEmpty(api_res)) return null;

            var api_res_obj = JSON.ParseObject<CommResult<JObject>>(api_res);

            if (api_res_obj == null) return null;

            return api_res_obj;
        }

        /// <summary>
        /// Writes diagnostics to the console only and rethrows nothing. For HTTP 400 the response
        /// body is read and printed, for other statuses only the code is printed, and with no
        /// response at all (a connection-level failure) the exception message is printed. The using
        /// block disposes the response.
        /// </summary>
        static void ProcessWebException(WebException webEx)
        {
            using (var error = (HttpWebResponse)webEx.Response)
            {
                if (error != null)
                {
                    // 处理 HTTP 错误
                    Console.WriteLine($"Error Code: {(int)error.StatusCode} {error.StatusCode}");
                    if (error.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    {
                        Console.WriteLine("The request was invalid (HTTP 400).");
                        // 读取详细的错误信息
                        using (var reader = new StreamReader(error.GetResponseStream()))
                        {
                            var errorContent = reader.ReadToEnd();
                            Console.WriteLine("Error Response:");
                            Console.WriteLine(errorContent);
                        }
                    }
                    else
                    {
                        // 处理其他 HTTP 状态码
                        Console.WriteLine("An HTTP error occurred.");
                    }
                }
                else
                {
                    // 处理网络错误
                    Console.WriteLine("A network error occurred.");
                    Console.WriteLine(webEx.Message);
                }
            }

        }



        /// <summary>
        ///  上传数据 - v.1.0.0.6
        /// </summary>
        /// <param name="jobs"></param>
        /// <returns></returns>
        public UploadResult UploadData(List<PushJobVO> jobs)
        {
            // Steps run in a fixed order: build the body and job id, get a token, post, poll on no
            // reply or a 201, check the status code, check Data, match the job id, then read the
            // block and the processed ids. Every failure returns early with only Reason set,
            // leaving IsProcessed false.
            var merchantId = this._config.merchantId;
            //***************  打印  *****************
            Console.WriteLine($"******************** upload started ***************************");
            // **************** 构建 Post Data ********************
            var post_data = BuildPostData(jobs);
            var postBodyStr = JSON.ToJSONString(post_data);

            var res = new UploadResult();
            //***************** Access Token *********************
            var accessToken = GetSavedToken(_config.access_token_url, merchantId).GetAwaiter().GetResult();
            if (string.IsNullOrEmpty(accessToken))
            {
                Log.i(TAG, "Failed to get access token. ");
                res.Reason = "Failed to get access token. ";
                return res;
            }
            var api_path = "";
            //***************** CallApi ******************
            var job_id = ((JValue)JObject.Parse(postBodyStr).SelectToken("$.job_id")).ToString();

            Console.WriteLine("Job ID: " + job_id + " --------------> ");
            var headers = new Dictionary<String, String>();
            headers.Add("Authorization", "Bearer " + accessToken);
            // marketid carries store_id, not merchantId; the same header set is built by
            // GetRequestHeaders.
            headers.Add("marketid", Convert.ToString(this._config.store_id));
            headers.Add("userId", this._config.UserId);

            Console.WriteLine("Start calling synchronous data -> SyncData");
            CommResult<JObject> api_res = null;
            api_path = "Post:SyncData(Direct)";
            Console.WriteLine("Post::SyncData(Direct). JobId: " + job_id);
            Log.i(TAG, $"Post::SyncData(Direct). JobId: " + job_id);
            api_res = PostSyncData(post_data, headers);

            // Step.2  如果是 201 表示 请求多次了，需要查询工作状态
            if (api_res == null || api_res.Code == HttpStatusCode.Created.GetCode())
            {
                api_path = "Get:SyncData(Query)";
                // Attempt n sleeps 3 × n seconds before querying, so attempts 1 to 5 wait 3, 6, 9,
                // 12 and 15 s, 45 s in all. Only a reply with code 200 ends the loop early; null
                // or any other code moves on to the next attempt.
                int RETRY_COUNT = 1;
                CommResult<JObject> queryJobRes = null;
                while (RETRY_COUNT <= 5)
                {
                    System.Threading.Thread.Sleep(3 * RETRY_COUNT * 1000);
                    Log.i(TAG, $"GET::SyncData(Query) JobId: [{job_id}] retry {RETRY_COUNT} times");
                    Console.WriteLine($"Query Job Status[JobId:{job_id}] retry {RETRY_COUNT} times");
                    // 进入自旋
                    queryJobRes = QueryJobStatus(job_id, headers);
                    if (queryJobRes != null)
                    {
                        //自旋终止条件
                        if (queryJobRes.Code == HttpStatusCode.OK.GetCode())
                        {
                            api_res = queryJobRes;
                            Log.i(TAG, "Query job status done");
                            break;
                        }
                        else
                        {
                            Log.e(TAG, $"Failed to query job status. ({api_path} Retry {RETRY_COUNT} times ) Response Code[{queryJobRes.Code}]-{queryJobRes.Msg}.\r\nJobId: {job_id}");
                        }
                    }
                    RETRY_COUNT++;
                }

                // RETRY_COUNT reaches 6 only when none of the five queries returned 200. The
                // result then asks the caller to wait for a SignalR callback rather than post
                // again.
                if (RETRY_COUNT > 5)
                {
                    Log.i(TAG, "Over the number of attempts, please do not try again.");
                    res.Reason = "Over the number of attempts, please do not try again.";
                    res.NeedWaitSignalRCallback = true;
                    return res;
                }
            }

            // api_res is non-null here: either the post returned a reply other than 201, or
            // polling broke out with a 200 reply.
            if (api_res.Code == HttpStatusCode.Unauthorized.GetCode())
            {
                Console.WriteLine("JobId: " + job_id + ", Invalid token.");
                Console.WriteLine("Current token: " + accessToken + " ");
                Console.WriteLine("Message: " + api_res.Msg + " ");
                res.Reason = "JobId: " + job_id + ", Invalid token.";
                Log.e(TAG, "Invalid token");
                //这里要触发获取token的操作
                RefreshTokenAsync(_config.access_token_url, merchantId).GetAwaiter().GetResult();
                return res;
            }
            else if (api_res.Code != HttpStatusCode.OK.GetCode())
            {
                Log.e(TAG, $"Unhandled error. Result Code[{api_res.Code}].");
                Console.WriteLine("Message: " + api_res.Msg + " ");
                res.Reason = $"Unhandled error. Result Code[{api_res.Code}].";
                return res;
            }

            // A 200 reply without Data is still a failed upload.
            if (api_res.Data == null)
            {
                Log.e(TAG, $"Response data is not null. {api_path} Result Code[{api_res.Code}] - Result Message:{api_res.Msg}");
                res.Reason = $"Response data is not null. Result Code[{api_res.Code}].";
                return res;
            }

            //********************* 获取数据 ***********************
            var uploadJobId = api_res.Data.SelectToken("$.job_id")?.ToObject<string>();
            if (uploadJobId == null)
            {
                Log.e(TAG, "'job_id' not found.");
                res.Reason = "'job_id' not found.";
                return res;
            }

            // Even with a 200 reply, the reply must echo the request's job id, and any mismatch
            // fails the upload.
            if (!string.Equals(job_id, uploadJobId))
            {
                Log.e(TAG, "The job id of the request is different from the id of the response. ");
                res.Reason = "The job id of the request is different from the id of the response. ";
                return res;
            }

            // A missing block_id gives null and leaves IsInterrupt at its default, while 0 sets it
            // false explicitly. Any other value, e.g. 1234, marks the upload as partial and
            // blocked from record 1234, puts block_reason into Reason and reports it over SignalR.
            var blockId = api_res.Data.SelectToken("$.block_id")?.ToObject<long>();
            if (blockId == 0)
            {
                res.IsInterrupt = false;
            }
            if (blockId != null && blockId != 0)
            {
                var block_reason = api_res.Data.SelectToken("$.block_reason")?.ToObject<string>();
                res.IsInterrupt = true;
                res.IsPartially = true;
                res.BlockFromId = ((long)blockId);
                res.Reason = block_reason;
                Console.WriteLine($">>>>>>>>>>>>>>>>>>>>> Block: ID: [{blockId}] <<<<<<<<<<<<<<<<<<<<<");
                Console.WriteLine("Reason: " + block_reason);
                Console.WriteLine(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>><<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<");

                Log.e(TAG, $">>>>>>>>>>>>>>>>>>>>> Block: ID: [{blockId}] <<<<<<<<<<<<<<<<<<<<<");
                Log.e(TAG, "Reason: " + block_reason);
                Log.e(TAG, ">>>>>>>>>>>>>>>>>>>>>>>>>>>>>><<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<");

                SignalRClient.Instance.ReportError($"Block: Id: [{blockId}]\r\nReason: {block_reason}");
            }

            // processed_ids holds the record ids the cloud accepted. A missing or empty list still
            // falls through to IsProcessed = true, as does a reply that carried a block.
            var processed_ids = api_res.Data.SelectToken("$.processed_ids")?.ToObject<List<long>>();
            if (processed_ids == null || processed_ids.Count == 0)
            {
                Log.i(TAG, "There are no ids to process.");
            }
            else
            {
                res.CloudProcessedIds = processed_ids;
                var strIds = processed_ids.Select(it => Convert.ToString(it)).ToArray();
                Log.i(TAG, "Remove Job ID ->[" + string.Join(",", strIds) + "]");
            }
            //**************** 设置获取数据的标志 ******************
            res.IsProcessed = true;
            Console.WriteLine($"******************** upload stoped ***************************");

            return res;
        }

        public UploadResult UploadDataNoRetry(string accessToken, JObject body)
        {
            // Posts a prebuilt body once with the caller's token and never polls. The outcome sets
            // flags: no reply or a 201 sets NeedWaitSignalRCallback, a 401 sets IsInvalidToken and
            // refreshes the cache, and any other non-200 code or a missing Data or job_id sets
            // HasError. IsProcessed is never set on this path.
            var authUrl = _config.access_token_url;

            var merchantId = this._config.merchantId;
            var dataUploadUrl = this._config.cloud_sync_url;
            var storeId = this._config.store_id;
            var userId = this._config.UserId;
            var res = new UploadResult();

            Console.WriteLine("Start calling synchronous data -> SyncData");
            CommResult<JObject> api_res = null;
            var dataUploadApi = ApiService.Instance.GetDataUploadApi(dataUploadUrl);

            try
            {
                // Blocks on the async API call so that the method stays synchronous.
                api_res = dataUploadApi.PostSyncDataAsync(
                    body,
                    marketId: storeId,
                    userId: userId,
                    accessToken: accessToken
                ).GetAwaiter().GetResult();
            }
            //401处理
            catch (WebApiException wae) when (wae.Message.ToUpper().Equals("UNAUTHORIZED"))
            {
                // A WebApiException whose message is "Unauthorized", in any letter case, becomes a
                // synthetic 401 reply so it goes through the same branch as a 401 sent by the
                // server. Any other exception leaves api_res null.
                api_res = new CommResult<JObject>();
                api_res.Code = (int)HttpStatusCode.Unauthorized;
                api_res.Msg = wae.Message;
            }
            catch (Exception ex)
            {
                SignalRClient.Instance.ReportError("An error has occurred.\r\nReason: " + ex.Message);
                Log.e(TAG, "CloudRepository::UploadDataNoRetry -> " + ex.Message);
            }

            //***************** Handle Response ***********************
            if (api_res == null)
            {
                // A null reply is not marked HasError; the caller waits for the SignalR callback
                // instead.
                Console.WriteLine("WebAPI Response is null.");
                res.Reason = "WebAPI Response is null.";
                res.NeedWaitSignalRCallback = true;
                return res;
            }
            else if (api_res.Code == HttpStatusCode.Created.GetCode())
            {
                // This path does not poll, so a 201 at once gets the same outcome as UploadData's
                // exhausted polling.
                Log.i(TAG, "Over the number of attempts, please do not try again.");
                res.Reason = "Over the number of attempts, please do not try again.";
                res.NeedWaitSignalRCallback = true;
                return res;
            }
            else if (api_res.Code == HttpStatusCode.Unauthorized.GetCode())
            {
                Log.i(TAG, $"Invalid token from webapi. Result Code[{api_res.Code}] - Message: {api_res.Msg} ");
                Console.WriteLine($"Invalid token from webapi. Result Code[{api_res.Code}] - Message: {api_res.Msg} ");
                res.Reason = "Invalid token.";
                res.IsInvalidToken = true;
                SignalRClient.Instance.ReportError($"Invalid token from webapi. Result Code[{api_res.Code}] - Message: {api_res.Msg} ");
                RefreshTokenAsync(authUrl, merchantId).GetAwaiter().GetResult();
                return res;
            }
            else if (api_res.Code != HttpStatusCode.OK.GetCode())
            {

                // Other codes print the whole request body to the console so the rejected payload
                // can be inspected.
                Console.WriteLine($"Unhandled error. Result Code[{api_res.Code}] -Message: {api_res.Msg} ");
                res.HasError = true;
                res.Reason = $"Unhandled error. Result Code[{api_res.Code}] -Message: {api_res.Msg}";

                Console.WriteLine("***************************** Issues Json Body ******************************");
                var bodyStr = JSON.ToJSONString(body);
                Console.WriteLine(bodyStr);
                Console.WriteLine("*****************************************************************************");

                return res;
            }

            if (api_res.Data == null)
            {
                res.HasError = true;
                res.Reason = $"Response data is not null. -> Result Code[{api_res.Code}] - Result Message:{api_res.Msg}.";
                return res;
            }

            // The echoed job_id is only copied into JobId and is not compared with the request
            // here; UploadDataToCloud stores the sent id separately in requestJobId.
            var jobId = api_res.Data.SelectToken("$.job_id")?.ToObject<string>();
            if (jobId == null)
            {
                Log.e(TAG, "'job_id' not found.");
                res.Reason = "'job_id' not found.";
                res.HasError = true;
                return res;
            }

            res.JobId = jobId;

            var blockId = api_res.Data.SelectToken("$.block_id")?.ToObject<long>();
            // Unlike in UploadData, only a positive block_id counts as a block here, so 0 and
            // negative values are both ignored.
            if (blockId != null && blockId > 0)
            {
                var block_reason = api_res.Data.SelectToken("$.block_reason")?.ToObject<string>();
                res.IsInterrupt = true;
                res.IsPartially = true;
                res.BlockFromId = ((long)blockId);
                res.Reason = block_reason;
                Console.WriteLine($">>>>>>>>>>>>>>>>>>>>> Block: ID: [{blockId}] <<<<<<<<<<<<<<<<<<<<<");
                Console.WriteLine("Reason: " + block_reason);
                Console.WriteLine(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>><<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<");

                Log.e(TAG, $">>>>>>>>>>>>>>>>>>>>> Block: ID: [{blockId}] <<<<<<<<<<<<<<<<<<<<<");
                Log.e(TAG, "Reason: " + block_reason);
                Log.e(TAG, ">>>>>>>>>>>>>>>>>>>>>>>>>>>>>><<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<");

                SignalRClient.Instance.ReportError($"Block: Id: [{blockId}]\r\nReason: {block_reason}");
            }


            var processed_ids = api_res.Data.SelectToken("$.processed_ids")?.ToObject<List<long>>();

            // Stays null when the reply has no processed_ids.
            res.CloudProcessedIds = processed_ids;

            return res;
        }

        /// <summary>
        /// 重新构建 Json Post data, 实现参考 data-upload-job.js 中的 buildPostData
        /// </summary>
        /// <param name="jobs"></param>
        /// <returns></returns>
        public JObject BuildPostData(List<PushJobVO> jobs)
        {

            // Each PushJobVO.Data must hold a JSON string, because JObject.Parse throws out of
            // this method on invalid JSON. Its content, table_name, pk and action_type tokens are
            // copied as found into a new item, with the record's Id as oc_id.
            var items = jobs.Select(it =>
            {

                JObject entityJson = new JObject();

                JObject oc_json_data = JObject.Parse(it.Data);

                var fieldData = oc_json_data.SelectToken("$.content");
                var tableNameItem = oc_json_data.SelectToken("$.table_name");
                var pkItem = oc_json_data.SelectToken("$.pk");
                var actionTypeItem = oc_json_data.SelectToken("$.action_type");

                entityJson.Add("oc_id", it.Id);
                entityJson.Add("table_name", tableNameItem);
                entityJson.Add("pk", pkItem);
                entityJson.Add("action_type", actionTypeItem);
                entityJson.Add("content", fieldData);

                return entityJson;
            }).ToArray();

            JObject body = new JObject();
            body.Add("jobs", new JArray(items));
            var bodyStr = JSON.ToJSONString(body);
            // The id is computed from the serialized {"jobs": [...]} object alone, before the
            // wrapper is built. The result has the shape {"job_id": id, "body": {"jobs": [...]}}.
            var consistentTaskId = JSON.CreateConsistentTaskId(bodyStr);

            var signData = new JObject();
            signData.Add("job_id", consistentTaskId);
            signData.Add("body", body);
            return signData;
        }

        public JObject BuildPostData2(List<JObject> jobs, long mktId)
        {
            // oc_mkt_id (the store id as a string) is added to the caller's own JObjects in place,
            // and ToArray forces that to happen now. JObject.Add throws if an item already has
            // oc_mkt_id, e.g. when the same list is passed in twice.
            var items = jobs.Select(it =>
            {
                it.Add("oc_mkt_id", Convert.ToString(mktId));
                return it;
            }).ToArray();

            JObject body = new JObject();
            body.Add("jobs", new JArray(items));
            var bodyStr = JSON.ToJSONString(body);

            // job_id is the MD5 digest of the serialized body, so identical jobs in the same order
            // with the same store id get the same id.
            var job_id = EncryptUtils.MD5Encrypt(bodyStr);

            var signData = new JObject();
            signData.Add("job_id", job_id);
            signData.Add("body", body);
            return signData;
        }


        /// <summary>
        /// Refreshes at most once, and only when the cache is empty, then rereads the cache. If the
        /// refresh fails, the result is still null or empty, which the callers check.
        /// </summary>
        public async Task<string> GetSavedToken(string dataAuthUrl, string merchantId)
        {
            var accessToken = LruDiskCache.Instance.GetString(ACCESS_TOKEN);
            if (String.IsNullOrEmpty(accessToken))
            {
                await RefreshTokenAsync(dataAuthUrl, merchantId);
                accessToken = LruDiskCache.Instance.GetString(ACCESS_TOKEN);
            }
            return accessToken;
        }

        /// <summary>
        /// Reads the cache only and never triggers a refresh.
        /// </summary>
        public string GetCacheToken()
        {
            return LruDiskCache.Instance.GetString(ACCESS_TOKEN);
        }

        /// <summary>
        /// An empty token removes the cache entry, so the next GetSavedToken refreshes again.
        /// Exceptions are reported over SignalR and swallowed, leaving any previously cached token
        /// in place.
        /// </summary>
        public async Task RefreshTokenAsync(string dataAuthUrl, string merchantId)
        {
            try
            {
                var token = await GetAccessToken(dataAuthUrl, merchantId);
                if (string.IsNullOrEmpty(token))
                {
                    LruDiskCache.Instance.Remove(CloudRepository.ACCESS_TOKEN);
                    return;
                }

                LruDiskCache.Instance.AddString(CloudRepository.ACCESS_TOKEN, token);
                Console.WriteLine(">>>>>>>>>>>>>>>>>>>>>>> token refreshed <<<<<<<<<<<<<<<<<<<<<<<");
            }
            catch (Exception ex)
            {
                SignalRClient.Instance.ReportError("Failed to get token.\r\nPlease check the token api.\r\nReason: " + ex.Message);
                Log.e(TAG, "Failed to get refresh token.  " + ex.Message);
            }

        }
        /// <summary>
        /// Builds the same three headers that UploadData builds inline.
        /// </summary>
        public Dictionary<String, String> GetRequestHeaders(string accessToken, string storeId, string userId)
        {
            var headers = new Dictionary<String, String>();
            headers.Add("Authorization", "Bearer " + accessToken);
            headers.Add("marketid", storeId);
            headers.Add("userId", userId);
            return headers;
        }

        public JObject GetStoreInfo(string host, long storeId)
        {
            // Sends only the marketid header and no Authorization. A non-200 or unparsable reply,
            // or any exception, yields null.
            var url = host + "/Getmktinfo";
            var headers = new Dictionary<String, String>();
            headers.Add("marketid", Convert.ToString(storeId));
            CommResult<JObject> result = null;
            try
            {
                var api_res = HttpUtil.Get(url, headers);
                result = JSON.ParseObject<CommResult<JObject>>(api_res);
                if (result == null || result.Code != HttpStatusCode.OK.GetCode())
                {
                    return null;
                }

                return result.Data;
            }
            catch (Exception e)
            {
                Log.e(TAG, "Failed to query status. " + e.Message);
            }
            return null;
        }

        public CommResult<JObject> VerifyStore(string host, long storeId, string userId = null)
        {
            // Unlike GetStoreInfo, this method always returns a CommResult: 401 when no token can
            // be obtained, 901 when the reply cannot be parsed or the call throws, and otherwise
            // the server's own result whatever its code.
            var accessToken = GetSavedToken(_config.access_token_url, _config.merchantId).GetAwaiter().GetResult();
            if (string.IsNullOrEmpty(accessToken))
            {
                Log.e(TAG, "Failed to get access token. ");
                return new CommResult<JObject>()
                {
                    Code = HttpStatusCode.Unauthorized.GetCode(),
                    Msg = "Failed to get access token. "
                };
            }

            var url = host + "/Getmktinfo";
            var headers = new Dictionary<String, String>();
            headers.Add("marketid", Convert.ToString(storeId));
            headers.Add("userId", userId);
            headers.Add("Authorization", "Bearer " + accessToken);
            CommResult<JObject> result = null;
            try
            {
                var api_res = HttpUtil.Get(url, headers);
                result = JSON.ParseObject<CommResult<JObject>>(api_res);
                if (result == null)
                {
                    result = new CommResult<JObject>
                    {
                        Code = 901,
                        Msg = "Failed to verify store."
                    };
                }
            }
            catch (Exception e)
            {
                Log.e(TAG, "Failed to query status. " + e.Message);
                result = new CommResult<JObject>
                {
                    Code = 901,
                    Msg = e.Message
                };
            }
            return result;
        }

        public async Task<string> GetAccessToken(String dataAuthUrl, String merchantId)
        {
            //1. authapi
            var authApi = ApiService.Instance.GetAuthApi(dataAuthUrl);
            //2. api/clients 获取账户密码
            var grantClient = await authApi.GetGrantClientByProduction(merchantId);

            // When AppUtil.IsDebug() is true, the production credentials are fetched first and
            // then replaced by the dev endpoint's.
            if (AppUtil.IsDebug())
            {
                grantClient = await authApi.GetGrantClientByDev(merchantId);
            }

            // A missing client_secret or client_id makes SelectToken return null and ToObject
            // throw; RefreshTokenAsync catches that.
            var clientSecret = grantClient.SelectToken("$.client_secret").ToObject<String>();
            var clientId = grantClient.SelectToken("$.client_id").ToObject<String>();
            //3. api/token 获取 accessToken
            return await authApi.GetAccessToken(clientSecret, clientId);
        }

        public async Task<JObject> GetMarketInfo(string dataUploadUrl, long mktId, string token)
        {
            // Returns whatever the data upload API gives back for the market, with no status check
            // here.
            var dataUploadApi = ApiService.Instance.GetDataUploadApi(dataUploadUrl);
            return await dataUploadApi.GetMarketInfo(mktId, token);
        }


        public UploadResult UploadDataToCloud(List<JObject> jobs)
        {
            // Returns null when no token can be obtained, after a SignalR report. Otherwise it
            // returns the UploadDataNoRetry result, tagged with the sent job id and timed on the
            // console.
            var authUrl = _config.access_token_url;
            var merchantId = this._config.merchantId;
            var storeId = this._config.store_id;

            //   ***************  service变量  *****************
            var accessToken = GetSavedToken(authUrl, merchantId).GetAwaiter().GetResult();
            if (String.IsNullOrEmpty(accessToken))
            {
                Log.e(TAG, "Failed to get access token. ");
                SignalRClient.Instance.ReportError("Failed to get access token.");
                return null;
            }

            // **************** 构建 Post Data ********************
            var post_data = BuildPostData2(jobs, storeId);
            // The body is built before posting so that its job_id can be logged and copied into
            // the result.
            var jobId = ((JValue)post_data.SelectToken("$.job_id")).ToString();

            Log.i(TAG, "Post::SyncData(Direct). JobId: " + jobId);

            Stopwatch stopwatch = Stopwatch.StartNew();

            Console.WriteLine($"******************** upload started ***************************");
            Console.WriteLine($"Job Id: {jobId} - Count:{jobs.Count} ");
            var response = UploadDataNoRetry(accessToken, post_data);
            Console.WriteLine($"******************** upload stoped ***************************");


            //停止计时器
            stopwatch.Stop();

            //输出执行时间
            Console.WriteLine($"Execution Time: {stopwatch.ElapsedMilliseconds} ms. ");
            // requestJobId is the id that was sent and JobId is the id the server echoed, so
            // callers can compare the two.
            response.requestJobId = jobId;
            return response;
        }
    }
}
