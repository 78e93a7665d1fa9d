/*
 * Holds one t_out_csmsg row, mapped by JsonProperty column names, as read and written by
 * OutMsgDao.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvmeTor.DataService.vposDataUploadService.Model.Entity
{
    public class OutCsMsg
    {
        [JsonProperty("oc_id")]
        public long Id { get; set; }

        [JsonProperty("oc_status")]

        public string Status { get; set; }

        [JsonProperty("oc_data")]
        public string Data { get; set; }

        [JsonProperty("oc_create_time")]
        public DateTime CreateAt { get; set; }

        /// <summary>
        /// Nullable because Add inserts oc_execute_time as NULL until a status update stamps it.
        /// </summary>
        [JsonProperty("oc_execute_time")]
        public DateTime? ExecuteAt { get; set; }

        [JsonProperty("oc_err_msg")]
        public string ErrMsg { get; set; }


        /// <summary>
        /// Filled alone by ListPendingTable and inserted as oc_table by Add.
        /// </summary>
        [JsonProperty("oc_table")]
        public string tableName { get; set; }

        [JsonProperty("oc_bin_col")]
        public string BinCol { get; set; }
    }
}
