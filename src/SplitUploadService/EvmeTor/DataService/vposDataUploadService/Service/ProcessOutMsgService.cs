/*
 * Declares the operations on the local queue of outgoing messages. Callers can read the store id
 * and readiness and switch a trigger on or off. They can list pending jobs by count or filtered by
 * table names, then remove them, mark one as failed or move them to history by id.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace EvmeTor.DataService.vposDataUploadService.Service
{
    /// <summary>
    /// 本地待上传的消息 (t_out_csmsg)
    /// </summary>
    public interface ProcessOutMsgService
    {
        int? GetStoreId();

        bool IsReady();

        void EnableTrigger(bool enable);

        List<JObject> ListPendingJob(int cnt);

        List<JObject> ListPedingJobInclude(string[] tableNames, int readCount);

        List<JObject> ListPedingJobExclude(string[] tableNames, int readCount);

        bool RemoveJobByIds(List<long> ids);

        bool MarkAsError(long id, string reason);

        bool MoveJob2HistoryByIds(List<long> ids);
    }
}
