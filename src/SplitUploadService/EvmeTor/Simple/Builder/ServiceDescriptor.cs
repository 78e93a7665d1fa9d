/*
 * Pairs a service type with its implementation type, and holds the created instance once
 * ServiceProvider has made it.
 */
using System;

namespace EvmeTor.Simple.Builder
{
    public class ServiceDescriptor
    {
        public Type ServiceType { get; }
        public Type ImplementationType { get; }
        public object ImplementationInstance { get; private set; }

        public ServiceDescriptor(Type serviceType, Type implementationType)
        {
            ServiceType = serviceType;
            ImplementationType = implementationType;
        }


        /// <summary>
        /// ServiceProvider.GetService sets this on first creation; it is null before that.
        /// </summary>
        public void SetInstance(Object instance)
        {

            ImplementationInstance = instance;

        }


    }
}
