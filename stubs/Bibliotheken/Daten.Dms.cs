// Stand-in for the maker's assembly Daten, namespace Daten.Basis.Dms: the DMS settings, the DMS folders and the
// base of the VerweisManager, read from the tables of db/schema.sql through DbConnection.Standard.
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseLibrary;
using Daten.Basis.Dms.ecoDMS.Ordner;
using MySqlConnector;
using WindowsControlLibrary.Base;

namespace Daten.Basis.Dms
{
    public enum DmsSystem { Keins, EcoDMS }

    /// <summary>
    /// Die DMS-Einstellungen eines Profils (Tabelle dmskonfiguration).
    /// </summary>
    public class DmsConfig
    {
        private readonly int profilID;

        public DmsConfig(int ProfilID)
        {
            profilID = ProfilID;
        }

        public bool IstDMSAktiviert { get; set; }
        public DmsSystem DmsSystem { get; set; }
        public string Server { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Passwort { get; set; }
        public string ProfilUsername { get; set; }
        public string ProfilPasswort { get; set; }

        /// <summary>
        /// Liest die Zeile des Profils; ohne Zeile: kein DMS, ausgeschaltet.
        /// </summary>
        public void Laden()
        {
            using (DataReaderEx reader = DbConnection.Standard.getResultReaderEx("SELECT * FROM dmskonfiguration WHERE ProfilID = @profil", new MySqlParameter("@profil", profilID)))
            {
                bool gefunden = reader.Read();
                DmsSystem = gefunden ? (DmsSystem)reader.GetInt32("eDmsSystem") : DmsSystem.Keins;
                IstDMSAktiviert = gefunden && reader.GetInt32("bAktiviert") != 0;
                if (gefunden)
                {
                    Server = reader.GetNullsafeString("aServer");
                    Port = reader.GetNullsafeInt("nPort");
                    Username = reader.GetNullsafeString("aUsername");
                    Passwort = reader.GetNullsafeString("aPasswort");
                    ProfilUsername = reader.GetNullsafeString("aProfilUsername");
                    ProfilPasswort = reader.GetNullsafeString("aProfilPasswort");
                }
            }
        }
    }

    /// <summary>
    /// Verbindet die Datenschicht mit der Oberfläche; Meldungen gehen hier auf die Fehlerausgabe der Konsole.
    /// </summary>
    public abstract class VerweisManager
    {
        public static VerweisManager Instanz { get; set; }

        public abstract bool EcoDMSEingestellt { get; }

        public static void SendException(Exception Fehler, string Meldung = null)
        {
            Console.Error.WriteLine((Meldung ?? Fehler.Message) + Environment.NewLine + Fehler);
        }

        public static void SendMessage(string Text, string Titel = null, MessageType Typ = MessageType.Information, MessageOptions Optionen = MessageOptions.Ok)
        {
            Console.Error.WriteLine("[" + Typ + "] " + (Titel == null ? "" : Titel + ": ") + Text);
        }
    }

    /// <summary>
    /// Die Ordner des DMS; ID ist der Wert von eTabellenname.
    /// </summary>
    public class DmsOrdnerEnum
    {
        public static readonly DmsOrdnerEnum Kunde = new DmsOrdnerEnum(1, "Kunden", "kundendokumente", null, 1, "Kunden");
        public static readonly DmsOrdnerEnum Lieferanten = new DmsOrdnerEnum(2, "Lieferanten", "lieferantendokumente", null, 2, "Lieferanten");
        public static readonly DmsOrdnerEnum Verträge = new DmsOrdnerEnum(3, "Verträge", "vertragdokumente", "vertragverkaufdokumente", 3, "Verträge");
        public static readonly DmsOrdnerEnum PPS_Ressourcen_Maschinen = new DmsOrdnerEnum(4, "Maschinen", "ppsressourcendokumente", null, 4, "pps_ressourcen");
        public static readonly DmsOrdnerEnum PPS_Ressourcen_Werkzeuge = new DmsOrdnerEnum(5, "Werkzeuge", "ppsressourcendokumente", null, 4, "pps_ressourcen");

        private DmsOrdnerEnum(int ID, string Bezeichnung, string DokTabelle, string DokTabelleVertragVerkauf, int? DokPfadID, string DmsOrdnerName)
        {
            this.ID = ID;
            this.Bezeichnung = Bezeichnung;
            this.DokTabelle = DokTabelle;
            this.DokTabelleVertragVerkauf = DokTabelleVertragVerkauf;
            this.DokPfadID = DokPfadID;
            this.DmsOrdnerName = DmsOrdnerName;
        }

        public int ID { get; }
        public string Bezeichnung { get; }
        public string DokTabelle { get; }
        public string DokTabelleVertragVerkauf { get; }
        public int? DokPfadID { get; }
        public string DmsOrdnerName { get; }

        /// <summary>
        /// Die DMS-Rollen, die Dokumente dieses Ordners lesen dürfen.
        /// </summary>
        public List<string> Rollen { get; set; } = new List<string>();

        /// <summary>
        /// Alle Ordner sind nach Datensätzen gegliedert.
        /// </summary>
        public bool HatDatensatzID() => true;

        /// <summary>
        /// Die Nummer des Dokumentenpfads des Ordners, -1 ohne.
        /// </summary>
        public int GebeIDAus(DmsOrdnerEnum Ordner) => Ordner.DokPfadID ?? -1;

        /// <summary>
        /// Die Zeile des ecoDMS-Hauptordners, null ohne.
        /// </summary>
        public EcoDmsOrdner LadeDmsOrdnerDatenbank() => EcoDmsOrdner.Laden("WHERE eTabellenname = @tabelle AND aEcoOrdnerID <> ''", new MySqlParameter("@tabelle", ID)).FirstOrDefault();
    }
}
