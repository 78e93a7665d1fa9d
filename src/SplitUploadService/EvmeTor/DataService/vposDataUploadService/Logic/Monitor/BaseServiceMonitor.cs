/*
 * Provides a base class for service monitors that keeps the shared configuration and turns it into
 * a small store-identity JSON object. Every other member is virtual and throws
 * NotImplementedException here, so a subclass must override each member its callers use. A derived
 * monitor assigns _config itself, as SignalRServiceMonitor does in RefreshConfiguration.
 */
using EvmeTor.DataService.vposDataUploadService.Configuration;
using EvmeTor.DataService.vposDataUploadService.Enums;
using EvmeTor.Market.Core;
using Newtonsoft.Json.Linq;
using System;

namespace EvmeTor.DataService.vposDataUploadService.Logic.Monitor
{
    public abstract class BaseServiceMonitor : ServiceMonitor
    {
        /// <summary>
        /// Stays null until a derived class assigns it; while it is null, GetStoreInfo returns
        /// null.
        /// </summary>
        protected GlobalConfiguration _config = null;

        public virtual void Dispose()
        {
            throw new NotImplementedException();
        }

        public virtual void DisposeCurrent()
        {
            throw new NotImplementedException();
        }

        public virtual void RefreshConfiguration(GlobalConfiguration config)
        {
            throw new NotImplementedException();
        }

        public virtual void ReportStatus(ServiceStatus status)
        {
            throw new NotImplementedException();
        }

        public virtual void SendPlainText(string msg)
        {
            throw new NotImplementedException();
        }

        public virtual void SendPlainText(string key, string msg)
        {
            throw new NotImplementedException();
        }

        public virtual void SendPlainText(string topic, string key, string msg)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds a new object on each call from the current _config, with "id" taken from store_id
        /// and "name" from store_name.
        /// </summary>
        public JObject GetStoreInfo()
        {
            if (_config is null)
            {
                return null;
            }
            var storeInfo = new JObject
            { { "id" , _config.store_id }, { "name", _config.store_name } };
            return storeInfo;
        }

        public virtual void ReportInformation(string msg)
        {
            throw new NotImplementedException();
        }

        public virtual void OnClockIn()
        {
            throw new NotImplementedException();
        }

        public virtual MGConfig LoadConfig()
        {
            throw new NotImplementedException();
        }
    }
}
