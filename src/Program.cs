/*
 * Starts the toll plaza service as a generic host that can run as a Windows service, with Worker
 * as its only hosted service.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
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
                .UseWindowsService()
                .ConfigureServices((hostContext, services) =>
                {

                    // Stored in a static before Worker is created, because Worker reads every
                    // setting through ConfigHelper.Config.
                    ConfigHelper.Config.Configuration = hostContext.Configuration;
                    services.AddHostedService<Worker>();
                });
    }
}
