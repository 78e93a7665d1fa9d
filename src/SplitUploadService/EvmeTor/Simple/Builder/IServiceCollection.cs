/*
 * Declares the registration surface that MQApplicationBuilder exposes as Services.
 * MQApplicationBuilder.Build calls BuildServiceProvider to turn the registrations into a
 * ServiceProvider.
 */
using EvmeTor.Security;

namespace EvmeTor.Simple.Builder;
public interface IServiceCollection
{
    void AddSingleAppServerPort(int port);

    void AddSingleton<TService, TImplementation>() where TService : class
                                           where TImplementation : class, TService;

    void  AddExceptionHandler<TExceptionHandler>() where TExceptionHandler : class, IExceptionHandler;

    ServiceProvider BuildServiceProvider();

}
