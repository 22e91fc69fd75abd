/*
 * Entry point that runs a generic host until Ctrl+C or a termination signal. It registers the
 * transaction hosted service and binds the AppSettings section to its options.
 */
using Dalnolia.Services.Firebird.KillTransaction.App;
using Dalnolia.Services.Firebird.KillTransaction.Library;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

using System.IO;
using System.Threading.Tasks;

namespace Dalnolia.Services.Firebird.KillTransaction
{
    class Program
    {

        static void Main(string[] args)
        {
            // Blocks the synchronous Main until the host has shut down.
            MainAsync().GetAwaiter().GetResult();
        }

        private static async Task MainAsync()
        {
            // RunConsoleAsync completes only after the host has called StopAsync on the hosted
            // service.
            await new HostBuilder()
            .ConfigureAppConfiguration((hostingContext, config) =>
            {
                // Configure the app here.
                config.SetBasePath(Directory.GetCurrentDirectory());

                // The JSON file is optional, and environment variables, added after it, override
                // any matching keys.
                config.AddJsonFile("appSettings.json", optional: true, reloadOnChange: true);


                config.AddEnvironmentVariables();

            })
            .ConfigureServices((hostContext, services) =>
            {

                services.AddHostedService<ProcessarVerificacaoTransacao>();

                //mapeia as configurações setadas no appSettings.json
                services.AddOptions().Configure<AppSettings>(hostContext.Configuration.GetSection("AppSettings"));

            })
            .ConfigureLogging(logging =>
            {
            })
            .RunConsoleAsync();
        }

    }
}
