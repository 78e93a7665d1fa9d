/*
 * Collects service registrations. Build turns them into a ServiceProvider, checks for debug mode
 * and returns a new MQApplication.
 */
using System.IO;

namespace EvmeTor.Simple.Builder;

public class MQApplicationBuilder
{


    public IServiceCollection Services { get; set; }

    public ServiceProvider ServiceProvider { get; set; }

    public bool IsDebugMode = false;


    public MQApplicationBuilder()
    {


        Services = new ServiceCollectionImpl();
    }

    public MQApplication Build()
    {

        ServiceProvider = Services.BuildServiceProvider();

        var currentDirectory = Directory.GetCurrentDirectory();
        // This looks in the current working directory, not the executable's directory that Run
        // checks for write access.
        var filePath = Path.Combine(currentDirectory, ".debug");


        if (File.Exists(filePath))
        {
            IsDebugMode = true;
        }


        return new MQApplication();
    }

}
