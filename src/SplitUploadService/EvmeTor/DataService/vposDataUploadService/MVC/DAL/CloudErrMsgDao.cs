using EvmeTor.Market.Core.Dao;
using EvmeTor.Wholesale.DataService.DAL.Dao;
using EvmeTor.DataService.vposDataUploadService.Model.Entity;

namespace EvmeTor.DataService.vposDataUploadService.MVC.DAL
{
    /// <summary>
    /// 云端错误消息
    /// </summary>
    public class CloudErrMsgDao : WholesaleDao<CloudErrMsg>
    {

    }
}
