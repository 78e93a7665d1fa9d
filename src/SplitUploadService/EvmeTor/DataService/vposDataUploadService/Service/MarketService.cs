/*
 * Declares the POS database operations that MarketServiceImpl provides: reading the current date
 * and creating upload JSON for a list of tables.
 */
using EvmeTor.DataService.vposDataUploadService.Logic.VPOS;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace EvmeTor.DataService.vposDataUploadService.Service
{
    /// <summary>
    /// POS 数据库的业务操作
    /// </summary>
    public interface MarketService
    {
        string GetCurrentDate();

        void OnCreateUploadJson(List<string> tableNames, Func<MarketCreateUploadJsonProcesser, List<JObject>> fnFindData);
    }
}
