/*
 * Keeps one queue of job batches per key and runs at most one consumer per key on the thread pool,
 * so batches for one key are handled in order while different keys run in parallel. A batch stays
 * at the head of its queue until DoWork reports zero remaining; any other result, or an exception,
 * waits five seconds and retries the same batch. This means a batch that never completes holds
 * back every later batch for its key.
 */
using EvmeTor.DataService.vposDataUploadService.Model;
using EvmeTor.Market.Common.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace EvmeTor.DataService.vposDataUploadService.Worker
{
    /// <summary>
    /// 每张表一个消费者: 依次把该表的批次交给 DoWork (返回未完成的数量), 未完成的批次稍后重试
    /// </summary>
    public class MultiConsumerTask
    {
        private static readonly string TAG = "MultiConsumerTask";

        private static readonly MultiConsumerTask _instance = new MultiConsumerTask();

        public static MultiConsumerTask GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Receives one batch as an object and returns how many of its jobs are still not done;
        /// when it is unset, the whole batch counts as remaining.
        /// </summary>
        public Func<object, int> DoWork { get; set; }

        /// <summary>
        /// Milliseconds to wait before retrying a batch that was not fully done.
        /// </summary>
        private const int RETRY_DELAY = 5000;

        private readonly ConcurrentDictionary<string, ConcurrentQueue<List<PushJobVO>>> queues = new ConcurrentDictionary<string, ConcurrentQueue<List<PushJobVO>>>();

        /// <summary>
        /// Holds a key while a consumer is running for it; TryAdd succeeding is what grants the
        /// right to start one.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> consuming = new ConcurrentDictionary<string, bool>();

        public void AddQueue(string key, List<PushJobVO> jobs)
        {
            queues.GetOrAdd(key, k => new ConcurrentQueue<List<PushJobVO>>()).Enqueue(jobs);
            // Only the caller that adds the flag starts a consumer; if one is already running, the
            // new batch just waits in the queue.
            if (consuming.TryAdd(key, true))
            {
                Task.Run(() => Consume(key));
            }
        }

        private void Consume(string key)
        {
            var queue = queues[key];
            // Peek rather than dequeue, so a failed batch stays first and is retried before
            // anything behind it.
            while (queue.TryPeek(out var jobs))
            {
                var remaining = jobs.Count;
                try
                {
                    // If DoWork throws, remaining keeps the full count, so the batch is retried
                    // after the delay.
                    remaining = DoWork?.Invoke(jobs) ?? jobs.Count;
                }
                catch (Exception e)
                {
                    Log.e(TAG, $"[{key}] {e.Message}");
                }
                // The same list is passed again on retry; for example, a result of 3 for a batch
                // of 10 leads to a retry with those same 10 jobs.
                if (remaining == 0)
                {
                    queue.TryDequeue(out _);
                }
                else
                {
                    Thread.Sleep(RETRY_DELAY);
                }
            }
            // A batch enqueued after the loop ended but before this removal would not have started
            // a consumer, because the flag was still set.
            consuming.TryRemove(key, out _);
            // The re-check catches that batch; the recursive call continues on this same thread.
            if (!queue.IsEmpty && consuming.TryAdd(key, true))
            {
                Consume(key);
            }
        }
    }
}
