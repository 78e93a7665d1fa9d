/*
 * A background task modeled on Android's AsyncTask. Execute resets the stop flag and runs
 * OnPreExecute, DoInBackground and OnPostExecute in sequence on a long-running thread. Stop only
 * sets the flag, which DoInBackground must check in order to end. BlockingThread gives an
 * interruptible wait.
 */
using System;
using System.Threading;

namespace EvmeTor.Market.Core.Task
{
    /// <summary>
    /// 仿 Android AsyncTask 的后台任务: Execute 在后台线程上依次执行 OnPreExecute, DoInBackground, OnPostExecute.
    /// DoInBackground 应在 stop 为 true 时结束.
    /// </summary>
    public abstract class AsyncTaskOfAndroid<TParams, TProgress, TResult>
    {
        /// <summary>
        /// Volatile, so the worker thread sees a Stop call from another thread without any locking.
        /// </summary>
        protected volatile bool stop = false;

        protected MGConfig config;

        public virtual void ReloadConfiguration(MGConfig config)
        {
            this.config = config;
        }

        public virtual void OnPreExecute()
        {
        }

        public abstract TResult DoInBackground();

        public virtual void OnPostExecute()
        {
        }

        public virtual void OnProgressUpdate(TProgress progress, object data)
        {
        }

        public System.Threading.Tasks.Task Execute()
        {
            // Cleared so that a task stopped earlier can be executed again.
            stop = false;
            return System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                OnPreExecute();
                // The result is discarded; an exception here skips OnPostExecute and leaves the
                // returned task faulted.
                DoInBackground();
                OnPostExecute();
            }, System.Threading.Tasks.TaskCreationOptions.LongRunning);
        }

        public virtual void Stop()
        {
            stop = true;
        }

        /// <summary>
        /// 等待 seconds 秒, isStop() 为 true 时提前返回.
        /// </summary>
        public void BlockingThread(int seconds, Func<bool> isStop)
        {
            // The check runs every 100 ms, so a stop ends the wait within about 100 ms; zero or
            // negative seconds return at once.
            var until = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < until && !isStop())
            {
                Thread.Sleep(100);
            }
        }
    }
}
