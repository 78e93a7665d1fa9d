/*
 * Uploads batches through ThreadMethod, which OnPreExecute installs as MultiConsumerTask's DoWork
 * after creating the CloudRepository with the task's config. DoInBackground only keeps the task
 * alive, sleeping in three-second steps until stop is set. For each batch, ThreadMethod skips
 * blocked tables, records the lowest Id, uploads, blocks the table if the upload was interrupted,
 * and removes the Ids the cloud reports as processed.
 */
using EvmeTor.DataService.vposDataUploadService.Model;
using EvmeTor.DataService.vposDataUploadService.Repository;
using EvmeTor.Market.Core.Task;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace EvmeTor.DataService.vposDataUploadService.Worker
{
    public class SyncData2CloudTask : AsyncTaskOfAndroid<string, int, string>
    {
        private static readonly string TAG = "SyncData2CloudTask";
        private CloudRepository cloudRepository = null;

        /// <summary>
        /// Static, so the lowest-Id records and the blocked tables are shared by all instances;
        /// this class never removes a blocked table.
        /// </summary>
        private static Dictionary<string, long> processedJobMap = new Dictionary<string, long>();
        private static HashSet<string> BlockTable = new HashSet<string>();

        #region Override Methods
        public override string DoInBackground()
        {
            Console.WriteLine($"-----> Task opened (Thread Id: {Thread.CurrentThread.ManagedThreadId}) <-----");
            stop = false;
            while (!stop) // Task判斷須退出
            {
                Thread.Sleep(3000);
            }
            Console.WriteLine("----->SyncData2CloudTask Task has ended <-----");

            return string.Empty;
        }
        // 將資料分批處理
        private int ThreadMethod(object obj)
        {
            List<PushJobVO> list = (List<PushJobVO>)obj;
            Console.WriteLine($"Count: {list.Count}  ---> processing ");
            List<string> distinctTableName          = list.Select(it => it.Key).Distinct().ToList();
            // The batch is treated as one table; only the first distinct key is used to check and
            // update the block list.
            string       theTableNameOfDataToUpload = distinctTableName?.FirstOrDefault();

            // 如果表名在阻止访问表中，则直接返回
            if (BlockTable.Contains(theTableNameOfDataToUpload))
            {
                return 0;
            }

            // 最小的 ID 将用作最后一个通信的 ID（正在处理）
            long min = list.Min(it => it.Id);
            // Expects a non-empty list, because Min throws on an empty one.
            processedJobMap[distinctTableName?.FirstOrDefault()] = min;

            UploadResult result = cloudRepository.UploadData(list);

            // 如果我们被阻止上传数据，我们将表名添加到阻止访问表中
            if (result.IsInterrupt)
            {
                BlockTable.Add(theTableNameOfDataToUpload);
            }

            if (result.IsProcessed)
            {
                if (result.CloudProcessedIds != null && result.CloudProcessedIds.Count() > 0)
                {
                    list.RemoveAll(it => result.CloudProcessedIds.Contains(it.Id));
                }
            }

            // For example, 10 items of which the cloud reports 7 as processed returns 3; if
            // IsProcessed is false, all 10 remain and 10 is returned.
            return list.Count();
        }

        public override void OnPreExecute()
        {
            base.OnPreExecute();
            cloudRepository = new CloudRepository();
            cloudRepository.SetConfig(config);
            MultiConsumerTask.GetInstance().DoWork = ThreadMethod;
        }
        public override void OnProgressUpdate(int Percentage, object pram_data)
        {

        }

        #endregion
    }
}
