/*
 * Tests EcoDmsMigrator against the shared database and the ecoDMS server. The helpers insert
 * customer and document rows, write the matching files under the temp document paths and run the
 * migrator with a silent progress dialog. The assertions then read back the server's folders and
 * classification values, the rows stored in ecodmsdokumente (via Gemerkt) and the report written
 * to path 0. The cases cover a normal run repeated for idempotence and then with local references
 * deleted, a server without the ERechnung attribute or the Kunden type, a missing client, and
 * removal of folder documents that no row knows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Daten.Basis.Dms;
using Daten.Basis.Dms.ecoDms.DTOs;
using Daten.Basis.Dms.ecoDMS.Ordner;
using FiBuModul.Base;
using Logik.Basis.Dms.ecoDMS;
using Logik.Basis.Dms.Migration;
using MySqlConnector;
using Xunit;

namespace Logik.Tests
{
    [Collection("DMS")]
    public class EcoDmsMigratorTests
    {
        private readonly DmsUmgebung umgebung;

        public EcoDmsMigratorTests(DmsUmgebung Umgebung)
        {
            umgebung = Umgebung;
            // A fresh server and empty tables for each test keep the document IDs and counts of
            // one test from reaching another.
            umgebung.Neu();
        }

        /// <summary>
        /// Eine Dokumentzeile; die Datei wird angelegt, wenn Inhalt gegeben ist. Pfade relativ zum Dokumentenpfad.
        /// </summary>
        private void Dokument(string Tabelle, int DokPfadID, int DatensatzID, string Zielverzeichnis, string Dateiname, string Beschreibung, string Inhalt = "Inhalt")
        {
            // With Inhalt null only the row is written, which gives a row whose file is missing.
            if (Inhalt != null)
            {
                // Backslashes become slashes only for the file on disk; the row keeps the string
                // as passed. For @"17\Rechnungen\2020" the file lands in .../1/17/Rechnungen/2020.
                string verzeichnis = Path.Combine(umgebung.Verzeichnis, DokPfadID.ToString(), Zielverzeichnis.Replace('\\', '/'));
                Directory.CreateDirectory(verzeichnis);
                File.WriteAllText(Path.Combine(verzeichnis, Dateiname), Inhalt);
            }
            // The DatensatzID argument goes into the DokumentenID column.
            umgebung.Verbindung.nonquery("INSERT INTO " + Tabelle + " (DokumentenID, aDateiname, aZielVerzeichnis, aBeschreibung) VALUES (@id, @datei, @ziel, @beschreibung)",
                new MySqlParameter("@id", DatensatzID), new MySqlParameter("@datei", Dateiname), new MySqlParameter("@ziel", Zielverzeichnis), new MySqlParameter("@beschreibung", Beschreibung));
        }

        private void Kunde(int KundenID) =>
            umgebung.Verbindung.nonquery("INSERT INTO kunden (kundenID, eTyp) VALUES (@id, @typ)", new MySqlParameter("@id", KundenID), new MySqlParameter("@typ", GeschäftspartnerTyp.Kunde.ID));

        /// <summary>
        /// A new migrator for each call, so repeated runs share only the database and server state.
        /// </summary>
        private Task Migriere(EcoDmsClient Client, bool LöscheLokaleVerweise = false) => new EcoDmsMigrator(Client, umgebung.Verbindung, LöscheLokaleVerweise).MigriereDokumentenpfade(new StillerFortschritt());

        /// <summary>
        /// Searches the server by the folder's EcoOrdnerID as stored in the database.
        /// </summary>
        private static Task<List<EcoDmsDokumentInfo>> ImOrdner(EcoDmsClient Client, DmsOrdnerEnum Ordner) => Client.SucheDokumentAsync(Ordner.LadeDmsOrdnerDatenbank().EcoOrdnerID);

        /// <summary>
        /// (DmsID, clDocID, Name des Unterordners, DokArt) der gemerkten Dokumente.
        /// </summary>
        private List<(int, int, string, int)> Gemerkt()
        {
            var zeilen = new List<(int, int, string, int)>();
            // The LEFT JOIN keeps rows that have no subfolder, and sorting by DmsID makes the list
            // comparable.
            using (var reader = umgebung.Verbindung.getResultReaderEx("SELECT DmsID, clDocID, aName, nDokArt FROM ecodmsdokumente LEFT JOIN ecodmsordner ON UnterordnerID = EcoDmsOrdnerID ORDER BY DmsID"))
            {
                while (reader.Read())
                {
                    zeilen.Add((reader.GetInt32("DmsID"), reader.GetInt32("clDocID"), reader.GetNullsafeString("aName"), reader.GetInt32("nDokArt")));
                }
            }
            return zeilen;
        }

        [Fact]
        public async Task MigriereDokumentenpfade_LaedtHoch_MerktSich_UndMeldetFehlendeDateien()
        {
            EcoDmsClient client = await umgebung.EingerichteterClientAsync();
            Kunde(17);
            Kunde(18);
            Dokument("kundendokumente", 1, 17, @"17\Rechnungen\2020", "a.pdf", "Rechnung A");
            Dokument("kundendokumente", 1, 18, "18/Angebote", "b.pdf", null);
            // Same folder as b.pdf, written with backslashes, but with no file on disk.
            Dokument("kundendokumente", 1, 18, @"18\Angebote", "fehlt.pdf", null, Inhalt: null);
            // Derselbe Pfad in beiden Vertragstabellen: die erste Zeile gilt.
            Dokument("vertragdokumente", 3, 5, "5", "v.pdf", "Vertrag");
            Dokument("vertragverkaufdokumente", 3, 5, "5", "v.pdf", "Vertrag", Inhalt: null);

            await Migriere(client);

            List<EcoDmsDokumentInfo> kunden = await ImOrdner(client, DmsOrdnerEnum.Kunde);
            // Only a.pdf and b.pdf are uploaded; fehlt.pdf is skipped.
            Assert.Equal(2, kunden.Count);
            // docart holds the ID of the "Kunden" document type as a string, and status holds the
            // Zephir status ID.
            string kundenTyp = client.DokTypen.Single(t => t.Name == "Kunden").ID.ToString();
            Assert.All(kunden, d => Assert.Equal(kundenTyp, d.KlassifizierungsWerte["docart"]));
            Assert.All(kunden, d => Assert.Equal(client.ZephirstatusID.ToString(), d.KlassifizierungsWerte["status"]));
            Assert.Contains(kunden, d => ((string)d.KlassifizierungsWerte["bemerkung"]).Contains("Rechnung A"));
            EcoDmsDokumentInfo vertrag = Assert.Single(await ImOrdner(client, DmsOrdnerEnum.Verträge));
            // The subfolder is the last segment of the target path: 2020, Angebote and 5. Each
            // uploaded file gets exactly one row with DokArt 0. The expected order takes a.pdf
            // (kunden[1]) to sort first by DmsID.
            Assert.Equal(new[] { (kunden[1].ID, kunden[1].ClassifyDocID, "2020", 0), (kunden[0].ID, kunden[0].ClassifyDocID, "Angebote", 0), (vertrag.ID, vertrag.ClassifyDocID, "5", 0) }, Gemerkt());
            // Folder 0 holds exactly one file, the report, which names only the file that was not
            // transferred.
            string bericht = File.ReadAllText(Directory.GetFiles(Path.Combine(umgebung.Verzeichnis, "0")).Single());
            Assert.Contains("fehlt.pdf", bericht);
            Assert.DoesNotContain("b.pdf", bericht);

            await Migriere(client);
            // A second run uploads nothing new and adds no rows.
            Assert.Equal(2, (await ImOrdner(client, DmsOrdnerEnum.Kunde)).Count);
            Assert.Equal(3, Gemerkt().Count);

            // Mit Löschen der lokalen Verweise bleibt nur die Zeile der nicht übertragenen Datei.
            await Migriere(client, LöscheLokaleVerweise: true);
            // The row of the uploaded b.pdf is gone too, so deletion covers every transferred
            // file, not just the one with a description.
            Assert.Equal(new object[] { "fehlt.pdf" }, umgebung.Verbindung.getSingleColumn("SELECT aDateiname FROM kundendokumente"));
        }

        [Fact]
        public async Task MigriereDokumentenpfade_OhneERechnungUndDokumentart_KlassifiziertUndMerktMitArt0()
        {
            // Both are removed from the server before setup, so the client never learns of them.
            umgebung.Server.Attribute.Remove(umgebung.Server.Attribute.Single(a => a.Value == "ZA-ERechnung").Key);
            umgebung.Server.Typen.Remove(umgebung.Server.Typen.Single(t => t.Value == "Kunden").Key);
            EcoDmsClient client = await umgebung.EingerichteterClientAsync();
            Kunde(17);
            Dokument("kundendokumente", 1, 17, "17", "a.pdf", "Rechnung A");

            await Migriere(client);

            EcoDmsDokumentInfo dokument = Assert.Single(await ImOrdner(client, DmsOrdnerEnum.Kunde));
            // Without a "Kunden" type the document is classified with docart "0".
            Assert.Equal("0", dokument.KlassifizierungsWerte["docart"]);
            Assert.Equal(new[] { (dokument.ID, dokument.ClassifyDocID, "17", 0) }, Gemerkt());
        }

        [Fact]
        public async Task MigriereDokumentenpfade_OhneClient_MeldetUndAendertNichts()
        {
            Kunde(17);
            Dokument("kundendokumente", 1, 17, "17", "a.pdf", null);
            // Console.Error is restored in finally, so output from later tests is not captured
            // even if Migriere throws.
            TextWriter fehlerausgabe = Console.Error;
            var meldungen = new StringWriter();
            Console.SetError(meldungen);
            try
            {
                // With no client the migrator reports to Console.Error instead of throwing.
                await Migriere(null);
            }
            finally
            {
                Console.SetError(fehlerausgabe);
            }
            Assert.Contains("Die Migration konnte nicht gestartet werden", meldungen.ToString());
            // Nothing is stored, no folder rows are created and no report file is written.
            Assert.Empty(Gemerkt());
            Assert.Empty(EcoDmsOrdner.Laden(""));
            Assert.Empty(Directory.GetFiles(Path.Combine(umgebung.Verzeichnis, "0")));
        }

        [Fact]
        public async Task EcoLeichenEntfernen_LegtNurUnbekannteDokumenteInDenPapierkorb()
        {
            EcoDmsClient client = await umgebung.EingerichteterClientAsync();
            EcoDmsOrdner kunden = DmsOrdnerEnum.Kunde.LadeDmsOrdnerDatenbank();
            var abgelegt = new List<int>();
            foreach (string datei in new[] { "bekannt.pdf", "verwaist.pdf" })
            {
                string pfad = Path.Combine(umgebung.Verzeichnis, datei);
                File.WriteAllText(pfad, datei);
                // Each file is uploaded from the directory root and then classified into the Kunde
                // folder through the "folder" value.
                EcoDmsDokumentInfo dokument = await client.GetDokumentInfoAsync((await client.UploadDokumentAsync(pfad)).ID);
                dokument.KlassifizierungsWerte["folder"] = kunden.EcoOrdnerID;
                await client.KlassifiziereDokumentAsync(dokument);
                abgelegt.Add(dokument.ID);
            }
            // Only the first upload gets a row, using its ID as both DmsID and clDocID.
            umgebung.Verbindung.nonquery("INSERT INTO ecodmsdokumente (DmsID, clDocID, eTabellenname, DatensatzID, aDateiname, nDateigroesse) VALUES (@id, @id, @tabelle, 17, 'bekannt.pdf', 7)",
                new MySqlParameter("@id", abgelegt[0]), new MySqlParameter("@tabelle", DmsOrdnerEnum.Kunde.ID));

            await new EcoDmsMigrator(client, umgebung.Verbindung, false).EcoLeichenEntfernen(kunden, DmsOrdnerEnum.Kunde);

            // Only the document known to ecodmsdokumente is still found in the Kunde folder after
            // cleanup.
            Assert.Equal(new[] { abgelegt[0] }, (await ImOrdner(client, DmsOrdnerEnum.Kunde)).Select(d => d.ID));
        }
    }
}
