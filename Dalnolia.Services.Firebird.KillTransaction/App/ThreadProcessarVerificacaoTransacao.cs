/*
 * Background poller that, once a minute, asks Firebird for transactions left active longer than
 * the configured timeout. For each one whose client process path contains a configured fragment,
 * it closes local processes with that executable's file name. Start builds the database access and
 * the app list, then launches a thread that runs executarAplicacao. Stop only clears
 * loopPrincipal, which both the loop and the sliced sleep check, so the thread ends about 100 ms
 * after its current query or kill pass. Only the file name of the client path is used, so any
 * process on this machine with that name is affected.
 */
using Dalnolia.Services.Firebird.KillTransaction.Library;
using Dalnolia.Services.Firebird.KillTransaction.Model;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Dalnolia.Services.Firebird.KillTransaction.App
{
    public class ThreadProcessarVerificacaoTransacao
    {
        #region atributos

        private AppSettings configuracao;
        private DatabaseAccess banco;
        private List<string> listaApps;
        private bool loopPrincipal;
        #endregion


        #region metodos
        public void Start(AppSettings configuracoes)
        {
            this.configuracao = configuracoes;
            this.loopPrincipal = true;
            this.banco = new DatabaseAccess(configuracao.ConnectionStringFirebird);
            // For example "erp, , Caixa" becomes ["erp", "Caixa"].
            this.listaApps = configuracao.Apps.Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

            // A new Thread is a foreground thread, so the process does not exit until this loop
            // ends.
            Thread thread = new Thread(this.executarAplicacao);
            thread.Start();
        }

        private void executarAplicacao(object obj)
        {
            while (this.loopPrincipal)
            {                              
               var listaProcessosAtivos = banco.CarregarProcessamento(configuracao.TimeOutTransaction);

                foreach(var item in listaProcessosAtivos)
                {
                    LoggerApplication.WriteToLog($"Processado transacao({item.idtran}, {item.idatta}), inicio({item.dttran}), definida para o processo({Path.GetFileName(item.nmproc)})", true);
                    foreach (var prApp in listaApps)
                    {
                        // Substring match, so a short entry matches every process path that
                        // contains it; empty entries were dropped in Start.
                        if (item.nmproc != null && item.nmproc.ToLower().Contains(prApp.Trim().ToLower()))
                        {
                            LoggerApplication.WriteToLog("    -> Aplicatiuvo será fechado(" + Path.GetFileName(item.nmproc) + ")!" , true);

                            // If several entries match the same path, the kill pass runs once for
                            // each matching entry.
                            KillProcess(Path.GetFileName(item.nmproc));

                        }
                    }

                    
                }



                sleepThread(TimeSpan.FromMinutes(1));
            }
        }


        /// <summary>
        /// Each process gets two checks. If its loaded modules include a file named procName, it is
        /// killed. If its ProcessName equals procName without the extension, it only gets a close
        /// request. Reading Modules throws for processes this account cannot inspect, and the outer
        /// catch then skips ahead to the name check.
        /// </summary>
        void KillProcess( string procName)
        {
            var processes = System.Diagnostics.Process.GetProcesses();
            foreach (var prs in processes)
            {
                try
                {               
                    foreach (System.Diagnostics.ProcessModule mod in prs.Modules)
                    {
                        if (Path.GetFileName(mod.FileName).Trim().ToLower().Equals(procName.Trim().ToLower()))
                        {
                            LoggerApplication.WriteToLog($"        -> Processo encotradp será realmene finalizado({prs.ProcessName} {prs.Id}, {mod.FileName})!", true);
                            try
                            {
                                prs.Kill();
                            }
                            catch { }
                        }
                    }                    
                }
                catch { }
                if (prs.ProcessName.Trim().ToLower() == Path.GetFileNameWithoutExtension(procName).Trim().ToLower())
                {
                    LoggerApplication.WriteToLog($"        -> Processo encotradp será realmene finalizado({prs.ProcessName} {prs.Id})!", true);
                    try
                    {
                        prs.CloseMainWindow();
                    }
                    catch { }
                    
                }
                prs.Dispose();
            }

        }

        void sleepThread(TimeSpan tempo)
        {
            // Sleeping in 100 ms slices, at most 600 of them for one minute, lets Stop take effect
            // without waiting out the full interval.
            for (int i = 0; ((i < tempo.TotalMilliseconds) && (this.loopPrincipal)); i += 100)
            {
                Thread.Sleep(100);
            }
        }
        public void Stop()
        {
            this.loopPrincipal = false;
        }
        #endregion
    }
}
