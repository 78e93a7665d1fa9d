/*
 * An abstract background task that sends batches of locally queued jobs to the cloud and deletes
 * the ones the cloud reports as processed. OnPreExecute rebuilds the message service and cloud
 * repository from the current config on each run, so ReloadConfiguration must have supplied a
 * config before Execute. Subclasses implement DoInBackground, typically reading pending jobs and
 * passing them to OnUpload. A job that blocks the batch is marked as an error rather than removed.
 */
using EvmeTor.DataService.vposDataUploadService.Repository;
using EvmeTor.DataService.vposDataUploadService.Service;
using EvmeTor.DataService.vposDataUploadService.Service.Impl;
using EvmeTor.Market.Common.Util;
using EvmeTor.Market.Core.Task;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace EvmeTor.DataService.vposDataUploadService.Worker
{
    /// <summary>
    /// 把本地数据库 t_out_csmsg 中的任务上传到云端, 完成的任务(云端处理过的id)从本地删除
    /// </summary>
    public abstract class LoaclJobMonitorTask : AsyncTaskOfAndroid<string, int, bool>
    {
        private const string TAG = "LoaclJobMonitorTask";

        protected ProcessOutMsgService processMsgService;

        protected CloudRepository cloudRepository;

        public override void OnPreExecute()
        {
            base.OnPreExecute();
            // Both collaborators are recreated on every Execute, so a config loaded with
            // ReloadConfiguration takes effect on the next run.
            processMsgService = new ProcessOutMsgServiceImpl(config);
            cloudRepository = new CloudRepository();
            cloudRepository.SetConfig(config);
        }

        /// <summary>
        /// 上传一批任务, 按结果完成、阻止或等待下一次
        /// </summary>
        public void OnUpload(List<JObject> jobs)
        {
            var result = cloudRepository.UploadDataToCloud(jobs);
            // No result means nothing is removed; the jobs stay pending and can be read again on a
            // later pass.
            if (result == null)
            {
                return;
            }
            // In any of these cases no ids are removed, even if some were processed, so the whole
            // batch stays local for a retry.
            if (result.IsInvalidToken || result.HasError || result.NeedWaitSignalRCallback)
            {
                Log.e(TAG, $"Upload job [{result.requestJobId}] not done. {result.Reason}");
                return;
            }

            // Processed ids are removed before the blocking job is marked, so an interrupted batch
            // still loses the jobs that went through.
            OnCompleteJob(result.CloudProcessedIds);

            if (result.IsInterrupt && result.BlockFromId != null)
            {
                // Only the single job at BlockFromId is flagged, with the cloud's reason; other
                // unprocessed jobs stay pending.
                processMsgService.MarkAsError(result.BlockFromId.Value, result.Reason);
            }
        }

        /// <summary>
        /// 云端已处理的任务从本地删除
        /// </summary>
        public virtual void OnCompleteJob(List<long> ids)
        {
            if (ids == null || ids.Count == 0)
            {
                return;
            }
            // A failed delete is only logged, so those jobs remain in the table and may be
            // uploaded again.
            if (!processMsgService.RemoveJobByIds(ids))
            {
                Log.e(TAG, $"Failed to remove job(s) [{string.Join(",", ids)}]");
            }
        }
    }
}
