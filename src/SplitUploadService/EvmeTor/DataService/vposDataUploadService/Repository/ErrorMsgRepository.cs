/*
 * Stores cloud error messages through CloudErrMsgDao and reports success as true only when the DAO
 * returns a count above zero.
 */
using EvmeTor.DataService.vposDataUploadService.Exceptions;
using EvmeTor.DataService.vposDataUploadService.Model;
using EvmeTor.DataService.vposDataUploadService.Model.Entity;
using EvmeTor.DataService.vposDataUploadService.MVC.DAL;
using EvmeTor.Market.Common.Util;
using System.Collections.Generic;

namespace EvmeTor.DataService.vposDataUploadService.Repository
{
    public  class ErrorMsgRepository : BaseRepository
    {
        CloudErrMsgDao cloudErrMsgDao;
        private readonly string TAG = "ErrorMsgRepository";

        public ErrorMsgRepository() : base()
        {
            cloudErrMsgDao = new CloudErrMsgDao();
        }

        public bool Add(CloudErrMsg bo)
        {
            // With a null DAO the lifted comparison null > 0 is false, so the method returns false
            // instead of throwing.
            return this.cloudErrMsgDao?.Insert(bo) > 0;
        }

        public bool AddAllErrorMessage(List<CloudErrMsg> bos)
        {
            return this.cloudErrMsgDao?.InsertOrUpdate(bos) > 0;
        }

    }
}
