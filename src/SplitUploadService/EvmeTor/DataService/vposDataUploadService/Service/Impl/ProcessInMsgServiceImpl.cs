/*
 * Executes inbound cloud tasks held in a local repository and reports each outcome back to the
 * cloud. On the synchronous path, OnProcessPenddingAction reads up to ReadCount pending records
 * and OnProcessAllInMsg passes each one to OnProcessSingleInMsg. That method deletes records that
 * succeed, blocks those that fail, and adds an outcome to the shared executeSqlResults list, which
 * OnReportProcessResult then posts as one batch. On the asynchronous path, each message is run
 * concurrently and its result is posted to the callback_url named inside its own JSON. Because
 * executeSqlResults is cleared at the start of each batch, batches on one instance must run one at
 * a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using EvmeTor.DataService.vposDataUploadService.Api;
using EvmeTor.DataService.vposDataUploadService.Configuration;
using EvmeTor.DataService.vposDataUploadService.Model.BO;
using EvmeTor.DataService.vposDataUploadService.Repository;
using EvmeTor.DataService.vposDataUploadService.Util;
using EvmeTor.Market.Common.Util;
using EvmeTor.Market.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvmeTor.DataService.vposDataUploadService.Service.Impl
{
    /// <summary>
    /// 后台数据服务(处理云端发送的待处理任务): 增删改商品
    /// </summary>
    public class ProcessInMsgServiceImpl : ProcessInMsgService
    {
        public static string TAG = "ProcessInMsgServiceImpl";

        /// <summary>
        /// Local store of inbound messages; it executes their content and is used to list, count,
        /// add, mark and remove them.
        /// </summary>
        private InMsgRepository inMsgRepository = new InMsgRepository();

        private int ReadCount = 500; //每次获取记录的条数

        /// <summary>
        /// Set only when the constructor receives a GlobalConfiguration; OnReportProcessResult
        /// reads its URLs, merchant, store and user from it.
        /// </summary>
        private GlobalConfiguration _config;
        private CloudRepository cloudRepository;
        /// <summary>
        /// Per-batch results as (local id, "D" or "E", message), filled by CollectExecutionResult
        /// and drained into the report.
        /// </summary>
        private List<(long? local_id, string status, string tips)> executeSqlResults = new List<(long? local_id, string status, string tips)>();

        /// <summary>
        /// Leaves _config and cloudRepository null, so OnProcessAllInMsg and both reporting methods
        /// need the MGConfig constructor.
        /// </summary>
        public ProcessInMsgServiceImpl()
        {

        }

        public ProcessInMsgServiceImpl(MGConfig config)
        {
            // Any other MGConfig type leaves _config null, although cloudRepository still receives
            // the config.
            if (config is GlobalConfiguration c)
            {
                _config = c;
            }

            cloudRepository = new CloudRepository();
            cloudRepository.SetConfig(config);
        }

        /// <summary>
        /// 处理所有来自云端的任务(增删改商品) (同步)
        /// </summary>
        /// <param name="inMsgs"></param>
        public void OnProcessAllInMsg(List<InCsMsgBO> inMsgs)
        {
            // Drops the previous batch's results so that only this batch is reported.
            executeSqlResults.Clear();

            inMsgs?.ForEach(it =>
            {
                OnProcessSingleInMsg(it);
            });

            // Each tuple becomes one JSON object; for example, (42, "D", "Successfully executed
            // sql.") becomes {"mc_aid":42,"mc_status":"D","mc_err_msg":"Successfully executed
            // sql."}. An empty or null input still posts an empty array.
            var jsonArray = executeSqlResults.Select(it =>
            {
                JObject obj = new JObject();
                obj.Add("mc_aid", it.local_id);
                obj.Add("mc_status", it.status);
                obj.Add("mc_err_msg", it.tips);
                return obj;
            }).ToList();

            // 最后批量上报
            OnReportProcessResult(jsonArray);
        }

        /// <summary>
        /// 统计大写机本地数据库的数据处理结果
        /// </summary>
        /// <param name="id"></param>
        /// <param name="tips"></param>
        private void CollectExecutionResult(long? id, string status, string tips)
        {
            // Outcomes without a local id are left out of the report, even though the record
            // itself is still removed or marked as an error.
            if (id != null)
                executeSqlResults.Add((id, status, tips));
        }

        /// <summary>
        /// Runs one record through the repository, which returns (success, local id, operation
        /// result, error). On success it records "D", removes the record and returns the operation
        /// result. On failure it marks the record as an error, which HasBlockedRecord then counts,
        /// records "E", keeps the record and returns null.
        /// </summary>
        public object OnProcessSingleInMsg(InCsMsgBO it)
        {
            object operationResult = null;
            var validation = false;

            var groupId = it.Id;
            var content = it.Data;
            var status = it.Status;

            (bool, long?, object? operationResult, string? error_msg) res = inMsgRepository.OnProcessActionWithResult(content);

            if (res.Item1)
            {
                // 处理成功
                CollectExecutionResult(res.Item2, "D", "Successfully executed sql.");
                operationResult = res.Item3;
            }
            else
            {
                // Setting this flag on failure is the only thing that keeps the record from being
                // deleted below.
                validation = true;
                // 处理失败
                string error_msg = Convert.ToString(res.error_msg);

                // 将失败的记录标识为(Error Block)
                inMsgRepository.MarkAsError(groupId, status, error_msg);
                CollectExecutionResult(res.Item2, "E", error_msg);
            }

            if (!validation)
            {
                // 没有错误才删除
                inMsgRepository.RemoveAction(groupId);
            }

            return operationResult;
        }

        /// <summary>
        /// 批量处理 并回调callback_url
        /// </summary>
        /// <param name="inMsgs"></param>
        public async Task<bool> OnProcessAndInvokeCallback(List<InCsMsgBO> inMsgs)
        {
            // Every message is started at once and they run concurrently. WhenAll rethrows if any
            // task throws, for example on a missing callback_url; otherwise it returns true
            // whatever each action's outcome.
            var tasks = inMsgs?.Select(it =>
            {
                var groupId = it.Id;
                var content = it.Data;
                return OnProcessContentAsync(groupId, content);
            }).ToList();

            await Task.WhenAll(tasks);
            return true;
        }

        public async Task OnProcessContentAsync(long groupId, string content)
        {
            // Invalid JSON is only logged and gets no callback. The callback_url is checked before
            // the action runs, so nothing is executed that could not be reported.
            var valid = JSON.IsValidJson(content);
            if (!valid)
            {
                Log.e(TAG, $"Invalid json. From local DB [In Msg][{groupId}]. ");
                return;
            }

            var item = JObject.Parse(content);

            var callbackUrl = item.SelectToken("$.callback_url")?.ToObject<string>() ?? string.Empty;
            if (string.IsNullOrEmpty(callbackUrl))
            {
                throw new ArgumentException("Invalid content. 'callback_url' is not null.");
            }

            (bool, long?, object? operationResult, string? error_msg) res = inMsgRepository.OnProcessActionWithResult(content);

            JObject body;

            // The success body carries result 1 and the operation result as a string (or null);
            // the failure body carries result 0 and the error message.
            if (res.Item1) // 处理成功
            {
                body = new JObject
                {
                    { "result", 1 },
                    { "operation_id", res.operationResult == null? null : Convert.ToString(res.operationResult)},
                    { "error_msg", null }
                };
            }
            else
            {
                // 处理失败
                string err = Convert.ToString(res.error_msg);
                body = new JObject
                {
                    { "result", 0 },
                    { "operation_id", null },
                    { "error_msg", err }
                };
            }

            // Unlike OnProcessSingleInMsg, this path neither marks nor removes the stored record.
            await OnReportResultByCallbackUrl(callbackUrl, body);
        }

        /// <summary>
        /// 获取要处理的记录
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public List<InCsMsgBO> ListPendingRecord(int num)
        {
            // The num argument caps how many records are returned.
            var actions = inMsgRepository.GetActions(num);
            return actions;
        }

        /// <summary>
        /// 是否存在处理出错并已经被暂停处理的记录
        /// </summary>
        /// <returns></returns>
        public bool HasBlockedRecord()
        {
            // These are the records flagged by MarkAsError, which are kept in place instead of
            // being deleted.
            var count = inMsgRepository.GetErrorRecordCount();
            return count > 0;
        }

        /// <summary>
        /// 从数据库获取一批数据，按增删改的类型分批次上报(同步)
        /// </summary>
        public void OnProcessPenddingAction()
        {
            // The count check skips the read when nothing is pending; the empty-list check below
            // covers a read that returns no records anyway.
            var pendCount = GetPendingCount();
            if (pendCount == 0)
            {
                return;
            }

            var actions = ListPendingRecord(ReadCount);
            if (actions.Count == 0)
            {
                Log.i(TAG, "No action to do.");
                return;
            }

            OnProcessAllInMsg(actions);
        }

        /// <summary>
        /// 获取待处理记录数量
        /// </summary>
        /// <returns></returns>
        public int GetPendingCount()
        {
            return inMsgRepository.GetPendingCount();
        }

        /// <summary>
        /// 插入单条数据
        /// </summary>
        /// <param name="bo"></param>
        /// <returns></returns>
        public bool AddPendingRecord(InCsMsgBO bo)
        {
            return inMsgRepository.AddJob(bo);
        }

        /// <summary>
        /// 批量插入数据
        /// </summary>
        /// <param name="bos"></param>
        /// <returns></returns>
        public bool AddPendingRecord(List<InCsMsgBO> bos)
        {
            return inMsgRepository.AddJobs(bos);
        }

        /// <summary>
        /// 上报同步的结果
        /// 每批次上报前从数据库取access_token
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public CommResult<JObject> OnReportProcessResult(List<JObject> args)
        {
            var access_token_url = _config.access_token_url;
            var merchantId = _config.merchantId;
            var cloud_sync_url = _config.cloud_sync_url;
            var store_id = _config.store_id;
            var loginId = _config.UserId;
            // A saved token is fetched for each batch, blocking on the async call. Because this is
            // outside the try, any failure here propagates to the caller.
            var token = cloudRepository.GetSavedToken(access_token_url, merchantId).GetAwaiter().GetResult();

            JArray body = new JArray();
            // The objects are wrapped in a JArray so the whole batch goes out in a single request.
            args.ForEach((x) => body.Add(x));
            var bodyJson = body.ToString();
            Console.WriteLine("[POST] -> SyncToMsgStatus -> " + bodyJson);

            CommResult<JObject> res = null;
            DataUploadApi api = ApiService.Instance.GetDataUploadApi(cloud_sync_url);
            // Any failure in the post is reported over SignalR and logged, and the method then
            // returns null instead of throwing.
            try
            {
                string methodName = "SyncToMsgStatus";

                // 调用webapi
                res = api.PostAsync(methodName, body, store_id, loginId, token).GetAwaiter().GetResult();

                Console.WriteLine("已经成功调用SyncToMsgStatus的webapi");
            }
            catch (Exception e)
            {
                SignalRClient.Instance.ReportError("An error has occurred.\r\nReason: " + e.Message);
                Log.e(TAG, "Failed to post 'ProcessMsgComplete' webapi.\r\n" + e.Message);
            }

            return res;
        }

        /// <summary>
        /// 将处理结果回调到callback_url
        /// </summary>
        /// <param name="url"></param>
        /// <param name="body"></param>
        public async Task<JObject?> OnReportResultByCallbackUrl(string url, JObject body)
        {
            // Uses the cached token, unlike the batch report, which fetches a saved one. This call
            // is also outside the try.
            var token = cloudRepository.GetCacheToken();

            try
            {
                var bodyJson = body.ToString();
                // 创建HttpClient实例
                using HttpClient client = new HttpClient();

                var request = new HttpRequestMessage(HttpMethod.Post, url);

                // 构建请求体
                var content = new StringContent(bodyJson, Encoding.UTF8, "application/json");

                // 设置请求体
                request.Content = content;

                // 设置请求头中的Authorization字段
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                // 发送POST请求并等待响应
                using HttpResponseMessage response = await client.SendAsync(request);

                // The URL and body are logged only after SendAsync returns, so a send that throws
                // leaves only the error log.
                Console.WriteLine("Call Webapi: [POST] " + url);
                Console.WriteLine("Request body:\r\n" + bodyJson);
                Log.i(TAG, "Call Webapi: [POST] " + url);
                Log.i(TAG, "Request body:\r\n" + bodyJson);

                // 确保响应状态码为200
                response.EnsureSuccessStatusCode();

                // 读取响应内容
                string json = await response.Content.ReadAsStringAsync();

                Console.WriteLine("Webapi Response:\r\n" + json);
                Log.i(TAG, "Callback Webapi Response:\r\n" + json);

                Console.WriteLine("回调Webapi已执行完成");

                // Returns null on both success and failure; the response body is only logged, and
                // the caller ignores the result.
                return default;
            }
            catch (Exception ex)
            {
                SignalRClient.Instance.ReportError("An error has occurred.\r\nReason: " + ex.Message + "\r\nPlease check the report callback request.");
                Log.e(TAG, "Failed to invoke callback url.\r\n" + ex.Message);
            }

            return default;
        }
    }
}
