/*
 * Builds and runs a generic host whose only hosted service is Worker, first publishing the host's
 * configuration through the shared ConfigHelper.Config so Worker can read its settings.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using TollXpertICD2._4Service.Helper;

namespace TollXpertICD2._4Service
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureServices((hostContext, services) =>
                {
                    // ConfigureServices runs during Build, so this assignment is in place before
                    // Run starts Worker and SetVariableValue reads from it.
                    ConfigHelper.Config.Configuration = hostContext.Configuration;
                    services.AddHostedService<Worker>();
                });
    }
}
