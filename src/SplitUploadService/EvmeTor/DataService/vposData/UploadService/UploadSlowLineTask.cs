/*
 * Slow-line upload loop. Each round uploads up to 500 pending jobs that fall outside the fast-line
 * tables, or any pending jobs when no fast-line tables are configured, then waits config.interval
 * before the next round.
 */
using EvmeTor.DataService.vposData.UploadService.Tasks;
using EvmeTor.DataService.vposDataUploadService.Configuration;
using EvmeTor.Market.Common.Util;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace EvmeTor.DataService.vposData.UploadService
{
    public class UploadSlowLineTask : UploadRegularLineTask
    {
        private const string TAG = "UploadSlowLineTask";

        public override int GetPeriod()
        {
            var config = (GlobalConfiguration)base.config;
            return config.interval;
        }

        protected override void DoWork()
        {
            var jobList = new List<JObject>();
            var config = (GlobalConfiguration)base.config;
            // A whitespace-only table list counts as empty, so all pending jobs become eligible
            // for the slow line.
            if (config.fastLineTables != null && config.fastLineTables.Trim().Length > 0)
            {
                // 取出配置express line表之外所有的数据
                var fastTables = config.fastLineTables;
                var array = fastTables.Split(',')
                    .Select(s => s.Trim())
                    .ToArray();

                jobList = processMsgService.ListPedingJobExclude(array, 500);
            }
            else
            {
                jobList = processMsgService.ListPendingJob(500);
            }

            if (jobList.Count == 0)
            {
                Log.i(TAG, "Slow Line No job to do.");
            }
            else
            {
                OnUpload(jobList);
            }
        }
    }
}
