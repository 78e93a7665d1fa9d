/*
 * A base class that keeps the data-service configuration passed to it for use by subclasses.
 */
namespace EvmeTor.Market.Core.Service
{
    public class BaseService
    {
        protected MGConfig config;

        public BaseService(MGConfig config)
        {
            this.config = config;
        }
    }
}
