/*
 * Reads one day's payment-type rows through PaytypeDao, using the date formatted as yyyy-MM-dd as
 * the key, and either counts them or maps each row to a PaytypeBO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeTor.DataService.vposDataUploadService.DAL;
using EvmeTor.DataService.vposDataUploadService.Model.BO;
using EvmeTor.DataService.vposDataUploadService.Model.Entity;



namespace EvmeTor.DataService.vposDataUploadService.Service.Impl
{
    public class PaytypeServiceImpl : PaytypeService
    {
        private PaytypeDao paytypeDao;

        public PaytypeServiceImpl()
        {
            paytypeDao = new PaytypeDao();
        }
        
        public int GetCount(DateTime dt)
        {
            var date = dt.ToString("yyyy-MM-dd");
            // Gets the count by loading the whole day's list and taking its size.
            return paytypeDao?.ListAll(date).Count ?? 0;
        }

        public List<PaytypeBO>? ListAll(DateTime dt)
        {
            var date = dt.ToString("yyyy-MM-dd");
            // Only SaleOrderNo and Station are copied; the result is null when the DAO returns
            // null.
            var data = paytypeDao?.ListAll(date)?.Select(it => new PaytypeBO
            {
                SaleOrderNo = it.SaleOrderNo,
                Station = it.Station,
            }).ToList();
            return data;
        }
    }
}
