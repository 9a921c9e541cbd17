using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Daten;
using Daten.Basis.Dms;
using Daten.Basis.Dms.ecoDms.DTOs;
using Daten.Basis.DMS.ecoDMS.EcoDmsNamen;
using Logik.Basis.Dms.ecoDMS;
using Logik.Web.REST;
using WindowsControlLibrary.Benutzerverwaltung;
using Zephir.Security;
using Zephir.Security.Basis;

namespace Logik.Basis.Dms
{
    /// <summary>
    /// Process-wide singleton holding the active DMS client and the profile's DMS settings.
    /// </summary>
    public sealed class DmsManager
    {
        #region Felder
        private static DmsManager instanz;
        private List<CustomRollen> customRollen = new List<CustomRollen>();
        #endregion

        #region Konstruktoren
        private DmsManager()
        { }
        #endregion

        #region Eigenschaften
        /// <summary>
        /// Lazy creation is not locked, so two threads racing here could each create an instance.
        /// </summary>
        public static DmsManager Instanz => instanz ?? (instanz = new DmsManager());

        public DmsBaseClient DmsClient { get; set; }

        public DmsConfig DmsKonfig { get; set; }

        public List<CustomRollen> CustomRollen => customRollen;

        public bool HatClient => DmsClient != null;

        /// <summary>
        /// Throws if DmsKonfig is still null, that is before Init has run.
        /// </summary>
        public static bool EcoDmsClientAktiv => Instanz.DmsClient is EcoDmsClient && Instanz.DmsKonfig.IstDMSAktiviert;

        public static bool EcoDMSEingestellt => Instanz.DmsKonfig.DmsSystem == DmsSystem.EcoDMS;

        /// <summary>
        /// True when ecoDMS is selected in the settings but no usable client came out of
        /// initialisation.
        /// </summary>
        public static bool EcoDmsClientNichtVerfügbar => !EcoDmsClientAktiv && EcoDMSEingestellt;
        #endregion

        #region Methoden
        /// <summary>
        /// Versucht, den <see cref="DmsClient"/> als einen spezifischen Typ zurückzugeben.
        /// </summary>
        /// <typeparam name="T">Das Zielklassenformat, in das der <see cref="DmsClient"/> umgewandelt werden soll.</typeparam>
        /// <returns>Die Instanz des gewünschten Typs oder <c>null</c>, falls der <see cref="DmsClient"/> nicht vom angegebenen Typ ist.</returns>
        public T GetClient<T>() where T : DmsBaseClient => DmsClient as T;

        /// <summary>
        /// Initialisiert den <see cref="DmsManager"/> mit der DMS-Konfiguration für die Sitzung.
        /// Anschließend versucht er, eine entsprechende Instanz des <see cref="DmsBaseClient"/>
        /// herzustellen, mit dem die Kommunikation mit dem DMS erfolgt.
        /// </summary>
        /// <returns>Einen Task, der alle Konfigurationen vorzunehmen versucht.</returns>
        public async Task Init()
        {
            // The settings are read per user profile, so Init must run after a user has logged in.
            DmsKonfig = new DmsConfig(WindowsControlLibrary.Benutzerverwaltung.User.Current.ProfileID);
            DmsKonfig.Laden();

            // Init catches and reports every failure, so callers only see DmsClient left null.
            try
            {
                await InitClient();
            }
            catch (Exception x)
            {
                VerweisManager.SendException(x, x.Message);
            }
        }

        /// <summary>
        /// Initialisiert einen Client, um die Daten für das DMS bereitzumachen.
        /// Eine Fehlerhandlung findet nicht statt!
        /// </summary>
        /// <returns>Einen Task, der alle Einstellungen vornehmen und muss von der aufrufenden Stelle beobachtet werden.</returns>
        public async Task InitClient()
        {
            // On any failure DmsClient is reset and the exception is rethrown, so a partly set-up
            // client never stays active.
            try
            {
                // Lizenz vorhanden-> anlegen
                if (Lizenzen.GetLicenseCount(LizenzTyp.EcoDMSJahr) > 0 && DmsKonfig.DmsSystem == DmsSystem.EcoDMS && Instanz.DmsKonfig.IstDMSAktiviert)
                {
                    // A profile username, when set, takes priority over the general login, and its
                    // password is used with it.
                    bool istProfilClient = !string.IsNullOrWhiteSpace(DmsKonfig.ProfilUsername);
                    EcoDmsClient client = new EcoDmsClient(HttpClientProvider.GetNamedClient("ecoDms", $"http://{DmsKonfig.Server}:{DmsKonfig.Port}/api/"),
                                                            istProfilClient ? DmsKonfig.ProfilUsername : DmsKonfig.Username,
                                                            istProfilClient ? DmsKonfig.ProfilPasswort : DmsKonfig.Passwort);
                    // The connection is tested before the client is assigned, so a client that
                    // cannot connect is never published.
                    await client.TesteVerbindungAsync();
                    DmsClient = client;

                    // Klassifizierungsattribute für das Dokumente
                    client.Klassifizierungattribute = await client.GetDetailierteKlassifizierteAttributeAsync();

                    // Belegdatum
                    client.KlassifizierungsDetailsBelegdatum = client.Klassifizierungattribute.SingleOrDefault(k => k.Name == "ZA-Belegdatum");

                    // BelegNr.
                    client.KlassifizierungsDetailsBelegnummer = client.Klassifizierungattribute.SingleOrDefault(k => k.Name == "ZA-BelegNr.");

                    // DatensatizNummer
                    client.KlassifizierungsDetailsDatensatzNummer = client.Klassifizierungattribute.SingleOrDefault(k => k.Name == "ZA-Datensatznummer");

                    // E-Rechnung
                    client.KlassifizierungsDetailsERechnung = client.Klassifizierungattribute.SingleOrDefault(k => k.Name == "ZA-ERechnung");

                    // FolgeDmsID
                    client.KlassifizierungsDetailsFolgeDmsID = client.Klassifizierungattribute.SingleOrDefault(k => k.Name == "ZA-FolgeDmsID");

                    // HauptbelegNr.
                    client.KlassifizierungsDetailsHauptbelegNr = client.Klassifizierungattribute.SingleOrDefault(k => k.Name == "ZA-Hauptbeleg");

                    // GültigAb
                    client.KlassifizierungsDetailsGültigAb = client.Klassifizierungattribute.SingleOrDefault(k => k.Name == "ZA-GültigAb");

                    // GültigBis
                    client.KlassifizierungsDetailsGültigBis = client.Klassifizierungattribute.SingleOrDefault(k => k.Name == "ZA-GültigBis");

                    // Firma
                    client.KlassifizierungsDetailsFirma = client.Klassifizierungattribute.SingleOrDefault(k => k.Name == "ZA-Firma");

                    // Kundennummer
                    client.KlassifizierungsDetailsKundennummer = client.Klassifizierungattribute.SingleOrDefault(k => k.Name == "ZA-KundenNr.");

                    // Ansprechpartner
                    client.KlassifizierungsDetailsAnsprechpartner = client.Klassifizierungattribute.SingleOrDefault(k => k.Name == "ZA-Name");

                    // Rechnungsnummer
                    client.KlassifizierungsDetailsRechnungsnummer = client.Klassifizierungattribute.SingleOrDefault(k => k.Name == "ZA-RechnungsNr.");

                    // Runs after the attribute lookups and before roles and document types are
                    // read.
                    await client.ErzeugeGgfDMSstruktur();

                    // Für den angemeldeten User müssen die entsprechenden DMS-Rollen in Zephir zugewiesen sein.
                    await client.RollenZuweisen();

                    // DokTypen üssen in Zephir gesetzt sein, das wird beim Anmelden im DMS festgelegt.
                    client.DokTypen = await client.GetDokumentTypenAsync();

                    // Falls es den Status Zephir nicht gibt, halt die Standard-ID nehmen.
                    var zephirStatus = (await client.GetDokumentStatiAsync()).SingleOrDefault(s => s.Name.Equals("Zephir", System.StringComparison.OrdinalIgnoreCase));
                    // SingleOrDefault throws if two statuses are named Zephir in any letter case.
                    if (zephirStatus != null)
                    {
                        client.ZephirstatusID = zephirStatus.ID;
                    }
                    else
                    {
                        // Falls back to status ID 1 when no status of that name exists.
                        client.ZephirstatusID = 1;
                    }
                }
                else
                {
                    // Without a licence, with another DMS system, or with DMS switched off, no
                    // client is kept.
                    DmsClient = null;
                }
            }
            catch (Exception)
            {
                DmsClient = null;
                throw;
            }
        }
        #endregion
    }
}
