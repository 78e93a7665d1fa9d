/*
 * Fast-line upload loop. Each round takes pending jobs from the configured fast-line tables, marks
 * their oc_data so that a Kafka reply is required, and uploads them. Completed jobs are either
 * handled by the base task or moved to history, depending on IsKeepHistory.
 */
using EvmeTor.DataService.vposData.UploadService.Tasks;
using EvmeTor.DataService.vposDataUploadService.Configuration;
using EvmeTor.Market.Common.Util;
using EvmeTor.Market.Core;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace EvmeTor.DataService.vposData.UploadService
{
    public class UploadFastLineTask : UploadRegularLineTask
    {
        private const string TAG = "UploadFastLineTask";
        private MGConfig _config;

        private const int DEPENDE_ON_KAFKA = 1;

        public UploadFastLineTask(MGConfig config) : base()
        {
            _config = config;
        }

        public override int GetPeriod()
        {
            var config = (GlobalConfiguration)base.config;
            // Defaults to 60 when fastLinePeriod is not set.
            return config.fastLinePeriod ?? 60;
        }

        protected override void DoWork()
        {
            var config = (GlobalConfiguration)base.config;
            // With no fast-line tables configured, the round does nothing.
            if (string.IsNullOrEmpty(config.fastLineTables))
            {
                Log.i(TAG, "The express line doesn't require work.");
                return;
            }

            var fastTables = config.fastLineTables;
            // Table names are trimmed, so " a, b " gives [a, b].
            var array = fastTables.Split(',')
                .Select(s => s.Trim())
                .ToArray();

            // Takes at most 500 pending jobs from the listed tables per round. Each job's oc_data
            // JSON string is parsed, given need_kafka_resp = 1 and written back as a string.
            var jobs = processMsgService.ListPedingJobInclude(array, 500)
                .Select(it =>
                {
                    var oc_data = it.SelectToken("$.oc_data")?.ToObject<string>();
                    var oc_data_obj = JObject.Parse(oc_data);
                    // 重点对于快线服务而言，要求Kafka回复
                    oc_data_obj.Add("need_kafka_resp", DEPENDE_ON_KAFKA);
                    it["oc_data"] = oc_data_obj.ToString();

                    return it;
                })
                .ToList();

            if (jobs.Count == 0)
            {
                Log.i(TAG, "Fast Line No job to do.");
            }
            else
            {
                OnUpload(jobs);
            }
        }

        public override void OnCompleteJob(List<long> ids)
        {
            // A null or empty id list means nothing to complete.
            if (ids == null || ids.Count == 0)
            {
                return;
            }
            var config = (GlobalConfiguration)base.config;
            // 当需要保留历史记录记录或配置读取异常时
            bool isSuccess;
            // Null and false both fall back to the base completion handling; only true moves the
            // jobs to history.
            if (config.IsKeepHistory == null || config.IsKeepHistory == false)
            {
                base.OnCompleteJob(ids);
            }
            else if (config.IsKeepHistory == true)
            {
                isSuccess = processMsgService.MoveJob2HistoryByIds(ids);
                if (!isSuccess)
                {
                    Log.e(TAG, $"Failed to move items. The following includes {string.Join(",", ids)}");
                }
                else
                {
                    Log.i(TAG, $"Successfully move record to history. Move Job Id(s) [{string.Join(",", ids)}]");
                }
            }
        }
    }
}
