/*
 * Resolves registered services as lazily created singletons. The constructor indexes descriptors
 * by service type. GetService creates an implementation on the first request, caches it and
 * returns the same object on later requests.
 */
using System;
using System.Collections.Generic;

namespace EvmeTor.Simple.Builder
{
    public class ServiceProvider
    {
        private readonly Dictionary<Type, ServiceDescriptor> _serviceDescriptors;

        public ServiceProvider(List<ServiceDescriptor> descriptors)
        {
            _serviceDescriptors = new Dictionary<Type, ServiceDescriptor>();
            foreach (var descriptor in descriptors)
            {
                // Dictionary.Add throws ArgumentException on a repeated service type, so each type
                // can be registered only once.
                _serviceDescriptors.Add(descriptor.ServiceType, descriptor);
            }
        }

        private readonly Dictionary<Type, object> _singletonInstances = new Dictionary<Type, object>();

        public object GetService(Type serviceType)
        {
            if (_singletonInstances.ContainsKey(serviceType))
            {
                return _singletonInstances[serviceType];
            }

            if (_serviceDescriptors.TryGetValue(serviceType, out var descriptor))
            {
                // Activator.CreateInstance needs a public parameterless constructor, and
                // constructor dependencies are not supplied.
                var instance = Activator.CreateInstance(descriptor.ImplementationType);
                descriptor.SetInstance(instance);

                _singletonInstances[serviceType] = instance;
                return instance;
            }

            // An unregistered type returns null rather than throwing.
            return null;
        }

        public T GetService<T>() where T : class
        {
            return (T)GetService(typeof(T));
        }
    }
}
