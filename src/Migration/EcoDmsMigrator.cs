/*
 * Migrates document references kept in local database tables, one file path per row, into ecoDMS.
 * MigriereDokumentenpfade drives the run inside one database transaction and handles each DMS
 * folder in turn. For each folder it first deletes server documents that have no local record. It
 * then reads the rows into a path-keyed dictionary, which checks that each file exists, skips
 * earlier transfers and finds the ecoDMS subfolder. Next it uploads and classifies each file, and
 * finally it stores local ecodmsdokumente records and can delete the source rows. The
 * classification attribute fields and ecodoksPrüfen are set at the start of the run, and
 * UploadZuEcoDms and DateiPrüfung read them. The error builders collect problems across all
 * folders, and the run writes them to a text file at the end.
 */
using Daten;
using Daten.Basis;
using Daten.Basis.Dms;
using Daten.Basis.Dms.ecoDms.DTOs;
using Daten.Basis.Dms.ecoDMS;
using Daten.Basis.Dms.ecoDMS.Ordner;
using Daten.Dokumentenverwaltung;
using Logik.Basis;
using Logik.Basis.Dms.ecoDMS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;


using DatabaseLibrary;

using WindowsControlLibrary.Base;
using WindowsControlLibrary.Benutzerverwaltung;

using WindowsControlLibrary.HelperForms;
using WindowsControlLibrary.Interfaces;
using WindowsControlLibrary.KategorienControls;
using WindowsControlLibrary.Misc;
using WindowsControlLibrary.SpecialControls.Dokumentenverwaltung;
using FiBuModul.Base;
using WindowsControlLibrary.Globalization;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using WindowsControlLibrary.Belege;
using DatabaseLibrary.Base;
using System.Runtime.ExceptionServices;
using MySqlConnector;

namespace Logik.Basis.Dms.Migration
{
    /// <summary>
    /// Ermöglicht die Migration von einer lokalen DMS-Struktur in eine DMS-Struktur mit dem Programm EcoDMS
    /// </summary>
    public class EcoDmsMigrator
    {
        #region Felder

        /// <summary>
        /// Die Datenbankverbindung
        /// </summary>
        protected readonly DbConnection dbConn;

        /// <summary>
        /// Der ecoDMS-Client
        /// </summary>
        private readonly EcoDmsClient ecoDmsClient;

        /// <summary>
        /// Die Klassifizierungsattribute des ecoDMS
        /// </summary>
        private EcoDmsClassificationDetails[] klassifizierungattribute;

        /// <summary>
        /// Looked up by the attribute name ZA-Name at the start of MigriereDokumentenpfade. It is
        /// null when the server defines no such attribute, and UploadZuEcoDms then leaves that
        /// value unset. The other klassifizierungsDetails fields below follow the same rule, each
        /// with its own attribute name.
        /// </summary>
        private EcoDmsClassificationDetails klassifizierungsDetailsAnsprechpartner;

        private EcoDmsClassificationDetails klassifizierungsDetailsBelegdatum;

        private EcoDmsClassificationDetails klassifizierungsDetailsBelegnummer;

        private EcoDmsClassificationDetails klassifizierungsDetailsDatensatzNummer;

        /// <summary>
        /// When present, UploadZuEcoDms always writes 0 to this attribute for every uploaded file.
        /// </summary>
        private EcoDmsClassificationDetails klassifizierungsDetailsERechnung;

        /// <summary>
        /// Written only for entries whose FolgeDmsID passes DatensatzToolkit.IsValidID.
        /// </summary>
        private EcoDmsClassificationDetails klassifizierungsDetailsFolgeDmsID;

        /// <summary>
        /// Together with GültigBis, receives the entry's validity dates formatted as yyyy-MM-dd. A
        /// null date or DateTime.MinValue counts as no date.
        /// </summary>
        private EcoDmsClassificationDetails klassifizierungsDetailsGültigAb;

        private EcoDmsClassificationDetails klassifizierungsDetailsGültigBis;

        private EcoDmsClassificationDetails klassifizierungsDetailsFirma;

        private EcoDmsClassificationDetails klassifizierungsDetailsKundennummer;

        private EcoDmsClassificationDetails klassifizierungsDetailsRechnungsnummer;

        /// <summary>
        /// Die Dokumentenpfade
        /// </summary>
        private DocPfad dp;

        /// <summary>
        /// Gibt an, ob bereits übertragene Dokumente geprüft werden müssen
        /// </summary>
        private bool ecodoksPrüfen;

        private string meldung;

        /// <summary>
        /// Gibt an, ob die lokalen Verweise nach der Migration gelöscht werden
        /// </summary>
        protected readonly bool löscheLokaleVerweise;
 
        /// <summary>
        /// Fehlermeldungen: alle, die aufgetreten sind
        /// </summary>
        private StringBuilder fehlerAlle = new StringBuilder();

        /// <summary>
        /// Fehlermeldungen: die allgemeinen Fehler
        /// </summary>
        private StringBuilder fehlerAllgemein = new StringBuilder();

        /// <summary>
        /// Fehlermeldungen: Datei nicht vorhanden
        /// </summary>
        private StringBuilder fehlerDateiExistiertNicht = new StringBuilder();



        /// <summary>
        /// Fehlermeldungen: konnte nicht auf Datei zugreifen, Fehlercode 32
        /// </summary>
        private StringBuilder fehlerDateiGesperrt = new StringBuilder();

        #endregion Felder

        #region Konstruktoren

        /// <summary>
        /// Stores the client, connection and delete flag as given. ECODmsClient may be null, and
        /// MigriereDokumentenpfade checks this before touching anything. dp is built for
        /// User.Current and later supplies the folder for the error log.
        /// </summary>
        public EcoDmsMigrator(EcoDmsClient ECODmsClient,DbConnection DBConn, bool LöscheLokaleVerweise)
        {
            dbConn = DBConn;
            löscheLokaleVerweise = LöscheLokaleVerweise;
            ecoDmsClient = ECODmsClient;
            dp = new DocPfad(User.Current);
            meldung = Sprachtools.Translate("Die Datei existiert nicht.");
        }

        #endregion Konstruktoren

        #region Methoden

        /// <summary>
        /// Returns true only when the file exists, is not empty and, if ecodoksPrüfen is set, no
        /// ecodmsdokumente row of this folder and record has one of the Prüfnamen as aDateiname. FI
        /// always receives a new FileInfo for Name. The lookup is the only step that replaces
        /// Prüfliste; otherwise it keeps the caller's list. This lets ErstelleListe tell "already
        /// transferred" (false with entries) apart from "missing or empty" (false with an empty
        /// list).
        /// </summary>
        private bool DateiPrüfung(string Name, DmsOrdnerEnum Ordner, int DatensatzID, List<string> Prüfnamen, ref List<IEcoDmsDokument> Prüfliste, ref FileInfo FI)
        {
            FI = new FileInfo(Name);
            if (FI.Exists && FI.Length > 0)
            {
                // Skipped on a first migration, when ecodmsdokumente was empty at the start of the
                // run, so no per-file lookup is made.
                if (ecodoksPrüfen)
                {
                    // Builds an OR group over the candidate names, with embedded double quotes
                    // doubled. For the names Rechnungen\\a.pdf and a.pdf, the loop yields ' AND
                    // (aDateiname ="Rechnungen\\a.pdf" OR aDateiname ="a.pdf" OR '. The Substring
                    // then removes the last four characters, the trailing ' OR ', and ')' closes
                    // the group.
                    string pf = " AND (";
                    foreach (string pn in Prüfnamen)
                    {
                        pf = pf + "aDateiname =\"" + pn.Replace("\"", "\"\"") + "\" OR ";
                    }
                    pf = pf.Substring(0, pf.Length - 4);
                    pf = pf + ")";
                    // Filters by the folder's ID and the record ID, so the same file name under
                    // another record or folder does not count as transferred.
                    string pd = string.Format("WHERE eTabellenname = {0} AND DatensatzID = {1} {2}",Ordner.ID ,DatensatzID, pf);
                    Prüfliste = EcoDmsDokument.DokumenteLaden(pd);
                }
                if (Prüfliste.Count > 0)
                {
                    return false;
                }
                return true;
            }
            else
            {
                // Rebuilds the directory part of Name by joining every backslash-separated segment
                // except the last, each followed by a backslash; D:\Dok\42\a.pdf gives D:\Dok\42\.
                // A missing directory is logged in addition to the missing file, not instead of
                // it.
                string[] teile = Name.Split('\\');
                string ordnerPfad = "";
                for (int i = 0; i < teile.Length - 1; i++)
                {
                    ordnerPfad = ordnerPfad + teile[i] + "\\";
                }
                if (!System.IO.Directory.Exists(ordnerPfad))
                {
                    fehlerDateiExistiertNicht.AppendLine(Ordner.Bezeichnung + ": " + Sprachtools.Translate("Ordner existiert nicht:") + " " + ordnerPfad);
                }
                fehlerDateiExistiertNicht.AppendLine(Ordner.Bezeichnung + ": " + Sprachtools.Translate("Datei existiert nicht oder Sie ist leer:") + " " + Name);
                return false;
            }
        }

        /// <summary>
        /// Deletes from the ecoDMS folder every server document whose (ID, ClassifyDocID) pair has
        /// no row in ecodmsdokumente for this DMS folder. MigriereDokumentenpfade calls it for each
        /// folder before uploading, so server documents without a local record are removed first.
        /// When the server search returns nothing, the database is not queried at all.
        /// </summary>
        public async Task EcoLeichenEntfernen(EcoDmsOrdner Ecoordner, DmsOrdnerEnum DMSOrdner)
        {
            //entfernt verwaiste Dateien im EcoDMS
            List<EcoDmsDokumentInfo> loeschliste = await ecoDmsClient.SucheDokumentAsync(Ecoordner.EcoOrdnerID);
            if (loeschliste.Count > 0)
            {
                // Collects the server side as (DMSID, CLDID) pairs, the same shape as the local
                // rows, so both lists can be compared by value.
                List<(int DMSID, int CLDID)> alledok = new List<(int DMSID, int CLDID)>();
                foreach (EcoDmsDokumentInfo di in loeschliste)
                {
                    alledok.Add((di.ID, di.ClassifyDocID));
                }
                // Tuples compare by value, so a server document survives only when both its DmsID
                // and clDocID match one local row. A local row with the same DmsID but another
                // clDocID does not protect it.
                string abfrage = "SELECT DmsID,clDocID FROM ecodmsdokumente WHERE eTabellenname =" + DMSOrdner.ID;
                var aktdok = new List<(int DMSID, int CLDID)>();
                using (DataReaderEx reader = dbConn.getResultReaderEx(abfrage))
                {
                    while (reader.Read())
                    {
                        aktdok.Add((reader.GetInt32("DmsID"), reader.GetInt32("clDocID")));
                    }
                }
                List<(int DMSID, int CLDID)> lösch = new List<(int DMSID, int CLDID)>();
                // List.Contains scans aktdok once per server document, so the cost grows with the
                // product of both counts.
                foreach ((int DMSID, int CLDID) inh in alledok)
                {
                    if (!aktdok.Contains(inh))
                    {
                        lösch.Add(inh);
                    }
                }
                foreach ((int DMSID, int CLDID) ab in lösch)
                {
                    // Deletions run one at a time. An exception is not caught here; it reaches the
                    // catch in MigriereDokumentenpfade, which rolls back the transaction and ends
                    // the run.
                    await ecoDmsClient.LöscheDokumentAsync(ab.DMSID, ab.CLDID);
                }
            }

        }

        /// <summary>
        /// Reads all document rows of one DMS folder and returns them keyed by full local file
        /// path, ready for UploadZuEcoDms. The table expression depends on the folder: some folders
        /// join a parent table and filter by type, and contracts add a second table. ErstelleListe
        /// turns rows into entries and drops rows whose file is missing or was already transferred.
        /// </summary>
        private Dictionary<string, (int ID, string Bemerkung, DateTime? Datum_gültg_v, DateTime? Datum_gültig_b, int DokArt, int StatusID, string Revision, string Firma, string Rechnungsnummer, DateTime? Belegdatum, string Kundennummer, string Belegnummer, string Ansprechpartner, string ToolsName, string DmsOrdnerName, string RealerPfad, int UnterordnerID, string DatensatzNummer, int FolgeDmsID, FileInfo FI)> ErstelleDatenbankAbfrageUndErstelleListe(DmsOrdnerEnum DMSOrdner, string DokPfad)
        {
            var idKlassifizieteMengeUrsprung = new Dictionary<string, (int ID, string Bemerkung, DateTime? Datum_gültg_v, DateTime? Datum_gültig_b, int DokArt, int StatusID, string Revision, string Firma, string Rechnungsnummer, DateTime? Belegdatum, string Kundennummer, string Belegnummer, string Ansprechpartner, string ToolsName, string DmsOrdnerName, string RealerPfad, int UnterordnerID, string DatensatzNummer, int FolgeDmsID, FileInfo FI)>();
            var idKlassifizieteMengenMagazin = new Dictionary<string, (int ID, string Bemerkung, DateTime? Datum_gültg_v, DateTime? Datum_gültig_b, int DokArt, int StatusID, string Revision, string Firma, string Rechnungsnummer, DateTime? Belegdatum, string Kundennummer, string Belegnummer, string Ansprechpartner, string ToolsName, string DmsOrdnerName, string RealerPfad, int UnterordnerID, string DatensatzNummer, int FolgeDmsID, FileInfo FI)>();
            string tabelle = DMSOrdner.DokTabelle;
            // The letter-document folder is read from postbuchdokumente. Only the table name is
            // lower-cased for this comparison.
            if (tabelle.ToLower() == DocPfad.BriefeDokumente)
            {
                tabelle = "postbuchdokumente";
            }
            // Machine and tool resources get alias ppd, are joined to ressourcenheader on
            // DokumentenID and are filtered by the TypID of the matching category. The WHERE
            // clause becomes part of the FROM text, and the ORDER BY appended later still follows
            // it.
            if (DMSOrdner == DmsOrdnerEnum.PPS_Ressourcen_Maschinen || DMSOrdner == DmsOrdnerEnum.PPS_Ressourcen_Werkzeuge)
            {
                tabelle = tabelle + " ppd \n JOIN ressourcenheader rh ON ppd.DOKUMENTENID = rh.RessourcenHeaderID\r\n WHERE TypID = " +
                    (DMSOrdner == DmsOrdnerEnum.PPS_Ressourcen_Maschinen ? KategorieTyp.Maschinen.ID : KategorieTyp.Werkzeuge.ID);
            }
            // Customers and suppliers share the join to kunden and are separated by the partner
            // type in eTyp.
            if (DMSOrdner == DmsOrdnerEnum.Kunde)
            {
                tabelle = tabelle + " kudok \n JOIN kunden ku ON ku.kundenID = kudok.DokumentenID\r\n WHERE ku.eTyp=" + GeschäftspartnerTyp.Kunde.ID;
            }
            if (DMSOrdner == DmsOrdnerEnum.Lieferanten)
            {
                tabelle = tabelle + " kudok \n JOIN kunden ku ON ku.kundenID = kudok.DokumentenID\r\n WHERE ku.eTyp=" + GeschäftspartnerTyp.Lieferant.ID;
            }
            // Every variant selects the six columns that ErstelleListe reads. Because of ORDER BY
            // DokumentenID ASC, the row with the lowest ID wins when two rows give the same path,
            // since ErstelleListe ignores later duplicates.
            string abfrage = "SELECT DokumentenID, aDateiname, aZielVerzeichnis, aBeschreibung,DATERUNAT,DATERUNTO  \n FROM ";
            abfrage = abfrage + tabelle + " \n";
            abfrage = abfrage + " ORDER BY DokumentenID ASC";
            idKlassifizieteMengenMagazin = ErstelleListe(abfrage, DMSOrdner, DokPfad);
            // ErstelleListe already refuses duplicate paths, so Add cannot collide here.
            foreach (var item in idKlassifizieteMengenMagazin)
            {
                idKlassifizieteMengeUrsprung.Add(item.Key, item.Value);
            }
            idKlassifizieteMengenMagazin.Clear();
            // Sale contracts live in a second table but share one ecoDMS folder, so both result
            // sets are merged into one dictionary; the first row for a path wins.
            if (DMSOrdner == DmsOrdnerEnum.Verträge && !string.IsNullOrEmpty(DMSOrdner.DokTabelleVertragVerkauf)) // Hier muss die Tabelle genau abgebildet werden, da beide Tabellen in ecoDMS gemeinsam angelegt werden
            {
                tabelle = DMSOrdner.DokTabelleVertragVerkauf;
                abfrage = "SELECT DokumentenID, aDateiname, aZielVerzeichnis, aBeschreibung,DATERUNAT,DATERUNTO  \n FROM ";
                abfrage = abfrage + tabelle + " \n";
                abfrage = abfrage + " ORDER BY DokumentenID ASC";
                idKlassifizieteMengenMagazin = ErstelleListe(abfrage, DMSOrdner, DokPfad);
                foreach (var item in idKlassifizieteMengenMagazin)
                {
                    if (!idKlassifizieteMengeUrsprung.ContainsKey(item.Key))
                    {
                        idKlassifizieteMengeUrsprung.Add(item.Key, item.Value);
                    }
                }
                idKlassifizieteMengenMagazin.Clear();
            }
            return idKlassifizieteMengeUrsprung;
        }

        /// <summary>
        /// Runs the query and builds one entry per row whose file is new to ecoDMS, keyed by full
        /// path. For each record ID, the ecoDMS folder structure is built once, creating folders
        /// when none is found, and kept in bisherigeOrdnerListe. The subfolder matching the row's
        /// Zielverzeichnis is stored as UnterordnerID. Rows already transferred are not returned;
        /// instead their existing records are moved to the found subfolder. A failing row is logged
        /// to fehlerAllgemein and the next row is read.
        /// </summary>
        private Dictionary<string, (int ID, string Bemerkung, DateTime? Datum_gültg_v, DateTime? Datum_gültig_b, int DokArt, int StatusID, string Revision, string Firma, string Rechnungsnummer, DateTime? Belegdatum, string Kundennummer, string Belegnummer, string Ansprechpartner, string ToolsName, string DmsOrdnerName, string RealerPfad, int UnterordnerID, string DatensatzNummer, int FolgeDmsID, FileInfo FI)> ErstelleListe(string Datenbankabfrage, DmsOrdnerEnum DMSOrdner, string DokPfad)
        {
            var idKlassifizieteMengenMagazin = new Dictionary<string, (int ID, string Bemerkung, DateTime? Datum_gültg_v, DateTime? Datum_gültig_b, int DokArt, int StatusID, string Revision, string Firma, string Rechnungsnummer, DateTime? Belegdatum, string Kundennummer, string Belegnummer, string Ansprechpartner, string ToolsName, string DmsOrdnerName, string RealerPfad, int UnterordnerID, string DatensatzNummer, int FolgeDmsID, FileInfo FI)>();

            string Datenbankpfad = "";
            Dictionary<int, EcoDmsOrdnerStruktur> bisherigeOrdnerListe = new Dictionary<int, EcoDmsOrdnerStruktur>();
            using (DataReaderEx dr = dbConn.getResultReaderEx(Datenbankabfrage))

            {
                while (dr.Read())
                {
                    try
                    {
                        var datengruppe = dr.GetNullsafeInt("DokumentenID");
                        // Rows without a valid record ID are skipped only in folders organised by
                        // record; other folders accept them.
                        if (!DatensatzToolkit.IsValidID(datengruppe) && DMSOrdner.HatDatensatzID())
                        {
                            continue;
                        }
                        string Zielverzeichnis = dr.GetNullsafeString("aZielVerzeichnis");
                        // Zielverzeichnis is switched to backslashes and loses its leading
                        // backslashes. Without the trim, Path.Combine would treat \42\R as rooted
                        // and drop DokPfad. Example: DokPfad D:\Dok, Zielverzeichnis /42/R and
                        // Dateiname a.pdf give Datenbankpfad D:\Dok\42\R\a.pdf.
                        Zielverzeichnis = Zielverzeichnis.Replace("/", "\\"); //Slash in Backslash ändern                                                       
                        Zielverzeichnis = Zielverzeichnis.TrimStart('\\');  //Backslash am Anfang entfernen                                                       
                        string Dateiname = dr.GetNullsafeString("aDateiname");
                        Datenbankpfad = System.IO.Path.Combine(DokPfad, Zielverzeichnis, Dateiname);
                        // Derives the name form relative to the record folder. ErsetzeErstes is
                        // applied to DokPfad and then to the record ID, with leading backslashes
                        // trimmed after each. The backslashes are then doubled so they stay
                        // literal inside the double-quoted MySQL string that DateiPrüfung builds.
                        string Zielpfad = Datenbankpfad.ErsetzeErstes(DokPfad, "").TrimStart('\\').ErsetzeErstes(datengruppe.ToString(),"").TrimStart('\\');
                        Zielpfad = Zielpfad.Replace(@"\", @"\\");
                        var PfadgesuchtNachTeile = new List<string>();
                        // Both the relative path and the bare file name are checked, so a stored
                        // aDateiname in either form marks the file as transferred.
                        PfadgesuchtNachTeile.Add(Zielpfad);
                        PfadgesuchtNachTeile.Add(Dateiname);
                        var bisherigeDokumne = new List<IEcoDmsDokument>();
                        FileInfo fiu = null;
                        // Skips rows whose file is missing or empty. A false result with found
                        // documents still goes on, so those documents get their subfolder checked
                        // further down.
                        if (!this.DateiPrüfung(Datenbankpfad, DMSOrdner, datengruppe, PfadgesuchtNachTeile, ref bisherigeDokumne, ref fiu) && bisherigeDokumne.Count <= 0)
                        {
                            continue;
                        }
                        string Beschreibung = dr.GetNullsafeString("aBeschreibung");
                        // The remark records the origin as Zielverzeichnis\Dateiname, with
                        // aBeschreibung on a new line when present. UploadZuEcoDms appends it to
                        // the server's remark.
                        string bemerkung = Zielverzeichnis + "\\" + Dateiname;
                        if (!string.IsNullOrEmpty(Beschreibung))
                        {
                            bemerkung = bemerkung + " \n" + Beschreibung;
                        }
                        EcoDmsOrdner ecoDmsOrdnerGefunden = null;
                        // The folder structure is built only for the first row of a record. Later
                        // rows of the same record reuse the cached structure and go straight to
                        // the search further down.
                        if (!bisherigeOrdnerListe.ContainsKey(datengruppe))
                        {
                            string grundverzeichni = "";
                            // For record folders the base directory is DokPfad plus the first
                            // segment of Zielverzeichnis, for example D:\Dok\42 for 42\R.
                            // Otherwise it is DokPfad itself.
                            if (DMSOrdner.HatDatensatzID())
                            {
                                grundverzeichni = System.IO.Path.Combine(DokPfad, Zielverzeichnis.Split('\\')[0]);
                            }
                            else
                            {
                                grundverzeichni = DokPfad;
                            }

                            EcoDmsOrdnerStruktur dmsOrdnerstrukt = new EcoDmsOrdnerStruktur(DMSOrdner, datengruppe);
                            // With an empty DmsZephirordnerliste, the folders are created from the
                            // base directory right away. Otherwise the path segments are searched
                            // from the root, and folders are created only if that search fails.
                            // With no segments, the root folder itself is the target.
                            if (dmsOrdnerstrukt.DmsZephirordnerliste.Count == 0)
                            {
                                dmsOrdnerstrukt.DmsOrdnerAnlegen(grundverzeichni);
                            }
                            else
                            {
                                List<string> suchliste = SuchlisteZusammensetzen(DMSOrdner, Zielverzeichnis);
                                if (suchliste.Count > 0)
                                {
                                    ecoDmsOrdnerGefunden = dmsOrdnerstrukt.OrdnerSuchen(suchliste, dmsOrdnerstrukt.OrdnerWurzel);
                                    if (ecoDmsOrdnerGefunden == null)
                                    {
                                        dmsOrdnerstrukt.DmsOrdnerAnlegen(grundverzeichni);
                                    }
                                }
                                else
                                {
                                    // An empty search list, as for a file lying directly in the
                                    // record's directory (Zielverzeichnis 42), maps to the root,
                                    // whose EcoDmsOrdner is kept in the node's Tag.
                                    ecoDmsOrdnerGefunden = (EcoDmsOrdner)dmsOrdnerstrukt.OrdnerWurzel.Tag;
                                }
                            }
                            bisherigeOrdnerListe.Add(datengruppe, dmsOrdnerstrukt);
                        }
                        var ecoDMSOrdnerid = 0;
                        if (bisherigeOrdnerListe.ContainsKey(datengruppe))
                        {
                            var aktuelleOrdnerstruktur = bisherigeOrdnerListe[datengruppe];
                            string pf = System.IO.Path.Combine(DokPfad, Zielverzeichnis);
                            // Resolution order: the result of the first pass, then a lookup by the
                            // full directory path such as D:\Dok\42\R, then the segment search
                            // from the root. If all of them fail, the ID stays 0.
                            if (ecoDmsOrdnerGefunden == null)
                            {
                                ecoDmsOrdnerGefunden = aktuelleOrdnerstruktur.OrdnerSuchen(pf);
                            }
                            if (ecoDmsOrdnerGefunden == null)
                            {
                                var suchliste = SuchlisteZusammensetzen(DMSOrdner, Zielverzeichnis);
                                if (suchliste.Count > 0)
                                {
                                    ecoDmsOrdnerGefunden = aktuelleOrdnerstruktur.OrdnerSuchen(suchliste, aktuelleOrdnerstruktur.OrdnerWurzel);
                                }
                            }

                            if (ecoDmsOrdnerGefunden != null)
                            {
                                ecoDMSOrdnerid = ecoDmsOrdnerGefunden.ID;
                            }
                        }
                        // New files are added once per path. Null dates become DateTime.MinValue,
                        // which UploadZuEcoDms treats as no date. The revision starts at 1.1, and
                        // DokArt, StatusID and the partner fields stay empty or 0.
                        if (bisherigeDokumne.Count <= 0)
                        {
                            if (!string.IsNullOrWhiteSpace(Datenbankpfad) && !idKlassifizieteMengenMagazin.ContainsKey(Datenbankpfad))
                            {
                                idKlassifizieteMengenMagazin.Add(Datenbankpfad, (datengruppe, bemerkung, dr.GetNullsafeDateTime("DATERUNAT", DateTime.MinValue), dr.GetNullsafeDateTime("DATERUNTO", DateTime.MinValue), 0, 0, "1.1",
                                      "", "", null, "", "", "", "", "", "", ecoDMSOrdnerid, "", 0, fiu));
                            }
                        }
                        else if (bisherigeDokumne.Count > 0 && DatensatzToolkit.IsValidID(ecoDMSOrdnerid))
                        {
                            foreach (EcoDmsDokument ab in bisherigeDokumne)
                            {
                                if (ab.UnterordnerID != ecoDMSOrdnerid)
                                {
                                    ab.UnterordnerID = ecoDMSOrdnerid;
                                    ab.Speichern();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // One failing row does not stop the reader. The message is kept for the
                        // report written at the end of the run.
                        fehlerAllgemein.AppendLine(Datenbankpfad + " -> " + DMSOrdner.Bezeichnung + ": " + ex.Message);
                    }
                }
            }

            return idKlassifizieteMengenMagazin;

        }

        /// <summary>
        /// Reports whether the access rules of DateiPfad, including inherited ones, contain a deny
        /// rule for reading. Any exception while reading the rules yields false, so the upload is
        /// still attempted, and a failure there is logged by UploadZuEcoDms.
        /// </summary>
        private bool IstDateiGesperrt(string DateiPfad)
        {
            try
            {
                foreach (FileSystemAccessRule rule in Directory.GetAccessControl(DateiPfad).GetAccessRules(true, true, typeof(SecurityIdentifier)))
                {
                    // A rule counts only if it denies every bit of FileSystemRights.Read together; a
                    // deny rule that covers just some of those bits does not mark the path as
                    // locked.
                    if ((rule.FileSystemRights & FileSystemRights.Read) == FileSystemRights.Read && rule.AccessControlType == AccessControlType.Deny)
                    {
                        return (true);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;

        }

        /// <summary>
        /// Migriert die in der Datenbank vorhandenen Dokumentenpfade in das ecoDMS-System
        /// </summary>
        /// <param name="ProgressDialog">Der Fortschrittsdialog. Darf nicht null sein.</param>
        public async Task MigriereDokumentenpfade(IProgressDialog ProgressDialog)
        {
            // Without a client nothing is touched: the user gets an error message and no
            // transaction is opened.
            if (ecoDmsClient == null)
            {
                VerweisManager.SendMessage(Sprachtools.Translate("Die Migration konnte nicht gestartet werden, da das DMS-System nicht korrekt eingerichtet ist."), Sprachtools.Translate("Fehler"), MessageType.Error, MessageOptions.Ok);
                return;
            }

            // All database work of the run shares this transaction. Any exception that reaches the
            // catch below, from any folder, rolls it back and ends the run with an error message.
            using (Transaction transaction = Transaction.Wrap(dbConn))
            {
                try
                {
                    DmsOrdnerEnum[] dmsOrdnerListe = EnumWrapper.GetValues<DmsOrdnerEnum>();
                    DocPfad docPfade = new DocPfad(User.Current);
                    using (var progress = ProgressDialog.UseIncrement(dmsOrdnerListe.Length, "", Sprachtools.Translate("Ordner werden migriert."), 0))
                    {
                        // ecodoksPrüfen is set at most once per run. If ecodmsdokumente had any
                        // row at the start, DateiPrüfung looks up every file; on a first migration
                        // those lookups are skipped.
                        var countdoks = dbConn.getSingleColumn("SELECT COUNT(*) FROM ecodmsdokumente");
                        if (countdoks != null && countdoks.Count > 0 && Convert.ToInt32(countdoks[0]) > 0)
                        {
                            ecodoksPrüfen = true;
                        }
                        EcoDmsIdTranslator idÜbersetzer = new EcoDmsIdTranslator(ecoDmsClient);
                        // The attribute descriptors are loaded before any folder because
                        // UploadZuEcoDms reads them. SingleOrDefault returns null for a missing
                        // name and throws when a name occurs twice, which ends the run through the
                        // catch below.
                        klassifizierungattribute = await ecoDmsClient.GetDetailierteKlassifizierteAttributeAsync();
                        klassifizierungsDetailsGültigAb = klassifizierungattribute.SingleOrDefault(k => k.Name == "ZA-GültigAb");
                        klassifizierungsDetailsGültigBis = klassifizierungattribute.SingleOrDefault(k => k.Name == "ZA-GültigBis");
                        klassifizierungsDetailsBelegdatum = klassifizierungattribute.SingleOrDefault(k => k.Name == "ZA-Belegdatum");
                        klassifizierungsDetailsBelegnummer = klassifizierungattribute.SingleOrDefault(k => k.Name == "ZA-BelegNr.");
                        klassifizierungsDetailsDatensatzNummer = klassifizierungattribute.SingleOrDefault(k => k.Name == "ZA-Datensatznummer");
                        klassifizierungsDetailsERechnung = klassifizierungattribute.SingleOrDefault(k => k.Name == "ZA-ERechnung");
                        klassifizierungsDetailsFirma = klassifizierungattribute.SingleOrDefault(k => k.Name == "ZA-Firma");
                        klassifizierungsDetailsFolgeDmsID = klassifizierungattribute.SingleOrDefault(k => k.Name == "ZA-FolgeDmsID");
                        klassifizierungsDetailsKundennummer = klassifizierungattribute.SingleOrDefault(k => k.Name == "ZA-KundenNr.");
                        klassifizierungsDetailsAnsprechpartner = klassifizierungattribute.SingleOrDefault(k => k.Name == "ZA-Name");
                        klassifizierungsDetailsRechnungsnummer = klassifizierungattribute.SingleOrDefault(k => k.Name == "ZA-RechnungsNr.");

                        // Every folder, even one skipped below, first has its orphaned server
                        // documents removed.
                        foreach (DmsOrdnerEnum dmsOrdner in dmsOrdnerListe)
                        {
                            EcoDmsOrdner ecoordner = dmsOrdner.LadeDmsOrdnerDatenbank();
                            await EcoLeichenEntfernen(ecoordner, dmsOrdner);
                            if (!string.IsNullOrEmpty(dmsOrdner.DokTabelle))
                            {
                                // Folders without a path ID, the import and letter tables and the
                                // PPS resources folder are not migrated. BeginIncrement is called
                                // only for folders that are migrated.
                                if (dmsOrdner.DokPfadID != null &&
                                    dmsOrdner.DokTabelle != DocPfad.ImportDokumente && dmsOrdner.DmsOrdnerName != DocPfad.PPS_ressourcen && dmsOrdner.DokTabelle != DocPfad.BriefeDokumente)
                                {
                                    progress.BeginIncrement(dmsOrdner.Bezeichnung);
                                    var ordnerid = dmsOrdner.GebeIDAus(dmsOrdner);
                                    if (ordnerid >= 0)
                                    {
                                        // The path mapping is filled on first use and then reused
                                        // for the following folders.
                                        if (docPfade.DocPfadZuordnung.Count == 0)
                                        {
                                            docPfade.DokTabelleSetzen();
                                        }
                                        string dokPfad = "";
                                        // A missing mapping for ordnerid is rethrown with its
                                        // stack trace kept. It therefore reaches the outer catch
                                        // and rolls back the whole run instead of skipping just
                                        // this folder.
                                        try
                                        {
                                            dokPfad = docPfade.DocPfadZuordnung[ordnerid];
                                        }
                                        catch (Exception ex)
                                        {
                                            ExceptionDispatchInfo.Capture(ex).Throw();
                                        }
                                        if (!string.IsNullOrEmpty(dokPfad))
                                        {
                                            // The three steps must run in this order. The
                                            // path-keyed list feeds the upload, and only the
                                            // uploaded documents, keyed by the same path, are
                                            // recorded and possibly deleted locally.
                                            Dictionary<string, (int ID, string Bemerkung, DateTime? Datum_gültg_v, DateTime? Datum_gültig_b, int DokArt, int StatusID, string Revision, string Firma, string Rechnungsnummer, DateTime? Belegdatum, string Kundennummer, string Belegnummer, string Ansprechpartner, string ToolsName, string DmsOrdnerName, string RealerPfad, int UnterordnerID, string DatensatzNummer, int FolgeDmsID, FileInfo FI)> Dokumente;
                                            using (ProgressDialog.UseIndefinit(Sprachtools.Translate("Dokumente abrufen")))
                                            {
                                                Dokumente = ErstelleDatenbankAbfrageUndErstelleListe(dmsOrdner, dokPfad);
                                            }
                                            Dictionary<string, (EcoDmsDokumentInfo dok, int ID, string Bemerkung, DateTime? Datum_gültg_v, DateTime? Datum_gültig_b, int DokArt, int StatusID, string Revision, string Firma, string Rechnungsnummer, DateTime? Belegdatum, string Kundennummer, string Belegnummer, string Ansprechpartner, string ToolsName, string DokArtName, string StatusName, DateTime Cdate, DateTime CTimestamp, int UnterordnerID, string DatensatzNummer, int FolgeDmsID, FileInfo FI)> hochglgelendedoks;
                                            using (ProgressDialog.UseIndefinit(Sprachtools.Translate("Dokumente hochladen")))
                                            {
                                                hochglgelendedoks = await this.UploadZuEcoDms(ecoordner, Dokumente, idÜbersetzer);
                                            }
                                            using (ProgressDialog.UseIndefinit(Sprachtools.Translate("Dokumente zuordnen")))
                                            {
                                                OrdneDmsIdsZu(dmsOrdner, dokPfad, hochglgelendedoks, löscheLokaleVerweise);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Fehlermeldung                
                    if (fehlerAllgemein.Length > 0)
                    {
                        fehlerAlle.AppendLine(Sprachtools.Translate("Allgemeine Fehler:"));
                        fehlerAlle.AppendLine();
                        fehlerAlle.AppendLine(fehlerAllgemein.ToString());
                        fehlerAlle.AppendLine();
                    }
                    if (fehlerDateiExistiertNicht.Length > 0)
                    {
                        fehlerAlle.AppendLine(Sprachtools.Translate("Fehler: Folgende Dateien und Ordner existieren nicht:"));
                        fehlerAlle.AppendLine();
                        fehlerAlle.AppendLine(fehlerDateiExistiertNicht.ToString());
                        fehlerAlle.AppendLine();
                    }
                    if (fehlerDateiGesperrt.Length > 0)
                    {
                        fehlerAlle.AppendLine(Sprachtools.Translate("Fehler: Folgende Dateien sind gesperrt:"));
                        fehlerAlle.AppendLine();
                        fehlerAlle.AppendLine(fehlerDateiGesperrt.ToString());
                        fehlerAlle.AppendLine();
                    }
                    if (fehlerAlle.Length > 0)
                    {
                        // The report goes to dp.Allgemein, with the time formatted as yyyy-MM-dd
                        // HH-mm-ss in the file name; this format avoids colons, which Windows file
                        // names do not allow.
                        var path = System.IO.Path.Combine(dp.Allgemein, "Fehlermeldungen_ecoDMS-Import_" + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".txt");
                        System.IO.File.WriteAllText(path, fehlerAlle.ToString());
                        VerweisManager.SendMessage(Sprachtools.Translate("Es konnte nicht alle Dateien in das DMS hochgeladen werden. Es wurde folgende Datei angelegt {0}", path), null, MessageType.Warning);
                    }
                    // The completion message follows the warning as well, because per-file errors
                    // do not stop the run.
                    VerweisManager.SendMessage(Sprachtools.Translate("Die Übertragung der Ordnerstruktur wurde abgeschlossen."));
                    return;
                }
                catch (Exception ex)
                {
                    // Only the database transaction is rolled back; the message includes the
                    // exception text.
                    transaction.Rollback();
                    VerweisManager.SendException(ex, Sprachtools.Translate("Die Übertragung der Ordnerstruktur ist fehlgeschlagen.") + " " + ex.Message);
                    return;
                }
            }
        }

        /// <summary>
        /// Stores the server IDs of the uploaded documents locally, and optionally deletes the local
        /// references of the transferred files.
        /// </summary>
        private void OrdneDmsIdsZu(DmsOrdnerEnum DMSOrdner,string DokPfad, Dictionary<string, (EcoDmsDokumentInfo dok, int ID, string Bemerkung, DateTime? Datum_gültg_v, DateTime? Datum_gültig_b, int DokArt, int StatusID, string Revision, string Firma, string Rechnungsnummer, DateTime? Belegdatum, string Kundennummer, string Belegnummer, string Ansprechpartner, string ToolsName, string DokArtName, string StatusName, DateTime Cdate, DateTime CTimestamp, int UnterordnerID, string DatensatzNummer, int FolgeDmsID, FileInfo FI)> Dokumente,bool LöscheLokaleVerweise)
        {
            // Each uploaded entry becomes one ecodmsdokumente record. The server ID and classify
            // ID come from the uploaded info, the name, length and extension from the FileInfo
            // captured in ErstelleListe, and the dates, status and revision from UploadZuEcoDms.
            // Each record is saved before any local row is deleted.
            foreach (var dmsupla in Dokumente)
            {                
                EcoDmsDokument ecoDokument = new EcoDmsDokument(dmsupla.Value.dok.ID, dmsupla.Value.dok.ClassifyDocID, DMSOrdner, dmsupla.Value.ID, dmsupla.Value.FI.Name, dmsupla.Value.FI.Length, dmsupla.Value.FI.Extension, dmsupla.Value.CTimestamp, dmsupla.Value.Cdate, Environment.MachineName, dmsupla.Value.Datum_gültg_v, dmsupla.Value.Datum_gültig_b, null, dmsupla.Value.Bemerkung, dmsupla.Value.DokArt, dmsupla.Value.Belegdatum, true, dmsupla.Value.StatusID, dmsupla.Value.Belegnummer, dmsupla.Value.Firma, dmsupla.Value.Kundennummer, dmsupla.Value.Ansprechpartner, dmsupla.Value.Rechnungsnummer, dmsupla.Value.Revision, dmsupla.Value.ToolsName, dmsupla.Value.DokArtName, dmsupla.Value.StatusName, dmsupla.Value.UnterordnerID, dmsupla.Value.DatensatzNummer, dmsupla.Value.FolgeDmsID, false);
                ecoDokument.Speichern(true);
            }
            if (LöscheLokaleVerweise)
            {
                // This runs after every document has been saved and deletes only the rows whose file
                // is stored as an ecoDMS document of this folder. Rows whose file was missing, locked
                // or failed to upload, and rows of other folders that share the table, stay.
                string löscheÜbertragene = "DELETE FROM {0} WHERE EXISTS (SELECT 1 FROM ecodmsdokumente e WHERE e.eTabellenname = @ordner AND e.DatensatzID = {0}.DokumentenID AND e.aDateiname = {0}.aDateiname)";
                // The table name is formatted into the statement text, and the folder ID goes in
                // as the @ordner parameter. For contracts, the sale table is cleaned in the same
                // way.
                dbConn.nonquery(string.Format(löscheÜbertragene, DMSOrdner.DokTabelle), new MySqlParameter("@ordner", DMSOrdner.ID));
                if (!string.IsNullOrEmpty(DMSOrdner.DokTabelleVertragVerkauf))
                {
                    dbConn.nonquery(string.Format(löscheÜbertragene, DMSOrdner.DokTabelleVertragVerkauf), new MySqlParameter("@ordner", DMSOrdner.ID));
                }
            }
        }

        /// <summary>
        /// Splits Zielverzeichnis into the folder names to search for. For record folders the first
        /// segment, the record's own directory, is dropped: 42\R\2020 gives R and 2020, and 42
        /// alone gives an empty list. Other folders keep every segment, so an empty Zielverzeichnis
        /// gives one empty name.
        /// </summary>
        private List<string> SuchlisteZusammensetzen(DmsOrdnerEnum DMSOrdner, string Zielverzeichnis)
        {
            List<string> liste = new List<string>();
            if (DMSOrdner.HatDatensatzID())
            {
                string[] zeile = Zielverzeichnis.Split('\\');
                // The flag is true only while the first segment is visited; every later segment is
                // kept.
                bool wegmit = true;
                foreach (string einzel in zeile)
                {
                    if (!wegmit)
                    {
                        liste.Add(einzel);
                    }
                    wegmit = false;
                }
            }
            else
            {
                liste = Zielverzeichnis.Split('\\').ToList();
            }
            return liste;
        }

        /// <summary>
        /// Uploads each listed file to ecoDMS, classifies it and returns the uploaded ones with the
        /// server's document info, keyed by the same path. The ecoDMS folder and the document type
        /// are resolved once per folder. A locked file, or any failure for one file, is logged and
        /// left out of the result. OrdneDmsIdsZu then neither records it nor deletes its local row.
        /// </summary>
        private async Task<Dictionary<string, (EcoDmsDokumentInfo dok, int ID, string Bemerkung, DateTime? Datum_gültg_v, DateTime? Datum_gültig_b, int DokArt, int StatusID, string Revision, string Firma, string Rechnungsnummer, DateTime? Belegdatum, string Kundennummer, string Belegnummer, string Ansprechpartner, string ToolsName, string DokArtName, string StatusName, DateTime Cdate, DateTime CTimestamp, int UnterordnerID, string DatensatzNummer, int FolgeDmsID, FileInfo FI)>> UploadZuEcoDms(EcoDmsOrdner DmsOrdnerDatenbank,Dictionary<string, (int ID,
                                 string Bemerkung, DateTime? Datum_gültg_v, DateTime? Datum_gültig_b, int DokArt, int StatusID, string Revision, string Firma, string Rechnungsnummer, DateTime? Belegdatum,
                                 string Kundennummer, string Belegnummer, string Ansprechpartner, string ToolsName, string DmsOrdnerName, string RealerPfad, int UnterordnerID, string DatensatzNummer, int FolgeDmsID, FileInfo FI)> Dokumente,
            EcoDmsIdTranslator Translator)
        {
            var gesendeteDokumente = new Dictionary<string, (EcoDmsDokumentInfo dok, int ID, string Bemerkung, DateTime? Datum_gültg_v, DateTime? Datum_gültig_b, int DokArt, int StatusID, string Revision, string Firma, string Rechnungsnummer, DateTime? Belegdatum, string Kundennummer, string Belegnummer, string Ansprechpartner, string ToolsName, string DokArtName, string StatusName, DateTime Cdate, DateTime CTimestamp, int UnterordnerID, string DatensatzNummer, int FolgeDmsID, FileInfo FI)>();
            var ecoDmsOrdner = await ecoDmsClient.GetEcoDmsOrdner(DmsOrdnerDatenbank);
            // Every file of the folder gets the type translated for BelegTyp.Unbestimmt; a null
            // result means no type could be translated.
            var dokumentTypId = await Translator.ÜbersetzeZuEcoDmsDokumentArt(DmsOrdnerDatenbank, BelegTyp.Unbestimmt);
            foreach (var ele in Dokumente)
            {
                string dateiPfad = ele.Key;
                try
                {
                    // A locked file is skipped before any upload, so nothing reaches the server
                    // for it.
                    if (this.IstDateiGesperrt(dateiPfad))
                    {
                        fehlerDateiGesperrt.AppendLine(dateiPfad + " -> " + ecoDmsOrdner.Name + ": " + Sprachtools.Translate("Kein Zugriff"));
                        continue;
                    }
                    // The file is uploaded first and its info is fetched back, so the
                    // classification edits the server's current values.
                    var ecodidforDOC = await ecoDmsClient.UploadDokumentAsync(dateiPfad);
                    var dok = await ecoDmsClient.GetDokumentInfoAsync(ecodidforDOC.ID);
                    dok.KlassifizierungsWerte["status"] = ecoDmsClient.ZephirstatusID;
                    dok.KlassifizierungsWerte["folder"] = ecoDmsOrdner.ID;
                    // When the type cannot be translated, 0 is sent and stored, without a type name.
                    var dokart = dokumentTypId == null ? 0 : dokumentTypId.ID;
                    dok.KlassifizierungsWerte["docart"] = dokart;

                    // Optional attributes are written only when the value is present and the
                    // server defines the attribute. Dates count as absent when null or
                    // DateTime.MinValue, the fallback ErstelleListe uses for empty date columns,
                    // and are sent as yyyy-MM-dd.
                    if (ele.Value.Datum_gültg_v != null && ele.Value.Datum_gültg_v != DateTime.MinValue && klassifizierungsDetailsGültigAb != null)
                    {
                        dok.KlassifizierungsWerte[klassifizierungsDetailsGültigAb.ID] = ele.Value.Datum_gültg_v.Value.ToString("yyyy-MM-dd");
                    }
                    if (ele.Value.Datum_gültig_b != null && ele.Value.Datum_gültig_b != DateTime.MinValue && klassifizierungsDetailsGültigBis != null)
                    {
                        dok.KlassifizierungsWerte[klassifizierungsDetailsGültigBis.ID] = ele.Value.Datum_gültig_b.Value.ToString("yyyy-MM-dd");
                    }
                    if (!string.IsNullOrWhiteSpace(ele.Value.DatensatzNummer) && klassifizierungsDetailsDatensatzNummer != null)
                    {
                        dok.KlassifizierungsWerte[klassifizierungsDetailsDatensatzNummer.ID] = ele.Value.DatensatzNummer;
                    }
                    if (klassifizierungsDetailsERechnung != null)
                    {
                        dok.KlassifizierungsWerte[klassifizierungsDetailsERechnung.ID] = 0;
                    }
                    if (DatensatzToolkit.IsValidID(ele.Value.FolgeDmsID) && klassifizierungsDetailsFolgeDmsID != null)
                    {
                        dok.KlassifizierungsWerte[klassifizierungsDetailsFolgeDmsID.ID] = ele.Value.FolgeDmsID;
                    }
                    if (!string.IsNullOrWhiteSpace(ele.Value.Firma) && klassifizierungsDetailsFirma != null)
                    {
                        dok.KlassifizierungsWerte[klassifizierungsDetailsFirma.ID] = ele.Value.Firma;
                    }
                    if (!string.IsNullOrWhiteSpace(ele.Value.Rechnungsnummer) && klassifizierungsDetailsRechnungsnummer != null)
                    {
                        dok.KlassifizierungsWerte[klassifizierungsDetailsRechnungsnummer.ID] = ele.Value.Rechnungsnummer;
                    }
                    if (ele.Value.Belegdatum != null && ele.Value.Belegdatum != DateTime.MinValue && klassifizierungsDetailsBelegdatum != null)
                    {
                        dok.KlassifizierungsWerte[klassifizierungsDetailsBelegdatum.ID] = ele.Value.Belegdatum.Value.ToString("yyyy-MM-dd");
                    }
                    if (!string.IsNullOrWhiteSpace(ele.Value.Kundennummer) && klassifizierungsDetailsKundennummer != null)
                    {
                        dok.KlassifizierungsWerte[klassifizierungsDetailsKundennummer.ID] = ele.Value.Kundennummer;
                    }
                    if (!string.IsNullOrWhiteSpace(ele.Value.Belegnummer) && klassifizierungsDetailsBelegnummer != null)
                    {
                        dok.KlassifizierungsWerte[klassifizierungsDetailsBelegnummer.ID] = ele.Value.Belegnummer;
                    }
                    if (!string.IsNullOrWhiteSpace(ele.Value.Ansprechpartner) && klassifizierungsDetailsAnsprechpartner != null)
                    {
                        dok.KlassifizierungsWerte[klassifizierungsDetailsAnsprechpartner.ID] = ele.Value.Ansprechpartner;
                    }
                    // The local remark is appended to the remark the server already holds, after a
                    // new line and a translated Beschreibung: label. An empty local remark leaves
                    // the server remark as it was, and a null server remark counts as empty.
                    dok.KlassifizierungsWerte["bemerkung"] = (dok.KlassifizierungsWerte["bemerkung"]?.ToString()) + (!string.IsNullOrWhiteSpace(ele.Value.Bemerkung) ? Environment.NewLine + Sprachtools.Translate("Beschreibung:") + " " + ele.Value.Bemerkung : string.Empty);
                    // Read access follows the roles of the local DMS folder.
                    dok.ReadRoles.AddRange(DmsOrdnerDatenbank.DMSOrdner.Rollen);
                    await ecoDmsClient.KlassifiziereDokumentAsync(dok);
                    // After classification, the revision is read back and raised through
                    // Revisionerhöhen before it is stored locally. cdate and ctimestamp are parsed
                    // leniently; a value that does not parse leaves DateTime.MinValue.
                    var revID = dok.KlassifizierungsWerte["revision"].ToString();
                    revID = DokDokument.Revisionerhöhen(revID);
                    DateTime.TryParse(dok.KlassifizierungsWerte["cdate"].ToString(), out DateTime cdate);
                    DateTime.TryParse(dok.KlassifizierungsWerte["ctimestamp"].ToString(), out DateTime CTimestamp);
                    // The stored type is DokArtIDZephir rather than the ecoDMS ID sent above, and
                    // the status is always the standard document status. The stored remark is the
                    // combined server remark.
                    gesendeteDokumente.Add(dateiPfad, (dok, ele.Value.ID,
                        dok.KlassifizierungsWerte["bemerkung"].ToString(),
                        ele.Value.Datum_gültg_v, ele.Value.Datum_gültig_b, dokumentTypId == null ? 0 : dokumentTypId.DokArtIDZephir, EcoDmsStati.StandarddokumentStatus.ID,
                        revID, ele.Value.Firma, ele.Value.Rechnungsnummer, ele.Value.Belegdatum, ele.Value.Kundennummer, ele.Value.Belegnummer, ele.Value.Ansprechpartner,
                        ele.Value.ToolsName, dokumentTypId?.Name, EcoDmsStati.StandarddokumentStatus.Bezeichnung, cdate, CTimestamp, ele.Value.UnterordnerID, ele.Value.DatensatzNummer, ele.Value.FolgeDmsID, ele.Value.FI));
                }
                catch (Exception ex)
                {
                    // The failure may come after the upload itself succeeded; the file is still
                    // left out of the result, so no local record is written for it.
                    fehlerAllgemein.AppendLine(dateiPfad + " -> " + ecoDmsOrdner.Name + ": " + ex.Message);
                }
            }
            return gesendeteDokumente;
        }

        #endregion Methoden
    }
}
