/*
 * Starts the helper server process once for all tests in the "Servers" collection and sets the
 * static session values the library reads. The constructor walks up to the solution folder and
 * launches the built Servers.dll through dotnet, with port 0 for both servers. It learns the ports
 * from a READY line on standard output. Sql opens a new connection for each call, using
 * AppSettingsHelper's connection string, which is read after BIBLIOTEKA_SQL_SERVER has been set.
 * Dispose closes standard input and waits before killing the process.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Albeno.Systems.Configurations;
using Xunit;

namespace BibliotekaKlasa.Tests
{
    /// <summary>
    /// Starts stubs/Servers on free loopback ports once for the test run, points the host settings
    /// at it and sets the host session, as the host program would after login.
    /// </summary>
    public class ServersFixture : IDisposable
    {
        private readonly Process proces;
        public int TdsPort { get; private set; }
        public int HttpPort { get; private set; }
        public string HttpUrl { get { return "http://127.0.0.1:" + HttpPort; } }

        public ServersFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks upward from the test binaries until the .sln is found. If it is never found,
            // GetDirectoryName returns null and Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, "BibliotekaKlasa.sln")))
                dir = Path.GetDirectoryName(dir);
            string dll = Path.Combine(dir, "stubs", "Servers", "bin", "Debug", "net10.0", "Servers.dll");
            // Port 0 lets the process pick free ports. Standard input is redirected so Dispose can
            // close it.
            proces = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" --tds-port 0 --http-port 0")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true
            });
            string red;
            // Lines before READY are skipped. For example, "READY tds=51234 http=51235" gives
            // TdsPort 51234 and HttpPort 51235. If output ends first, TdsPort stays 0 and the
            // check below throws.
            while ((red = proces.StandardOutput.ReadLine()) != null)
            {
                Match m = Regex.Match(red, @"^READY tds=(\d+) http=(\d+)");
                if (m.Success)
                {
                    TdsPort = int.Parse(m.Groups[1].Value);
                    HttpPort = int.Parse(m.Groups[2].Value);
                    break;
                }
            }
            if (TdsPort == 0) throw new InvalidOperationException("stubs/Servers did not start");
            // A background thread keeps reading standard output so the child process never blocks
            // on a full pipe. Because it is a background thread, it does not keep the test run
            // alive.
            new System.Threading.Thread(() => { while (proces.StandardOutput.ReadLine() != null) { } }) { IsBackground = true }.Start();

            Environment.SetEnvironmentVariable("BIBLIOTEKA_SQL_SERVER", "127.0.0.1," + TdsPort);
            // These session values are set once for the whole run. Other static state, such as
            // rights, is set by the tests themselves.
            Albeno.Init.AktivanKorisnik.ID = 1;
            Albeno.Init.AktivanKorisnik.Ime = "test";
            Albeno.Init.AktivnoPreduzece.ID = 1;
            Albeno.Init.AktivnoPreduzece.Sifra = 1;
            Albeno.Init.AktivanJezik.ID = 1;
            Albeno.Init.AktivnaGodina.ID = 1;
            Albeno.Init.AktivnaGodina.BrojGodine = 2026;
        }

        /// <summary>Runs plain SQL on the database stand-in (the tests' input).</summary>
        public void Sql(string sql)
        {
            using (var cn = new SqlConnection(AppSettingsHelper.KonekcioniStringSaUserIDIPassword))
            using (var cmd = new SqlCommand(sql, cn))
            {
                cn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            // Standard input is closed first. The process then gets three seconds to exit on its
            // own before it is killed. Any exception during shutdown is ignored.
            try { proces.StandardInput.Close(); if (!proces.WaitForExit(3000)) proces.Kill(); } catch { }
        }
    }

    /// <summary>
    /// Binds ServersFixture to the collection name used by the [Collection("Servers")] test
    /// classes.
    /// </summary>
    [CollectionDefinition("Servers")]
    public class ServersCollection : ICollectionFixture<ServersFixture> { }
}
