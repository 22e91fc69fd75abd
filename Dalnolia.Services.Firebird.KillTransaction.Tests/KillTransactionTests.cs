/*
 * Integration tests that run real isql-fb clients against a Firebird server, each copied under its
 * own program name so the monitoring rows in nmproc can tell them apart, then check the hosted
 * service and DatabaseAccess against those rows. StuckClient starts a client on a long query and
 * waits until CarregarProcessamento(0) reports it. Eventually polls a condition for about twenty
 * seconds. ReadShared reads the day's log while the service may still have it open.
 */
using Dalnolia.Services.Firebird.KillTransaction.App;
using Dalnolia.Services.Firebird.KillTransaction.Library;
using Dalnolia.Services.Firebird.KillTransaction.Model;

using FirebirdSql.Data.FirebirdClient;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Xunit;

namespace Dalnolia.Services.Firebird.KillTransaction.Tests
{
    /// <summary>
    /// Runs against the local Firebird server that firebird.sh starts. One class, so the tests run
    /// one after another, as the static logger expects.
    /// </summary>
    public class KillTransactionTests
    {
        /// <summary>
        /// Read once per test class, from the appSettings.json copied next to the test binaries.
        /// </summary>
        private static readonly string connectionString = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appSettings.json")
            .Build()["AppSettings:ConnectionStringFirebird"];

        [Fact]
        public async Task ServiceKillsListedClientAndLeavesOtherRunning()
        {
            using var listed = StuckClient.Start("ktlisted");
            using var other = StuckClient.Start("ktother");
            // A timeout of 0 lets any transaction qualify by age. The Apps list mixes an unrelated
            // name, blank entries and a padded " ktlisted ", so the padded entry must still match
            // its client and the blanks must match nothing, or ktother would die too.
            var service = new ProcessarVerificacaoTransacao(Options.Create(new AppSettings
            {
                ConnectionStringFirebird = connectionString,
                TimeOutTransaction = 0,
                Apps = "notepad.exe,, ktlisted ,",
            }));

            await service.StartAsync(CancellationToken.None);
            try
            {
                // The listed client gets 20 s to be killed, while the other must still run after 2
                // s.
                Assert.True(listed.Process.WaitForExit(20000), "listed client still runs");
                Assert.False(other.Process.WaitForExit(2000), "unlisted client was killed");
                // The log name carries the local date as yyyyMMdd.
                string log = $"log-{DateTime.Now:yyyyMMdd}.txt";
                // A matching line needs both the processing text and the program name in
                // parentheses.
                Assert.True(Eventually(() => ReadShared(log).Split('\n').Any(l => l.Contains("Processado transacao") && l.Contains("(ktlisted)"))));
            }
            finally
            {
                // Runs in finally, so the service stops even when an assertion fails.
                await service.StopAsync(CancellationToken.None);
            }
        }

        [Fact]
        public void CarregarProcessamentoListsOnlyTransactionsOlderThanTimeout()
        {
            using var client = StuckClient.Start("kttimeout");
            ProcessosAtivos item = client.Listed;

            // A nonzero idatta shows that a real attachment id was read.
            Assert.NotEqual(0, item.idatta);
            // With a timeout of 1 the client's freshly begun transaction is expected to be
            // filtered out.
            Assert.DoesNotContain(new DatabaseAccess(connectionString).CarregarProcessamento(1), p => p.idatta == item.idatta);
        }

        [Fact]
        public void CancelarTransacaoDropsOnlyThatAttachment()
        {
            using var cancelled = StuckClient.Start("ktcancelled");
            using var kept = StuckClient.Start("ktkept");
            var banco = new DatabaseAccess(connectionString);
            ProcessosAtivos alvo = cancelled.Listed;
            ProcessosAtivos outro = kept.Listed;

            banco.CancelarTransacao(alvo);

            // Polled, because the cancelled attachment may take a while to leave the monitoring
            // rows.
            Assert.True(Eventually(() => banco.CarregarProcessamento(0).All(p => p.idatta != alvo.idatta)));
            Assert.Contains(banco.CarregarProcessamento(0), p => p.idatta == outro.idatta);
        }

        [Fact]
        public void CarregarProcessamentoReturnsEmptyListWhenQueryFails()
        {
            // The bad password makes the query fail, and the method must return an empty list
            // instead of throwing.
            var builder = new FbConnectionStringBuilder(connectionString) { Password = "wrong-password" };

            List<ProcessosAtivos> lista = new DatabaseAccess(builder.ToString()).CarregarProcessamento(0);

            Assert.NotNull(lista);
            Assert.Empty(lista);
        }

        private static bool Eventually(System.Func<bool> condition)
        {
            // 100 tries 200 ms apart, about 20 s in all.
            for (int i = 0; i < 100; i++)
            {
                if (condition())
                    return true;
                Thread.Sleep(200);
            }
            return false;
        }

        private static string ReadShared(string path)
        {
            // A missing file reads as empty, so a polling caller keeps waiting.
            if (!File.Exists(path))
                return "";
            // FileShare.ReadWrite lets the file open while the service still holds it for writing.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return new StreamReader(stream).ReadToEnd();
        }

        /// <summary>
        /// A copy of isql-fb under the given name, running one statement that lasts for minutes,
        /// with its standard input left open. Start returns once CarregarProcessamento(0) lists it,
        /// and keeps that one row in Listed.
        /// </summary>
        private sealed class StuckClient : IDisposable
        {
            public Process Process { get; private set; }
            public ProcessosAtivos Listed { get; private set; }
            private string folder;

            public static StuckClient Start(string name)
            {
                var builder = new FbConnectionStringBuilder(connectionString);
                var client = new StuckClient { folder = Directory.CreateTempSubdirectory().FullName };
                string program = Path.Combine(client.folder, name);
                // The copy gives the process the test's name, which later shows up at the end of
                // nmproc.
                File.Copy("/usr/bin/isql-fb", program);
                // Standard input is redirected and never closed, so isql does not reach end of
                // input and exit.
                var start = new ProcessStartInfo(program) { RedirectStandardInput = true, RedirectStandardOutput = true };
                foreach (string arg in new[] { "-q", "-user", builder.UserID, "-password", builder.Password, $"{builder.DataSource}:{builder.Database}" })
                    start.ArgumentList.Add(arg);
                client.Process = Process.Start(start);
                // A four-way cross join of rdb$fields keeps the statement busy for minutes.
                client.Process.StandardInput.WriteLine("select count(*) from rdb$fields a, rdb$fields b, rdb$fields c, rdb$fields d;");
                client.Process.StandardInput.Flush();
                var banco = new DatabaseAccess(connectionString);
                try
                {
                    // The lambda stores the row in Listed as it tests it. SingleOrDefault throws
                    // if two rows end in the same name.
                    Assert.True(Eventually(() => (client.Listed = banco.CarregarProcessamento(0).SingleOrDefault(p => p.nmproc?.EndsWith("/" + name) == true)) != null), name + " not listed");
                }
                catch
                {
                    // Kills the process and removes the folder before passing the failure on.
                    client.Dispose();
                    throw;
                }
                return client;
            }

            public void Dispose()
            {
                // The catch lets the folder be deleted even when Kill or WaitForExit throws
                // InvalidOperationException.
                try { Process.Kill(); Process.WaitForExit(5000); } catch (InvalidOperationException) { }
                Directory.Delete(folder, true);
            }
        }
    }
}
