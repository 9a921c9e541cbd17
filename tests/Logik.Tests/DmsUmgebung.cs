/*
 * Builds the shared DMS test environment. The constructor runs once for the collection: it
 * recreates the dms_test database from db/schema.sql and sets it as the default connection, with
 * profile 1 as the current user. Neu runs before each test: it restarts the ecoDMS server, empties
 * the document tables and points the configuration and the document paths at the new server and a
 * new temp directory. NeuerClient and EingerichteterClientAsync build clients against that server.
 * StillerFortschritt satisfies the progress interfaces without output. Test parallelisation is
 * switched off for the whole assembly, so the shared static state is never used by two tests at
 * once.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DatabaseLibrary;
using EcoDmsServer;
using Logik.Basis.Dms.ecoDMS;
using Logik.Web.REST;
using MySqlConnector;
using WindowsControlLibrary.Benutzerverwaltung;
using WindowsControlLibrary.HelperForms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Logik.Tests
{
    /// <summary>
    /// Ties the name "DMS" to a single DmsUmgebung that is created before the first test of the
    /// collection and disposed after the last.
    /// </summary>
    [CollectionDefinition("DMS")]
    public class DmsSammlung : ICollectionFixture<DmsUmgebung>
    {
    }

    /// <summary>
    /// Die Datenbank dms_test aus db/schema.sql und der ecoDMS-Stand-in, wie der Host sie der DMS-Logik gibt.
    /// </summary>
    public class DmsUmgebung : IDisposable
    {
        public DmsUmgebung()
        {
            // The base string names no database, because the statement below must run at server
            // level to drop and create dms_test.
            string basis = Environment.GetEnvironmentVariable("DMS_TEST_DB") ?? "Server=127.0.0.1;User ID=dms;Password=dms";
            using (var verbindung = new MySqlConnection(basis))
            {
                verbindung.Open();
                // Dropping first means every run starts from an empty database, whatever an
                // earlier run left behind.
                new MySqlCommand("DROP DATABASE IF EXISTS dms_test; CREATE DATABASE dms_test", verbindung).ExecuteNonQuery();
            }
            Verbindung = new DbConnection(basis + ";Database=dms_test");
            string verzeichnis = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the output directory until an ancestor holds db/schema.sql. The
            // trailing slash is trimmed so that GetDirectoryName returns the parent:
            // "/x/bin/Debug/" becomes "/x/bin/Debug" and then "/x/bin".
            while (!File.Exists(Path.Combine(verzeichnis, "db", "schema.sql")))
            {
                verzeichnis = Path.GetDirectoryName(verzeichnis.TrimEnd('/'));
            }
            Verbindung.nonquery(File.ReadAllText(Path.Combine(verzeichnis, "db", "schema.sql")));
            // Both are static, so code under test that uses the default connection and the current
            // user reaches dms_test and the profile-1 rows.
            DbConnection.Standard = Verbindung;
            User.Current = new User { ProfileID = 1 };
        }

        public DbConnection Verbindung { get; }

        public EcoDmsStandIn Server { get; private set; }

        /// <summary>
        /// Das Verzeichnis der Dokumentenpfade: je DokPfadID ein Unterordner, 0 ist Allgemein.
        /// </summary>
        public string Verzeichnis { get; private set; }

        /// <summary>
        /// Ein frischer Server, leere Tabellen und neue Dokumentenpfade; ecoDMS ist für Profil 1 eingestellt.
        /// </summary>
        public void Neu()
        {
            Server?.Dispose();
            // The port the server actually uses is read back from Server.Port. It then goes into
            // nPort and into the client URLs.
            Server = new EcoDmsStandIn(0, "ecodms", "ecodms");
            Server.Start();
            foreach (string tabelle in new[] { "ecodmsdokumente", "ecodmsordner", "kunden", "kundendokumente", "vertragdokumente", "vertragverkaufdokumente" })
            {
                Verbindung.nonquery("DELETE FROM " + tabelle);
            }
            // Turns ecoDMS on for profile 1 and points it at the port of the server just started.
            Verbindung.nonquery("UPDATE dmskonfiguration SET eDmsSystem = 1, bAktiviert = 1, nPort = @port WHERE ProfilID = 1", new MySqlParameter("@port", Server.Port));
            Verzeichnis = Path.Combine(Path.GetTempPath(), "dms-test-" + Guid.NewGuid().ToString("N"));
            // Only subfolder 0 is created here. Per-path subfolders come from the tests' Dokument
            // helper, and the migration report lands in 0.
            Directory.CreateDirectory(Path.Combine(Verzeichnis, "0"));
            // Each profile-1 path row becomes <Verzeichnis>/<DokPfadID>, for example
            // .../dms-test-…/1 for DokPfadID 1.
            Verbindung.nonquery("UPDATE dokumentenpfade SET aPfad = CONCAT(@verzeichnis, '/', DokPfadID) WHERE ProfilID = 1", new MySqlParameter("@verzeichnis", Verzeichnis));
        }

        /// <summary>
        /// The default password matches the one the server was started with. Any other value makes
        /// TesteVerbindungAsync throw.
        /// </summary>
        public EcoDmsClient NeuerClient(string Passwort = "ecodms") =>
            new EcoDmsClient(HttpClientProvider.GetNamedClient("ecoDms", $"http://127.0.0.1:{Server.Port}/api/"), "ecodms", Passwort);

        /// <summary>
        /// Die Schritte von DmsManager.InitClient hinter der Lizenzprüfung, mit einem selbst gebauten Client.
        /// </summary>
        public async Task<EcoDmsClient> EingerichteterClientAsync()
        {
            EcoDmsClient client = NeuerClient();
            // The connection test comes first, so a bad login fails before any setup step changes
            // the server.
            await client.TesteVerbindungAsync();
            client.Klassifizierungattribute = await client.GetDetailierteKlassifizierteAttributeAsync();
            await client.ErzeugeGgfDMSstruktur();
            await client.RollenZuweisen();
            client.DokTypen = await client.GetDokumentTypenAsync();
            // Single throws unless exactly one status is named Zephir.
            client.ZephirstatusID = (await client.GetDokumentStatiAsync()).Single(s => s.Name == "Zephir").ID;
            return client;
        }

        public void Dispose()
        {
            Server?.Dispose();
        }
    }

    /// <summary>
    /// Ein Fortschrittsdialog, der nichts zeigt.
    /// </summary>
    public class StillerFortschritt : IProgressDialog, IProgressIncrement
    {
        /// <summary>
        /// Returning itself makes every increment a no-op.
        /// </summary>
        public IProgressIncrement UseIncrement(int Anzahl, string Titel, string Text, int Start) => this;

        public void BeginIncrement(string Text)
        {
        }

        /// <summary>
        /// Disposing the returned object does nothing, so using blocks around it have no effect.
        /// </summary>
        public IDisposable UseIndefinit(string Text) => this;

        public void Dispose()
        {
        }
    }
}
