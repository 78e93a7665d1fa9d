/*
 * Per-table lookup: implementers return JSON rows for one order on one station, or the report rows
 * for a date.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace EvmeTor.DataService.vposDataUploadService.Logic.VPOS
{
    /// <summary>
    /// 查找某张表要上传的记录
    /// </summary>
    public interface MarketCreateUploadJsonProcesser
    {
        List<JObject> FindDataBy(string orderNo, int station);

        List<JObject> FindReport(DateTime searchDate);
    }
}
