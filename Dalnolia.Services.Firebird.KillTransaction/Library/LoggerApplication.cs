/*
 * Process-wide log writer. Callers append timestamped lines to a shared queue and release a
 * semaphore. The first WriteToLog starts a single background thread, which writes the queue head
 * to a daily file and waits on the semaphore when the queue is empty. Stop clears the running flag
 * and releases the semaphore once to wake that thread so it can exit.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;

namespace Dalnolia.Services.Firebird.KillTransaction.Library
{
    public static class LoggerApplication
    {
        private static bool emExecucao = false;
        private static List<string> filaLog = new List<string>();
        /// <summary>
        /// Counts pending lines, starting at zero with a ceiling of 500.
        /// </summary>
        private static Semaphore semaforoLog = new Semaphore(0, 500);
        private static object travaListaLog = new object();

        public static void WriteToLog(string log, bool toConsole = false)
        {
            //inicia Log
            lock (travaListaLog)
            if (!emExecucao)
            {

                // The flag is set here under the lock, so only the first call starts a writer
                // thread.
                emExecucao = true;
                Thread thread = new Thread(processaLog);
                thread.Start();

                lock (travaListaLog)
                {
                    filaLog.Add($"{DateTime.Now} ===> Inicio do log");
                }
            }

            lock (travaListaLog)
            {
                if (toConsole)
                {
                    Console.WriteLine(log);
                }
                filaLog.Add($"{DateTime.Now} {log}");
                semaforoLog.Release();
            }
        }

        /// <summary>
        /// A WriteToLog call after Stop finds the flag cleared and starts a new writer thread.
        /// </summary>
        public static void Stop()
        {
            emExecucao = false;
            semaforoLog.Release();
        }

        private static void processaLog()
        {

            while (emExecucao)
            {
                //grava arquivo ate que a fila seja totalmente processada
                while (filaLog.Count > 0 && emExecucao)
                {
                    // The file name is recomputed for each line, so output rolls over to a new
                    // file at midnight. The path is relative to the current directory.
                    string arquivoLog = $"log-{DateTime.Now:yyyyMMdd}.txt";


                    if (!File.Exists(arquivoLog))
                    {
                        using (StreamWriter wr = File.CreateText(arquivoLog))
                        {
                            wr.WriteLine($"{DateTime.Now} ==== Criar arquivo de log ====");
                        }
                    }

                    using (StreamWriter writer = File.AppendText(arquivoLog))
                    {
                        // Each line carries two timestamps, one from queuing and one from writing.
                        writer.WriteLine($"{DateTime.Now} - {filaLog[0]}");
                    }

                    lock (travaListaLog)
                    {
                        filaLog.RemoveAt(0);
                    }

                }

                if (emExecucao)
                {
                    semaforoLog.WaitOne();//espera uma atualizacao ser chamada
                }
            }
        }
    }

}
