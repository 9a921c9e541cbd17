/*
 * Talks to the ecoDMS REST API through the send helpers of ApiBaseClient, with every request
 * getting Basic authentication and a JSON Accept header in Vorbereiten. The attribute, type,
 * status and folder lists go through anfrageCache, and creating a folder clears that cache so the
 * next folder read sees the new folder. ErzeugeGgfDMSstruktur links each DmsOrdnerEnum to an
 * ecoDMS main folder and stores the link with EcoDmsOrdner.Speichern. For documents, the ID from
 * UploadDokumentAsync comes first, KlassifiziereDokumentAsync then stores a new clDocId in the
 * info object, and search, info and trash calls cover the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Daten.Basis.Dms;
using Daten.Basis.Dms.ecoDms.DTOs;
using Daten.Basis.Dms.ecoDMS.Ordner;
using Daten.Basis.DMS.ecoDMS.EcoDmsNamen;
using Newtonsoft.Json.Linq;
using WindowsControlLibrary.Misc;

namespace Logik.Basis.Dms.ecoDMS
{
    /// <summary>
    /// Client für die REST-Schnittstelle des ecoDMS.
    /// </summary>
    public class EcoDmsClient : DmsBaseClient
    {
        /// <summary>
        /// The header is built once in the constructor and then reused for every request.
        /// </summary>
        private readonly AuthenticationHeaderValue anmeldung;

        public EcoDmsClient(HttpClient Client, string Benutzer, string Passwort)
            : base(Client)
        {
            // The Basic value is Base64 of the UTF-8 text "Benutzer:Passwort", for example user
            // "a" with password "b" gives "YTpi".
            anmeldung = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(Benutzer + ":" + Passwort)));
        }

        #region Properties
        public EcoDmsClassificationDetails[] Klassifizierungattribute { get; set; }
        public EcoDmsClassificationDetails KlassifizierungsDetailsBelegdatum { get; set; }
        public EcoDmsClassificationDetails KlassifizierungsDetailsBelegnummer { get; set; }
        public EcoDmsClassificationDetails KlassifizierungsDetailsDatensatzNummer { get; set; }
        public EcoDmsClassificationDetails KlassifizierungsDetailsERechnung { get; set; }
        public EcoDmsClassificationDetails KlassifizierungsDetailsFolgeDmsID { get; set; }
        public EcoDmsClassificationDetails KlassifizierungsDetailsHauptbelegNr { get; set; }
        public EcoDmsClassificationDetails KlassifizierungsDetailsGültigAb { get; set; }
        public EcoDmsClassificationDetails KlassifizierungsDetailsGültigBis { get; set; }
        public EcoDmsClassificationDetails KlassifizierungsDetailsFirma { get; set; }
        public EcoDmsClassificationDetails KlassifizierungsDetailsKundennummer { get; set; }
        public EcoDmsClassificationDetails KlassifizierungsDetailsAnsprechpartner { get; set; }
        public EcoDmsClassificationDetails KlassifizierungsDetailsRechnungsnummer { get; set; }
        /// <summary>
        /// EcoDmsIdTranslator fills this list lazily on first use, so it stays null until then.
        /// </summary>
        public List<EcoDmsDokumentTyp> DokTypen { get; set; }
        public int ZephirstatusID { get; set; }
        #endregion

        /// <summary>
        /// SendeAsync creates a new request message for each call, so adding the Accept header here
        /// never piles up duplicates. Authorization is simply assigned.
        /// </summary>
        protected override void Vorbereiten(HttpRequestMessage Anfrage)
        {
            Anfrage.Headers.Authorization = anmeldung;
            Anfrage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        /// <summary>
        /// GET über den Anfrage-Cache, für die Listen, die sich selten ändern.
        /// </summary>
        private Task<JToken> GetVorgehaltenAsync(string Adresse) => anfrageCache.HoleAsync(Adresse, () => GetJsonAsync(Adresse));

        /// <summary>
        /// Meldet sich am ersten Archiv an; eine Ablehnung wirft.
        /// </summary>
        public override async Task TesteVerbindungAsync()
        {
            // The archives answer is a JSON object whose property names are the archive IDs. An
            // empty object makes First throw, and an answer that is not an object makes the cast
            // throw.
            var archive = (JObject)await GetJsonAsync("archives");
            // The body is ignored; a refused connection shows up as the HttpRequestException that
            // SendeAsync throws for a status that is not a success.
            await SendeAsync(HttpMethod.Get, "connect/" + archive.Properties().First().Name);
        }

        public async Task<EcoDmsClassificationDetails[]> GetDetailierteKlassifizierteAttributeAsync()
        {
            // The answer is an object with one property per attribute, and each value carries
            // fieldID and fieldName.
            var attribute = (JObject)await GetVorgehaltenAsync("classifyAttributes/detailInformation");
            return attribute.Properties().Select(a => new EcoDmsClassificationDetails { ID = (string)a.Value["fieldID"], Name = (string)a.Value["fieldName"] }).ToArray();
        }

        public async Task<List<EcoDmsDokumentTyp>> GetDokumentTypenAsync()
        {
            return (await GetVorgehaltenAsync("types")).Select(t => new EcoDmsDokumentTyp { ID = (int)t["id"], Name = (string)t["name"] }).ToList();
        }

        public async Task<List<EcoDmsStatus>> GetDokumentStatiAsync()
        {
            return (await GetVorgehaltenAsync("status")).Select(s => new EcoDmsStatus { ID = (int)s["id"], Name = (string)s["name"] }).ToList();
        }

        private async Task<List<EcoDmsOrdnerInfo>> GetHauptordnerAsync()
        {
            // Only entries whose mainFolder is true are kept. Because the list comes from the
            // cache, repeated calls inside its lifetime do not reach the server.
            return (await GetVorgehaltenAsync("folders")).Where(o => (bool)o["mainFolder"])
                                                         .Select(o => new EcoDmsOrdnerInfo { ID = (string)o["oId"], Name = (string)o["foldername"] })
                                                         .ToList();
        }

        /// <summary>
        /// Sorgt dafür, dass jeder DMS-Ordner einen bestehenden Hauptordner im ecoDMS nennt: den gleichnamigen oder einen neuen.
        /// </summary>
        public async Task ErzeugeGgfDMSstruktur()
        {
            foreach (DmsOrdnerEnum dmsOrdner in EnumWrapper.GetValues<DmsOrdnerEnum>())
            {
                EcoDmsOrdner ordner = dmsOrdner.LadeDmsOrdnerDatenbank();
                // The main folders are read again on each pass so that a folder created in an
                // earlier pass counts after the cache has been cleared.
                List<EcoDmsOrdnerInfo> hauptordner = await GetHauptordnerAsync();
                // When the stored ID still names an existing main folder, this DMS folder is
                // already linked and needs nothing more.
                if (ordner != null && hauptordner.Any(o => o.ID == ordner.EcoOrdnerID))
                {
                    continue;
                }
                // An existing main folder with the same name is reused before a new one is
                // created. For example, Bezeichnung "Kunden" and an ecoDMS main folder "Kunden"
                // give that folder's oId.
                string oId = hauptordner.FirstOrDefault(o => o.Name == dmsOrdner.Bezeichnung)?.ID;
                if (oId == null)
                {
                    // createFolder answers with the new folder ID as a bare JSON value.
                    oId = (string)await PostJsonAsync("createFolder", new JObject { ["foldername"] = dmsOrdner.Bezeichnung, ["mainFolder"] = true });
                    // Without clearing the cache, later folder reads would keep the old list until
                    // it expires and would not find the new folder.
                    anfrageCache.ClearAll();
                }
                // When no row exists, a new one is built for this DMS folder, and Speichern then
                // stores it with the ID that was found or created.
                ordner = ordner ?? new EcoDmsOrdner { Name = dmsOrdner.Bezeichnung, DMSOrdner = dmsOrdner };
                ordner.EcoOrdnerID = oId;
                ordner.Speichern();
            }
        }

        /// <summary>
        /// Übernimmt die Rollen des angemeldeten Benutzers als Rollen des ERP und als Leserollen jedes DMS-Ordners.
        /// </summary>
        public async Task RollenZuweisen()
        {
            // userRoles is a JSON array of the role names of the logged-in user.
            List<string> rollen = (await GetJsonAsync("userRoles")).Values<string>().ToList();
            // The shared list is emptied and refilled in place rather than replaced.
            DmsManager.Instanz.CustomRollen.Clear();
            DmsManager.Instanz.CustomRollen.AddRange(rollen.Select(r => new CustomRollen { Name = r }));
            foreach (DmsOrdnerEnum dmsOrdner in EnumWrapper.GetValues<DmsOrdnerEnum>())
            {
                // Each folder gets its own copy, so changing one folder's roles leaves the others
                // untouched.
                dmsOrdner.Rollen = new List<string>(rollen);
            }
        }

        /// <summary>
        /// All five fields must be present in the document JSON, because a missing one makes its
        /// conversion throw.
        /// </summary>
        private static EcoDmsDokumentInfo ZuDokumentInfo(JToken Dokument) => new EcoDmsDokumentInfo
        {
            ID = (int)Dokument["docId"],
            ClassifyDocID = (int)Dokument["clDocId"],
            KlassifizierungsWerte = Dokument["classifyAttributes"].ToObject<Dictionary<string, object>>(),
            EditRoles = Dokument["editRoles"].ToObject<List<string>>(),
            ReadRoles = Dokument["readRoles"].ToObject<List<string>>(),
        };

        /// <summary>
        /// Die Dokumente im Ordner und seinen Unterordnern.
        /// </summary>
        public async Task<List<EcoDmsDokumentInfo>> SucheDokumentAsync(string OrdnerID)
        {
            // The search uses a single filter: the folder attribute equal to OrdnerID.
            var filter = new JArray(new JObject { ["classifyAttribut"] = "folder", ["searchValue"] = OrdnerID, ["searchOperator"] = "=" });
            return (await PostJsonAsync("searchDocuments", filter)).Select(ZuDokumentInfo).ToList();
        }

        /// <summary>
        /// Legt das Dokument in den Papierkorb.
        /// </summary>
        public async Task LöscheDokumentAsync(int DmsID, int ClDocID)
        {
            // moveToTrash answers with a JSON boolean. The address uses only ClDocID, while DmsID
            // appears only in the error message.
            if (!(bool)await GetJsonAsync($"document/{ClDocID}/moveToTrash"))
            {
                throw new InvalidOperationException($"Das Dokument {DmsID} ({ClDocID}) wurde nicht in den Papierkorb gelegt.");
            }
        }

        public async Task<EcoDmsOrdnerInfo> GetEcoDmsOrdner(EcoDmsOrdner Ordner)
        {
            // Gives null when the stored EcoOrdnerID is not among the current main folders.
            return (await GetHauptordnerAsync()).FirstOrDefault(o => o.ID == Ordner.EcoOrdnerID);
        }

        /// <summary>
        /// Lädt die Datei hoch; das Ergebnis trägt die neue Dokument-ID.
        /// </summary>
        public async Task<EcoDmsDokumentInfo> UploadDokumentAsync(string Pfad)
        {
            var inhalt = new MultipartFormDataContent();
            // The whole file is read into memory through DateiSystem and sent in the multipart
            // field "file" under its file name.
            inhalt.Add(new ByteArrayContent(DateiSystem.File.ReadAllBytes(Pfad)), "file", DateiSystem.Path.GetFileName(Pfad));
            // The answer body is the bare document number, so anything else makes int.Parse throw.
            // Only ID is set; ClassifyDocID stays 0 and the lists stay empty.
            return new EcoDmsDokumentInfo { ID = int.Parse(await SendeAsync(HttpMethod.Post, "uploadFile/false", inhalt)) };
        }

        public async Task<EcoDmsDokumentInfo> GetDokumentInfoAsync(int DmsID)
        {
            // documentInfo answers with an array and the first entry is used, so an empty array
            // makes First throw.
            return ZuDokumentInfo((await GetJsonAsync("documentInfo/" + DmsID)).First());
        }

        /// <summary>
        /// Speichert die Klassifizierung; alle Werte gehen als Text, Leserollen ohne die Bearbeitungsrollen.
        /// </summary>
        public async Task KlassifiziereDokumentAsync(EcoDmsDokumentInfo Dok)
        {
            var klassifizierung = new JObject
            {
                ["docId"] = Dok.ID,
                ["clDocId"] = Dok.ClassifyDocID,
                ["classifyAttributes"] = new JObject(Dok.KlassifizierungsWerte.Select(w => new JProperty(w.Key, w.Value?.ToString() ?? ""))),
                ["editRoles"] = new JArray(Dok.EditRoles),
                ["readRoles"] = new JArray(Dok.ReadRoles.Except(Dok.EditRoles)),
            };
            // The server answers with the new clDocId, which is written back so that later calls
            // address the current classification.
            Dok.ClassifyDocID = (int)await PostJsonAsync("classifyDocument", klassifizierung);
        }
    }
}
