/*
 * Tests DMS manager initialisation, the client setup and the ecoDMS setting against the shared
 * dms_test database and the local ecoDMS server from DmsUmgebung. The constructor calls Neu, so
 * each test starts with a fresh server, empty document tables and ecoDMS chosen for profile 1.
 * WähleDms then changes the chosen system directly in the table so that a test can check the other
 * branch. DmsManager and both VerweisManager types are reached through static Instanz members, so
 * their state can carry from one test into the next.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Daten.Basis.Dms;
using Logik.Basis.Dms;
using Logik.Basis.Dms.ecoDMS;
using MySqlConnector;
using WindowsControlLibrary.Interfaces;
using WindowsControlLibrary.Misc;
using Xunit;

namespace Logik.Tests
{
    /// <summary>
    /// Sharing the "DMS" collection gives these tests the same DmsUmgebung instance as the migrator
    /// tests.
    /// </summary>
    [Collection("DMS")]
    public class DmsManagerTests
    {
        private readonly DmsUmgebung umgebung;

        public DmsManagerTests(DmsUmgebung Umgebung)
        {
            umgebung = Umgebung;
            // xUnit builds a new test-class instance for each test, so this reset runs once per
            // test.
            umgebung.Neu();
        }

        /// <summary>
        /// Writes the enum's integer value into eDmsSystem for profile 1. The next Neu sets it back
        /// to 1.
        /// </summary>
        private void WähleDms(DmsSystem System) =>
            umgebung.Verbindung.nonquery("UPDATE dmskonfiguration SET eDmsSystem = @system WHERE ProfilID = 1", new MySqlParameter("@system", (int)System));

        [Fact]
        public async Task Init_LaedtEinstellungen_OhneLizenzKeinClient()
        {
            await DmsManager.Instanz.Init();
            Assert.Equal(umgebung.Server.Port, DmsManager.Instanz.DmsKonfig.Port);
            // ecoDMS is chosen, yet Init creates no client and raises the unavailable flag.
            Assert.Null(DmsManager.Instanz.DmsClient);
            Assert.True(DmsManager.EcoDmsClientNichtVerfügbar);

            WähleDms(DmsSystem.Keins);
            await DmsManager.Instanz.Init();
            // A second Init clears the flag once no DMS is chosen, so the flag is worked out again
            // on every Init.
            Assert.False(DmsManager.EcoDmsClientNichtVerfügbar);
        }

        [Fact]
        public async Task Einrichtung_HinterDerLizenzpruefung()
        {
            // A wrong password makes the connection test fail with an HttpRequestException.
            await Assert.ThrowsAsync<HttpRequestException>(() => umgebung.NeuerClient("falsch").TesteVerbindungAsync());

            EcoDmsClient client = await umgebung.EingerichteterClientAsync();
            foreach (string name in new[] { "ZA-Belegdatum", "ZA-BelegNr.", "ZA-Datensatznummer", "ZA-ERechnung", "ZA-FolgeDmsID", "ZA-Hauptbeleg",
                                            "ZA-GültigAb", "ZA-GültigBis", "ZA-Firma", "ZA-KundenNr.", "ZA-Name", "ZA-RechnungsNr." })
            {
                // Assert.Single fails on duplicates as well as on gaps, so setup must create each
                // attribute exactly once.
                Assert.Single(client.Klassifizierungattribute, k => k.Name == name);
            }
            Assert.Single(await client.GetDokumentStatiAsync(), s => s.Name == "Zephir");

            DmsOrdnerEnum[] dmsOrdner = EnumWrapper.GetValues<DmsOrdnerEnum>();
            string[] ordnerIDs = dmsOrdner.Select(o => o.LadeDmsOrdnerDatenbank().EcoOrdnerID).ToArray();
            // The count of distinct IDs must equal the count of folders, so no two folders share
            // an ecoDMS ID.
            Assert.Equal(dmsOrdner.Length, ordnerIDs.Distinct().Count());
            // Ohne Zeile wird der gleichnamige Ordner des Servers übernommen, kein neuer angelegt.
            umgebung.Verbindung.nonquery("DELETE FROM ecodmsordner WHERE eTabellenname = @tabelle", new MySqlParameter("@tabelle", DmsOrdnerEnum.Kunde.ID));
            await client.ErzeugeGgfDMSstruktur();
            // Comparing the whole array also checks that the rows of the other folders keep their
            // IDs.
            Assert.Equal(ordnerIDs, dmsOrdner.Select(o => o.LadeDmsOrdnerDatenbank().EcoOrdnerID));

            Assert.Equal(new[] { "ecoSIMSADMIN", "Buchhaltung" }, DmsManager.Instanz.CustomRollen.Select(r => r.Name));
            // Each folder must carry both custom roles in the same order as CustomRollen.
            Assert.All(dmsOrdner, o => Assert.Equal(new[] { "ecoSIMSADMIN", "Buchhaltung" }, o.Rollen));
        }

        /// <summary>
        /// Returns every offered document without showing a dialog, so the test needs no UI.
        /// </summary>
        private class TestVerweisManager : Logik.Basis.Dms.VerweisManager
        {
            public override System.Collections.Generic.List<IEcoDmsDokument> ShowDmsDokumentAuswahlDialog(EcoDmsClient DMSClient, System.Collections.Generic.IEnumerable<IEcoDmsDokument> Doks, DmsOrdnerEnum Ordner, bool Belegaufruf = true) => Doks.ToList();
        }

        [Fact]
        public void EcoDMSEingestellt_FolgtDenEinstellungen()
        {
            Daten.Basis.Dms.VerweisManager.Instanz = new TestVerweisManager();
            DmsManager.Instanz.DmsKonfig = new DmsConfig(1);
            // Profile 1 still has eDmsSystem = 1 from Neu, so the loaded configuration selects
            // ecoDMS.
            DmsManager.Instanz.DmsKonfig.Laden();
            Assert.True(Logik.Basis.Dms.VerweisManager.Instanz.EcoDMSEingestellt);

            WähleDms(DmsSystem.Keins);
            // Reloading the same config object after the table change turns the setting off, so
            // EcoDMSEingestellt follows the last load.
            DmsManager.Instanz.DmsKonfig.Laden();
            Assert.False(Logik.Basis.Dms.VerweisManager.Instanz.EcoDMSEingestellt);
        }
    }
}
