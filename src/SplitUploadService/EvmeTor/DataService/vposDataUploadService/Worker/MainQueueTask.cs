/*
 * Background loop that drains the per-table queues in the dispatcher's consumerMap into batches
 * and hands each batch to MultiConsumerTask. Until stop is set, it sleeps a second when there is
 * no dispatcher or no queue, and otherwise walks a snapshot of the map one table at a time. Each
 * non-empty queue gives up items until 100 are taken or 5 seconds pass, and the list goes with the
 * table key to AddQueue. Exceptions are logged and followed by a five-second pause.
 */
using EvmeTor.DataService.vposDataUploadService.Model;
using EvmeTor.Market.Common.Util;
using EvmeTor.Market.Core.Task;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace EvmeTor.DataService.vposDataUploadService.Worker
{
    public class MainQueueTask : AsyncTaskOfAndroid<string, int, bool>
    {
        private static readonly string TAG = "MainQueueTask";

        /// <summary>
        /// Batch size cap and collection window in seconds.
        /// </summary>
        private int maximum = 100;
        private int acquisitionTime = 5;

        #region Override Methods
        private TaskDispatcher _taskDispatcher;
        public MainQueueTask(TaskDispatcher taskDispatcher)
        {
            _taskDispatcher = taskDispatcher;
        }
        public override bool DoInBackground()
        {
            while (!stop)
            {
                if (_taskDispatcher == null || _taskDispatcher.consumerMap.Count == 0)
                {
                    Thread.Sleep(1000);
                    continue;
                }
                try
                {
                    // ToList takes a snapshot, so a table added during a round is picked up in the
                    // next one; tables are handled in turn, so one table can hold up the rest for
                    // up to the window.
                    _taskDispatcher.consumerMap.ToList().ForEach((group) =>
                    {
                        //在設定時間與數量內完成搬移，否則就交給Consumer Process
                        List<PushJobVO> collectList = new List<PushJobVO>();
                        ConcurrentQueue<PushJobVO> queue = group.Value;
                        int count = queue.Count;
                        if (count == 0) return;

                        DateTime startTime = DateTime.Now;
                        DateTime endTime = DateTime.Now;
                        TimeSpan timedif = new TimeSpan(0);
                        int collectCount = 0;
                        // For example, a queue holding 30 items yields all 30, and the loop then
                        // keeps checking the empty queue until 5 seconds pass; a queue holding 250
                        // yields 100 and leaves 150 for later rounds.
                        while (timedif.TotalSeconds <= acquisitionTime && collectCount < maximum)
                        {
                            if (queue.Count <= 0)
                            {
                                endTime = DateTime.Now;
                                timedif = endTime - startTime;
                                continue;
                            }

                            PushJobVO vo = null;
                            bool isGetValueSuccess = queue.TryDequeue(out vo);
                            if (isGetValueSuccess)
                            {
                                collectList.Add(vo);
                                collectCount++;
                            }
                            endTime = DateTime.Now;
                            timedif = endTime - startTime;
                        }

                        if (collectList.Count > 0)
                        {
                            Console.WriteLine(string.Format(" Append data on tableName: {0}, Count: {1}", group.Key, collectList.Count));
                            MultiConsumerTask.GetInstance().AddQueue(group.Key, collectList);
                        }

                    });
                }
                catch (Exception e)
                {
                    Log.e(TAG, e.Message);
                    Thread.Sleep(5000);
                    continue;
                }
            }
            Console.WriteLine("----->MainQueueTask Task has ended <-----");
            return true;
        }
        #endregion

    }
}
