/*
 * Records registrations as ServiceDescriptors in order and passes the list to a new
 * ServiceProvider. AddExceptionHandler is a singleton registration under IExceptionHandler.
 */
using System.Collections.Generic;

namespace EvmeTor.Simple.Builder
{
    public class ServiceCollectionImpl : IServiceCollection
    {
        private readonly List<ServiceDescriptor> _descriptors = new List<ServiceDescriptor>();




        public void AddSingleAppServerPort(int port)
        {


        }




        public void AddSingleton<TService, TImplementation>() where TService:class 
                                                              where TImplementation : class, TService
        {

            // Duplicates are kept in this list. Registering the same service type twice makes
            // BuildServiceProvider throw when ServiceProvider adds the second entry.
            _descriptors.Add(new ServiceDescriptor(typeof(TService), typeof(TImplementation)));


        }





        public ServiceProvider BuildServiceProvider()
        {

            
           return new ServiceProvider(_descriptors);

        }

        public void AddExceptionHandler<TExceptionHandler>() where TExceptionHandler : class, IExceptionHandler
        {


            AddSingleton<IExceptionHandler,TExceptionHandler>();
        }
    }
}
