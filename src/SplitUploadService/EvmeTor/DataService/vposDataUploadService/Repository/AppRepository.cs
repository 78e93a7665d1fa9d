/*
 * Stores and reads one GlobalConfiguration under a single LocalStorage key, in either a private or
 * a public solution. It also passes store-id, readiness and trigger calls through to a
 * ProcessOutMsgService and works out the day before the market database's current date. The
 * constructor creates both services, and every other method depends on them.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using EvmeTor.DataService.vposDataUploadService.Configuration;
using EvmeTor.DataService.vposDataUploadService.Service;
using EvmeTor.Market.Common.Util;
using EvmeTor.Wholesale.DataService.DAL;
using System;

namespace EvmeTor.DataService.vposDataUploadService.Repository
{
    /// <summary>
    /// 应用程序设置
    /// </summary>
    public class AppRepository : BaseRepository
    {
        /// <summary>
        /// Every save and load uses this one key, so the public and private copies differ only by
        /// the solution argument.
        /// </summary>
        private const string STORAGE_NAME = "Local";

        private static string TAG = "AppRepository";

        public ProcessOutMsgService processMsgService;
        public MarketService marketDbService;

        public AppRepository()
        {
            this.processMsgService = new Service.Impl.ProcessOutMsgServiceImpl();
            this.marketDbService  = new Service.Impl.MarketServiceImpl();
        }

        /// <summary>
        /// 门店信息
        /// </summary>
        /// <returns></returns>
        public decimal? GetStoreId()
        {
            return this.processMsgService.GetStoreId();
        }

        /// <summary>
        /// Writes to the public solution; this does the same as SaveConfig(config, false).
        /// </summary>
        public void SaveConfig(GlobalConfiguration config)
        {
            // The flag is cleared before writing, so the stored copy always has IsFirstRun set to
            // false.
            config.IsFirstRun = false;
            LocalStorage.SetItem(STORAGE_NAME, config, LocalStorage.PUBLIC_SOLUTION);
        }

        public void SaveConfig(GlobalConfiguration config, bool isPrivate)
        {
            config.IsFirstRun = false;
            if (isPrivate)
            {
                LocalStorage.SetItem(STORAGE_NAME, config, LocalStorage.PRIVATE_SOLUTION);
            }
            else
            {
                LocalStorage.SetItem(STORAGE_NAME, config, LocalStorage.PUBLIC_SOLUTION);
            }
        }

        /// <summary>
        /// Reads the public copy; this does the same as LoadConfig(false).
        /// </summary>
        public GlobalConfiguration LoadConfig()
        {
            GlobalConfiguration config = LocalStorage.GetItem<GlobalConfiguration>(STORAGE_NAME, LocalStorage.PUBLIC_SOLUTION);
            return config;
        }

        /// <summary>
        /// isPrivate picks the solution to read; TranOrderServiceImpl passes true here, the copy
        /// that SaveConfig(config, true) writes.
        /// </summary>
        public GlobalConfiguration LoadConfig(bool isPrivate)
        {
            if (isPrivate )
            {
                GlobalConfiguration config = LocalStorage.GetItem<GlobalConfiguration>(STORAGE_NAME, LocalStorage.PRIVATE_SOLUTION);
                return config;
            }
            else
            {
                GlobalConfiguration config = LocalStorage.GetItem<GlobalConfiguration>(STORAGE_NAME, LocalStorage.PUBLIC_SOLUTION);
                return config;
            }

        }


        private static GlobalConfiguration GetDefaultConfig(bool isPrivate)
        {

            if (isPrivate)
            {
                GlobalConfiguration config = LocalStorage.GetItem<GlobalConfiguration>(STORAGE_NAME, LocalStorage.PRIVATE_SOLUTION);
                return config;
            }
            else
            {
                GlobalConfiguration config = LocalStorage.GetItem<GlobalConfiguration>(STORAGE_NAME, LocalStorage.PUBLIC_SOLUTION);
                return config;
            }
        }

        /// <summary>
        /// The result comes straight from the message service's IsReady.
        /// </summary>
        public bool IsTurnNo()
        {
            return this.processMsgService.IsReady();
        }

        public void EnableTrigger(bool enable)
        {
            this.processMsgService.EnableTrigger(enable);
        }

        /// <summary>
        /// DateTime.Parse reads the database string with the current culture and throws
        /// FormatException if it cannot parse it. The time of day is kept, and month and year
        /// boundaries roll back correctly, so the first of a month gives the last day of the month
        /// before.
        /// </summary>
        public DateTime GetPreviousDateTime()
        {
            string currentDate = this.marketDbService.GetCurrentDate();
            DateTime date = DateTime.Parse(currentDate);
            return date.AddDays(-1);
        }
    }
}
