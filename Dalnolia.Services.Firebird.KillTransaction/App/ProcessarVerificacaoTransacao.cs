/*
 * Hosted service that the generic host starts and stops. StartAsync hands the bound settings to a
 * polling worker that runs on its own thread, so startup returns at once. StopAsync then shuts
 * down the worker first and the log writer after it.
 */
namespace Dalnolia.Services.Firebird.KillTransaction.App
{
    using Dalnolia.Services.Firebird.KillTransaction.Library;

    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Options;

    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public class ProcessarVerificacaoTransacao : IHostedService
    {
        #region atributos
        private AppSettings configuracoes;

        private ThreadProcessarVerificacaoTransacao threadSistema = new ThreadProcessarVerificacaoTransacao(); 

        #endregion atributos

        #region construtor
        public ProcessarVerificacaoTransacao(IOptions<AppSettings> configuration)
        {
            // Value is read once here, so later changes to appSettings.json do not reach the
            // running worker.
            this.configuracoes = configuration.Value;
        }
        #endregion
        #region metodos
        public Task StartAsync(CancellationToken cancellationToken)
        {
            // recuperar as propriedades mapeada do appSettings.json na classe AppSettings pelo construtor
            // essas informações pode ser utilizada nos outros metodos passando this.configuracoes
            LoggerApplication.WriteToLog("Inicio Aplicação");

            threadSistema.Start(configuracoes);

            Console.WriteLine("Application started. Press Ctrl+C to shut down.");

            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            LoggerApplication.WriteToLog("Fim Aplicação");
            // The pause gives the log writer time to flush queued lines before
            // LoggerApplication.Stop clears its running flag.
            Thread.Sleep(1000);
            threadSistema.Stop();
            LoggerApplication.Stop();

            Console.WriteLine("Application stop.");
            Console.WriteLine("Fim Aplicação");
            return Task.CompletedTask;
        } 
        #endregion
    }
}
