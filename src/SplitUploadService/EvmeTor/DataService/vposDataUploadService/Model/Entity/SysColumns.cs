using Newtonsoft.Json;

namespace EvmeTor.DataService.vposDataUploadService.Model.Entity
{
    /// <summary>
    /// Property names follow the JSON keys of column metadata rows. Nulls and InPrimaryKey are
    /// strings, not booleans, so compare them with the stored flag values. Length and SysLength are
    /// read separately, and the two can differ.
    /// </summary>
    public class SysColumns
    {
        /// <summary>
        /// 字段名
        /// </summary>
        [JsonProperty("cname")]
        public string CName { get; set; }
        /// <summary>
        /// 字段类型
        /// </summary>
        [JsonProperty("coltype")]
        public string ColType { get; set; }
        /// <summary>
        /// 数据库用户名
        /// </summary>
        [JsonProperty("creator")]
        public string Creator { get; set; }
        /// <summary>
        /// 表名
        /// </summary>
        [JsonProperty("tname")]
        public string TName { get; set; }
        /// <summary>
        /// 是否支持null
        /// </summary>
        [JsonProperty("nulls")]
        public string Nulls { get; set; }
        /// <summary>
        /// 长度
        /// </summary>
        [JsonProperty("length")]
        public int Length { get; set; }
        /// <summary>
        /// 数据库原始字段长度
        /// </summary>
        [JsonProperty("syslength")]
        public int SysLength { get; set; }
        /// <summary>
        /// 是否主键字段
        /// </summary>
        [JsonProperty("in_primary_key")]
        public string InPrimaryKey { get; set; }
        /// <summary>
        /// 序号
        /// </summary>
        [JsonProperty("colno")]
        public int ColNo { get; set; }
        /// <summary>
        /// 字段默认值
        /// </summary>
        [JsonProperty("default_value")]
        public string DefaultValue { get; set; }
        /// <summary>
        /// 字段类型
        /// </summary>
        [JsonProperty("column_kind")]
        public string ColumnKind { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        [JsonProperty("remarks")]
        public string Remarks { get; set; }
    }
}
