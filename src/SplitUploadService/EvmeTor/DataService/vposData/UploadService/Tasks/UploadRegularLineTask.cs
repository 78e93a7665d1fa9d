/*
 * Base for the upload loops: a background job that repeatedly runs DoWork and then waits GetPeriod
 * before the next round, until the stop flag is set. Subclasses choose which pending jobs to
 * upload and how long to wait between rounds.
 */
using EvmeTor.DataService.vposDataUploadService;
using EvmeTor.DataService.vposDataUploadService.Worker;
using EvmeTor.Market.Common.Util;
using System;

namespace EvmeTor.DataService.vposData.UploadService.Tasks
{
    public abstract class UploadRegularLineTask: LoaclJobMonitorTask
    {
        private const string TAG = "UploadRegularLineTask";

        protected Component.KafkaConsumer.KafkaMonitor kafkaService;

        protected abstract void DoWork();
        public abstract int GetPeriod();
        
        public override bool DoInBackground()
        {
            stop = false;
            while (!stop)
            {
                try
                {
                    DoWork();
                }
                catch (Exception e) {
                    Log.e(TAG, e.Message);
                    SignalRClient.Instance.ReportError("Service error: " + e.Message);
                }
                var period = GetPeriod();
                Delay(period);
            }
            return true;
        }

        public void Delay(int period)
        {
            // The wait is handed the current stop flag as its condition.
            BlockingThread(period, () => stop);
        }

        public override void OnPreExecute()
        {
            base.OnPreExecute();
           
        }

        public override void OnPostExecute()
        {
            base.OnPostExecute();
        }
    }
}
