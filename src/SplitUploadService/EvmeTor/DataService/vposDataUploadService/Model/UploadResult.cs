using System.Collections.Generic;

namespace EvmeTor.DataService.vposDataUploadService.Model
{
    /// <summary>
    /// All flags start false and BlockFromId starts null. CloudProcessedIds has no default, so
    /// check it for null before use. JobId and requestJobId are separate values.
    /// </summary>
    public class UploadResult
    {
        /// <summary>
        /// 成功上传到云端的ID号 list ,对应字段t_out_csmsg(oc_id)
        /// </summary>
        public List<long> CloudProcessedIds { get; set; }

        /// <summary>
        /// 中断原因
        /// </summary>
        public string Reason { get; set; }
        /// <summary>
        /// 是否部分提交
        /// </summary>
        public bool IsPartially { get; set; } = false;

        /// <summary>
        /// 是否提交
        /// </summary>
        public bool IsProcessed { get; set; } = false;


        /// <summary>
        ///上传中断的区段
        /// </summary>
        public long? BlockFromId { get; set; } = null;


        /// <summary>
        /// 是否被中断
        /// </summary>
        public bool IsInterrupt { get; set; } = false;

        /// <summary>
        /// 是否在待提交列表中
        /// </summary>
        public bool NeedWaitSignalRCallback { get; set; } = false;

        /// <summary>
        /// SignalR任务推送后的返回ID
        /// 1. 当存放在待处理列表中时，返回ID供匹配任务使用
        /// 2. 在本地字段t_out_csmsg(oc_bin_col)会存储一份
        /// </summary>
        public string JobId { get; set; }


        /// <summary>
        /// 是否token过期
        /// </summary>
        public bool IsInvalidToken { get; set; } = false;


        /// <summary>
        /// 上传发生错误 
        /// </summary>
        public bool HasError { get; set; } = false;

        /// <summary>
        /// 服务器返回的唯一id号
        /// </summary>
        public string requestJobId { get; set; }
    }
}
