/*
 * Declares how the local paytype transactions for a given date are counted and listed as business
 * objects.
 */
using EvmeTor.DataService.vposDataUploadService.Model.BO;
using System;
using System.Collections.Generic;

namespace EvmeTor.DataService.vposDataUploadService.Service
{
    /// <summary>
    /// 本地的交易 (paytype)
    /// </summary>
    public interface PaytypeService
    {
        int GetCount(DateTime dt);

        List<PaytypeBO> ListAll(DateTime dt);
    }
}
