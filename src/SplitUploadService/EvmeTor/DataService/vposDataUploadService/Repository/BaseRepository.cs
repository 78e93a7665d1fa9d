/*
 * Base class for repositories, built on BaseDao. OnFail puts a ResultCode's integer value and a
 * message into a CommResult<JObject> and leaves its other members at their defaults.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using EvmeTor.Market.Core;
using EvmeTor.Market.Core.Dao;
using EvmeTor.Wholesale.DataService.DAL;
using Newtonsoft.Json.Linq;
using ResultCode = EvmeTor.Security.Common.ResultCode;

namespace EvmeTor.DataService.vposDataUploadService.Repository
{
    public class BaseRepository : BaseDao
    {
        private static string TAG = "BaseRepository";
        public BaseRepository()
        {
        }

        public CommResult<JObject> OnFail(ResultCode resultCode, string msg)
        {
            return new CommResult<JObject> { Code = (int)resultCode, Msg = msg };
        }
    }
}
