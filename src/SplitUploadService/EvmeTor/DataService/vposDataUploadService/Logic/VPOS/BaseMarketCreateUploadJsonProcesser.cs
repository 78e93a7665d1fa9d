/*
 * Defines the two query entry points for table processors: FindDataBy fetches one order's rows by
 * order number and station, and FindReport fetches a day's report rows. Both throw
 * NotImplementedException here, so each subclass overrides only the one it supports.
 */
using EvmeTor.DataService.vposDataUploadService.DAL;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace EvmeTor.DataService.vposDataUploadService.Logic.VPOS
{
    public abstract class BaseMarketCreateUploadJsonProcesser : MarketCreateUploadJsonProcesser
    {
        /// <summary>
        /// 根據訂單號找表數據
        /// </summary>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        public virtual List<JObject> FindDataBy(string orderNo, int station)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 根据指定日期查询报表数据
        /// </summary>
        /// <param name="searchDate"></param>
        /// <returns></returns>
        public virtual List<JObject> FindReport(DateTime searchDate)
        {
            throw new NotImplementedException();
        }
    }
}
