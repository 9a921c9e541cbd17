// Stand-in for the maker's assembly Daten, namespaces Daten.Basis.Dms.ecoDms.DTOs, Daten.Basis.Dms.ecoDMS(.Ordner),
// Daten.Basis.DMS.ecoDMS.EcoDmsNamen and Daten.Dokumentenverwaltung: the ecoDMS data objects and the rows of
// ecodmsdokumente, ecodmsordner and dokumentenpfade, read and written through DbConnection.Standard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DatabaseLibrary;
using Daten.Basis.Dms;
using MySqlConnector;
using WindowsControlLibrary.Benutzerverwaltung;
using WindowsControlLibrary.Interfaces;
using WindowsControlLibrary.Misc;

namespace Daten.Basis.Dms.ecoDms.DTOs
{
    public class EcoDmsClassificationDetails
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }

    public class EcoDmsDokumentInfo
    {
        public int ID { get; set; }
        public int ClassifyDocID { get; set; }
        public Dictionary<string, object> KlassifizierungsWerte { get; set; } = new Dictionary<string, object>();
        public List<string> EditRoles { get; set; } = new List<string>();
        public List<string> ReadRoles { get; set; } = new List<string>();
    }

    public class EcoDmsDokumentTyp
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int DokArtIDZephir { get; set; }
    }

    public class EcoDmsStatus
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    public class EcoDmsOrdnerInfo
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }
}

namespace Daten.Basis.Dms.ecoDMS
{
    /// <summary>
    /// Eine Zeile von ecodmsdokumente: ein Dokument, das im ecoDMS liegt.
    /// </summary>
    public class EcoDmsDokument : IEcoDmsDokument
    {
        private readonly Dictionary<string, object> werte;

        private EcoDmsDokument(Dictionary<string, object> Werte)
        {
            werte = Werte;
        }

        public EcoDmsDokument(int DmsID, int ClDocID, DmsOrdnerEnum Ordner, int DatensatzID, string Dateiname, long Dateigröße, string Dateiendung,
                              DateTime CTimestamp, DateTime CDate, string Computer, DateTime? GültigAb, DateTime? GültigBis, string HauptbelegNr,
                              string Bemerkung, int DokArt, DateTime? Belegdatum, bool Aktiv, int StatusID, string Belegnummer, string Firma,
                              string Kundennummer, string Ansprechpartner, string Rechnungsnummer, string Revision, string ToolsName,
                              string DokArtName, string StatusName, int UnterordnerID, string DatensatzNummer, int FolgeDmsID, bool ERechnung)
            : this(new Dictionary<string, object>
            {
                ["DmsID"] = DmsID, ["clDocID"] = ClDocID, ["eTabellenname"] = Ordner.ID, ["DatensatzID"] = DatensatzID,
                ["aDateiname"] = Dateiname, ["nDateigroesse"] = Dateigröße, ["aDateiendung"] = Dateiendung,
                ["dCTimestamp"] = CTimestamp, ["dCDate"] = CDate, ["aComputer"] = Computer, ["dGueltigAb"] = GültigAb,
                ["dGueltigBis"] = GültigBis, ["aHauptbelegNr"] = HauptbelegNr, ["aBemerkung"] = Bemerkung, ["nDokArt"] = DokArt,
                ["dBelegdatum"] = Belegdatum, ["bAktiv"] = Aktiv, ["nStatusID"] = StatusID, ["aBelegnummer"] = Belegnummer,
                ["aFirma"] = Firma, ["aKundennummer"] = Kundennummer, ["aAnsprechpartner"] = Ansprechpartner,
                ["aRechnungsnummer"] = Rechnungsnummer, ["aRevision"] = Revision, ["aToolsName"] = ToolsName,
                ["aDokArtName"] = DokArtName, ["aStatusName"] = StatusName, ["UnterordnerID"] = UnterordnerID,
                ["aDatensatzNummer"] = DatensatzNummer, ["nFolgeDmsID"] = FolgeDmsID, ["bERechnung"] = ERechnung,
            })
        {
        }

        public int UnterordnerID
        {
            get => Convert.ToInt32(werte["UnterordnerID"]);
            set => werte["UnterordnerID"] = value;
        }

        public static List<IEcoDmsDokument> DokumenteLaden(string Bedingung)
        {
            var dokumente = new List<IEcoDmsDokument>();
            using (DataReaderEx reader = DbConnection.Standard.getResultReaderEx("SELECT * FROM ecodmsdokumente " + Bedingung))
            {
                while (reader.Read())
                {
                    dokumente.Add(new EcoDmsDokument(reader.Zeile));
                }
            }
            return dokumente;
        }

        /// <summary>
        /// Neu: fügt die Zeile ein, sonst wird die Zeile mit DmsID und clDocID geändert.
        /// </summary>
        public void Speichern(bool Neu = false)
        {
            List<string> spalten = werte.Keys.ToList();
            string sql = Neu
                ? "INSERT INTO ecodmsdokumente (" + string.Join(", ", spalten) + ") VALUES (" + string.Join(", ", spalten.Select(s => "@" + s)) + ")"
                : "UPDATE ecodmsdokumente SET " + string.Join(", ", spalten.Select(s => s + " = @" + s)) + " WHERE DmsID = @DmsID AND clDocID = @clDocID";
            DbConnection.Standard.nonquery(sql, spalten.Select(s => new MySqlParameter("@" + s, werte[s] ?? DBNull.Value)).ToArray());
        }
    }

    public class EcoDmsStati
    {
        public static readonly EcoDmsStati StandarddokumentStatus = new EcoDmsStati(1, "Standard");

        private EcoDmsStati(int ID, string Bezeichnung)
        {
            this.ID = ID;
            this.Bezeichnung = Bezeichnung;
        }

        public int ID { get; }
        public string Bezeichnung { get; }
    }
}

namespace Daten.Basis.Dms.ecoDMS.Ordner
{
    /// <summary>
    /// Eine Zeile von ecodmsordner: ein Hauptordner im ecoDMS (EcoOrdnerID gesetzt) oder ein Unterordner eines Datensatzes.
    /// </summary>
    public class EcoDmsOrdner
    {
        public int ID { get; private set; }
        public string Name { get; set; }
        public string EcoOrdnerID { get; set; } = "";
        public DmsOrdnerEnum DMSOrdner { get; set; }
        public int DatensatzID { get; set; }
        public int ParentID { get; set; }
        public string Pfad { get; set; } = "";

        public static List<EcoDmsOrdner> Laden(string Bedingung, params MySqlParameter[] Parameter)
        {
            var ordner = new List<EcoDmsOrdner>();
            using (DataReaderEx reader = DbConnection.Standard.getResultReaderEx("SELECT * FROM ecodmsordner " + Bedingung + " ORDER BY EcoDmsOrdnerID", Parameter))
            {
                while (reader.Read())
                {
                    ordner.Add(new EcoDmsOrdner
                    {
                        ID = reader.GetInt32("EcoDmsOrdnerID"),
                        Name = reader.GetString("aName"),
                        EcoOrdnerID = reader.GetNullsafeString("aEcoOrdnerID"),
                        DMSOrdner = EnumWrapper.GetValues<DmsOrdnerEnum>().Single(o => o.ID == reader.GetInt32("eTabellenname")),
                        DatensatzID = reader.GetInt32("DatensatzID"),
                        ParentID = reader.GetInt32("ParentID"),
                        Pfad = reader.GetNullsafeString("aPfad"),
                    });
                }
            }
            return ordner;
        }

        public void Speichern()
        {
            var parameter = new[]
            {
                new MySqlParameter("@id", ID), new MySqlParameter("@tabelle", DMSOrdner.ID), new MySqlParameter("@datensatz", DatensatzID),
                new MySqlParameter("@parent", ParentID), new MySqlParameter("@name", Name), new MySqlParameter("@eco", EcoOrdnerID),
                new MySqlParameter("@pfad", Pfad),
            };
            if (ID == 0)
            {
                DbConnection.Standard.nonquery("INSERT INTO ecodmsordner (eTabellenname, DatensatzID, ParentID, aName, aEcoOrdnerID, aPfad) VALUES (@tabelle, @datensatz, @parent, @name, @eco, @pfad)", parameter);
                ID = Convert.ToInt32(DbConnection.Standard.getSingleColumn("SELECT LAST_INSERT_ID()")[0]);
            }
            else
            {
                DbConnection.Standard.nonquery("UPDATE ecodmsordner SET eTabellenname = @tabelle, DatensatzID = @datensatz, ParentID = @parent, aName = @name, aEcoOrdnerID = @eco, aPfad = @pfad WHERE EcoDmsOrdnerID = @id", parameter);
            }
        }
    }

    /// <summary>
    /// Der Unterordnerbaum eines Datensatzes, gespiegelt aus seinem lokalen Verzeichnis.
    /// </summary>
    public class EcoDmsOrdnerStruktur
    {
        private readonly DmsOrdnerEnum ordner;
        private readonly int datensatzID;

        public EcoDmsOrdnerStruktur(DmsOrdnerEnum Ordner, int DatensatzID)
        {
            ordner = Ordner;
            datensatzID = DatensatzID;
            DmsZephirordnerliste = EcoDmsOrdner.Laden("WHERE eTabellenname = @tabelle AND DatensatzID = @datensatz",
                                                       new MySqlParameter("@tabelle", Ordner.ID), new MySqlParameter("@datensatz", DatensatzID));
            EcoDmsOrdner wurzel = DmsZephirordnerliste.FirstOrDefault(o => o.ParentID == 0);
            OrdnerWurzel = wurzel == null ? null : Knoten(wurzel);
        }

        public List<EcoDmsOrdner> DmsZephirordnerliste { get; }

        /// <summary>
        /// Der Wurzelknoten; Tag ist sein EcoDmsOrdner.
        /// </summary>
        public TreeNode OrdnerWurzel { get; private set; }

        private TreeNode Knoten(EcoDmsOrdner Zeile)
        {
            var knoten = new TreeNode(Zeile.Name) { Tag = Zeile };
            foreach (EcoDmsOrdner kind in DmsZephirordnerliste.Where(o => o.ParentID == Zeile.ID))
            {
                knoten.Nodes.Add(Knoten(kind));
            }
            return knoten;
        }

        private static string Normalisiert(string Pfad) => Pfad.Replace('\\', '/').TrimEnd('/');

        /// <summary>
        /// Legt für das Verzeichnis und alle darunter die fehlenden Zeilen an und baut den Baum neu auf.
        /// </summary>
        public void DmsOrdnerAnlegen(string Grundverzeichnis)
        {
            OrdnerWurzel = Knoten(Anlegen(new DirectoryInfo(Grundverzeichnis), 0));
        }

        private EcoDmsOrdner Anlegen(DirectoryInfo Verzeichnis, int ParentID)
        {
            EcoDmsOrdner zeile = OrdnerSuchen(Verzeichnis.FullName);
            if (zeile == null)
            {
                zeile = new EcoDmsOrdner { Name = Verzeichnis.Name, DMSOrdner = ordner, DatensatzID = datensatzID, ParentID = ParentID, Pfad = Verzeichnis.FullName };
                zeile.Speichern();
                DmsZephirordnerliste.Add(zeile);
            }
            foreach (DirectoryInfo unterverzeichnis in Verzeichnis.GetDirectories().OrderBy(d => d.Name))
            {
                Anlegen(unterverzeichnis, zeile.ID);
            }
            return zeile;
        }

        /// <summary>
        /// Folgt den Namen unterhalb von Start; null, wenn einer fehlt.
        /// </summary>
        public EcoDmsOrdner OrdnerSuchen(List<string> Namen, TreeNode Start)
        {
            TreeNode knoten = Start;
            foreach (string name in Namen)
            {
                knoten = knoten?.Nodes.Cast<TreeNode>().FirstOrDefault(k => k.Text == name);
            }
            return (EcoDmsOrdner)knoten?.Tag;
        }

        /// <summary>
        /// Der Ordner mit diesem lokalen Pfad; / und \ gelten gleich.
        /// </summary>
        public EcoDmsOrdner OrdnerSuchen(string Pfad) => DmsZephirordnerliste.FirstOrDefault(o => Normalisiert(o.Pfad) == Normalisiert(Pfad));
    }
}

namespace Daten.Basis.DMS.ecoDMS.EcoDmsNamen
{
    public class CustomRollen
    {
        public string Name { get; set; }
    }
}

namespace Daten.Dokumentenverwaltung
{
    /// <summary>
    /// Die Dokumentenpfade eines Profils (Tabelle dokumentenpfade).
    /// </summary>
    public class DocPfad
    {
        public const string BriefeDokumente = "briefedokumente";
        public const string ImportDokumente = "importdokumente";
        public const string PPS_ressourcen = "pps_ressourcen";

        private readonly int profilID;

        public DocPfad(User Benutzer)
        {
            profilID = Benutzer.ProfileID;
        }

        public Dictionary<int, string> DocPfadZuordnung { get; } = new Dictionary<int, string>();

        /// <summary>
        /// Der allgemeine Ordner des Profils (DokPfadID 0).
        /// </summary>
        public string Allgemein => LadePfade("AND DokPfadID = 0").Values.Single();

        public void DokTabelleSetzen()
        {
            DocPfadZuordnung.Clear();
            foreach (var pfad in LadePfade(""))
            {
                DocPfadZuordnung.Add(pfad.Key, pfad.Value);
            }
        }

        private Dictionary<int, string> LadePfade(string Bedingung)
        {
            var pfade = new Dictionary<int, string>();
            using (DataReaderEx reader = DbConnection.Standard.getResultReaderEx("SELECT DokPfadID, aPfad FROM dokumentenpfade WHERE ProfilID = @profil " + Bedingung, new MySqlParameter("@profil", profilID)))
            {
                while (reader.Read())
                {
                    pfade.Add(reader.GetInt32("DokPfadID"), reader.GetString("aPfad"));
                }
            }
            return pfade;
        }
    }
}
