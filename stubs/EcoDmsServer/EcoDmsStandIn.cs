// Stand-in for the ecoDMS server: an HttpListener on 127.0.0.1 that answers the calls of the ecoDMS REST API that
// EcoDmsClient makes (shared/ecodms-api.md), keeping archive, folders, documents and classifications in memory.
// Its set-up is what an administrator does on a real server: the ZA-… attributes, document types, statuses, roles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EcoDmsServer
{
    public class EcoDmsStandIn : IDisposable
    {
        private class Dokument
        {
            public byte[] Inhalt;
            public bool ImPapierkorb;
            public Dictionary<string, string> Attribute;
            public List<string> EditRoles = new List<string>();
            public List<string> ReadRoles = new List<string>();
        }

        private static readonly string[] Standardschlüssel = { "docart", "docid", "defdate", "changeid", "revision", "rechte", "folder", "cdate", "bemerkung", "ctimestamp", "mainfolder", "status" };

        private readonly HttpListener listener = new HttpListener();
        private readonly string benutzer;
        private readonly string passwort;
        private readonly List<JObject> ordner = new List<JObject>();
        /// <summary>
        /// Documents are kept only in this dictionary, so they are lost when the process ends,
        /// unlike a real ecoDMS server, which stores them in its archive.
        /// </summary>
        private readonly Dictionary<int, Dokument> dokumente = new Dictionary<int, Dokument>();

        /// <summary>
        /// Die eigenen Klassifizierungsattribute: Schlüssel -> Anzeigename.
        /// </summary>
        public Dictionary<string, string> Attribute { get; } = new[]
        {
            "ZA-Belegdatum", "ZA-BelegNr.", "ZA-Datensatznummer", "ZA-ERechnung", "ZA-FolgeDmsID", "ZA-Hauptbeleg",
            "ZA-GültigAb", "ZA-GültigBis", "ZA-Firma", "ZA-KundenNr.", "ZA-Name", "ZA-RechnungsNr.",
        }.Select((name, i) => (name, i)).ToDictionary(a => "dyn_0_" + a.i, a => a.name);

        /// <summary>
        /// Die Dokumentarten: ID -> Name, benannt wie die DMS-Ordner.
        /// </summary>
        public Dictionary<int, string> Typen { get; } = new Dictionary<int, string>
        {
            [1] = "Kunden", [2] = "Lieferanten", [3] = "Verträge", [4] = "Maschinen", [5] = "Werkzeuge", [6] = "Sonstiges",
        };

        private readonly Dictionary<int, string> stati = new Dictionary<int, string> { [1] = "ToDo", [2] = "Resubmission", [3] = "Done", [4] = "Zephir" };

        private readonly List<string> rollen = new List<string> { "ecoSIMSADMIN", "Buchhaltung" };

        public EcoDmsStandIn(int Port, string Benutzer, string Passwort)
        {
            this.Port = Port == 0 ? FreierPort() : Port;
            benutzer = Benutzer;
            passwort = Passwort;
            listener.Prefixes.Add($"http://127.0.0.1:{this.Port}/api/");
        }

        public int Port { get; }

        private static int FreierPort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext kontext;
                    try
                    {
                        kontext = await listener.GetContextAsync();
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                        return;
                    }
                    _ = Task.Run(() => Beantworte(kontext));
                }
            });
        }

        public void Dispose()
        {
            listener.Close();
        }

        public static void Main(string[] args)
        {
            var server = new EcoDmsStandIn(args.Length > 0 ? int.Parse(args[0]) : 8180, args.Length > 1 ? args[1] : "ecodms", args.Length > 2 ? args[2] : "ecodms");
            server.Start();
            Console.WriteLine($"ecoDMS-Stand-in auf http://127.0.0.1:{server.Port}/api/");
            Thread.Sleep(Timeout.Infinite);
        }

        private class Antwort : Exception
        {
            public Antwort(int Status) : base(Status.ToString())
            {
                this.Status = Status;
            }

            public int Status { get; }
        }

        private void Beantworte(HttpListenerContext Kontext)
        {
            int status = 200;
            string text;
            try
            {
                string pfad = Kontext.Request.Url.AbsolutePath.Substring("/api/".Length);
                byte[] körper;
                using (var puffer = new MemoryStream())
                {
                    Kontext.Request.InputStream.CopyTo(puffer);
                    körper = puffer.ToArray();
                }
                if (pfad != "archives" && !Angemeldet(Kontext.Request.Headers["Authorization"]))
                {
                    throw new Antwort(401);
                }
                lock (dokumente)
                {
                    JToken antwort = Verarbeite(Kontext.Request.HttpMethod + " " + pfad, Kontext.Request.ContentType, körper, ref status);
                    text = antwort.ToString(Formatting.None);
                }
            }
            catch (Antwort a)
            {
                status = a.Status;
                text = "";
            }
            catch (Exception)
            {
                status = 404;
                text = "";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            Kontext.Response.StatusCode = status;
            Kontext.Response.ContentType = "application/json; charset=utf-8";
            Kontext.Response.OutputStream.Write(bytes, 0, bytes.Length);
            Kontext.Response.Close();
        }

        private bool Angemeldet(string Kopf)
        {
            if (Kopf == null || !Kopf.StartsWith("Basic "))
            {
                return false;
            }
            return Encoding.UTF8.GetString(Convert.FromBase64String(Kopf.Substring(6))) == benutzer + ":" + passwort;
        }

        private JToken Verarbeite(string Aufruf, string Inhaltstyp, byte[] Körper, ref int Status)
        {
            string[] teile = Aufruf.Split(' ', '/');
            switch (teile[0] + " " + teile[1])
            {
                case "GET archives":
                    return new JObject { ["1"] = "Standard" };
                case "GET connect":
                    return teile[2] == "1" ? new JValue("Verbunden mit Archiv 1") : throw new Antwort(404);
                case "GET classifyAttributes" when teile.Length == 3 && teile[2] == "detailInformation":
                    return new JObject(Standardschlüssel.Select(s => (Schlüssel: s, Name: s)).Concat(Attribute.Select(a => (Schlüssel: a.Key, Name: a.Value)))
                        .Select(a => new JProperty(a.Schlüssel, new JObject
                        {
                            ["fieldID"] = a.Schlüssel, ["fieldName"] = a.Name, ["fieldValue"] = null, ["fieldType"] = "text", ["classificationContent"] = null,
                        })));
                case "GET types":
                    return new JArray(Typen.Select(t => new JObject { ["id"] = t.Key, ["name"] = t.Value, ["frist"] = new JObject() }));
                case "GET status":
                    return new JArray(stati.Select(s => new JObject { ["id"] = s.Key, ["name"] = s.Value }));
                case "GET userRoles":
                    return new JArray(rollen);
                case "GET folders":
                    return new JArray(ordner);
                case "POST createFolder":
                    return NeuerOrdner(JObject.Parse(Encoding.UTF8.GetString(Körper)));
                case "POST uploadFile":
                    Status = 201;
                    return Hochladen(Inhaltstyp, Körper);
                case "GET documentInfo":
                    return new JArray(Info(int.Parse(teile[2]), Gefunden(int.Parse(teile[2]))));
                case "POST classifyDocument":
                    return Klassifiziere(JObject.Parse(Encoding.UTF8.GetString(Körper)));
                case "POST searchDocuments":
                    return Suche(JArray.Parse(Encoding.UTF8.GetString(Körper)));
                case "GET document" when teile.Length == 4 && teile[3] == "moveToTrash":
                    Gefunden(int.Parse(teile[2])).ImPapierkorb = true;
                    return new JValue(true);
                default:
                    throw new Antwort(404);
            }
        }

        private Dokument Gefunden(int DocId) => dokumente.TryGetValue(DocId, out Dokument dokument) ? dokument : throw new Antwort(404);

        private JToken NeuerOrdner(JObject Angaben)
        {
            string name = (string)Angaben["foldername"] ?? throw new Antwort(404);
            string oId = (ordner.Count + 1).ToString();
            ordner.Add(new JObject
            {
                ["oId"] = oId, ["foldername"] = name, ["mainFolder"] = (bool?)Angaben["mainFolder"] ?? false,
                ["externalKey"] = (string)Angaben["externalKey"] ?? "", ["buzzwords"] = (string)Angaben["buzzwords"] ?? "",
                ["active"] = true, ["dataString"] = "",
            });
            return new JValue(int.Parse(oId));
        }

        /// <summary>
        /// Liest den Teil "file" aus multipart/form-data; eine leere Datei wird abgelehnt.
        /// </summary>
        private JToken Hochladen(string Inhaltstyp, byte[] Körper)
        {
            string grenze = "--" + Inhaltstyp.Split(';').Select(t => t.Trim()).Single(t => t.StartsWith("boundary=")).Substring(9).Trim('"');
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(Körper);
            string teil = text.Split(new[] { grenze }, StringSplitOptions.None)
                              .First(t => t.IndexOf("\r\n\r\n") > 0 && Regex.IsMatch(t.Substring(0, t.IndexOf("\r\n\r\n")), "name=\"?file\"?(;|\r|$)"));
            int anfang = teil.IndexOf("\r\n\r\n") + 4;
            byte[] inhalt = Encoding.GetEncoding("ISO-8859-1").GetBytes(teil.Substring(anfang, teil.Length - anfang - 2));
            if (inhalt.Length == 0)
            {
                throw new Antwort(404);
            }
            int docId = dokumente.Count + 1;
            DateTime jetzt = DateTime.Now;
            dokumente[docId] = new Dokument
            {
                Inhalt = inhalt,
                Attribute = Standardschlüssel.ToDictionary(s => s, s => ""),
                EditRoles = { rollen[0] },
            };
            var attribute = dokumente[docId].Attribute;
            attribute["docid"] = docId + "#" + docId;
            attribute["revision"] = "1.0";
            attribute["cdate"] = jetzt.ToString("yyyy-MM-dd");
            attribute["ctimestamp"] = jetzt.ToString("yyyy-MM-dd HH:mm:ss");
            attribute["changeid"] = benutzer;
            attribute["rechte"] = "W";
            attribute["status"] = "1";
            attribute["docart"] = "0";
            return new JValue(docId);
        }

        private static JObject Info(int DocId, Dokument Dokument) => new JObject
        {
            ["docId"] = DocId, ["clDocId"] = DocId, ["archiveName"] = "Standard",
            ["classifyAttributes"] = JObject.FromObject(Dokument.Attribute),
            ["editRoles"] = new JArray(Dokument.EditRoles), ["readRoles"] = new JArray(Dokument.ReadRoles),
        };

        /// <summary>
        /// Prüft Schlüssel, Werte, Revision und Rollen, speichert die Klassifizierung und erhöht die Revision.
        /// </summary>
        private JToken Klassifiziere(JObject Angaben)
        {
            int docId = (int)Angaben["docId"];
            Dokument dokument = Gefunden(docId);
            var werte = (JObject)Angaben["classifyAttributes"];
            List<string> edit = Angaben["editRoles"]?.ToObject<List<string>>() ?? new List<string>();
            List<string> read = Angaben["readRoles"]?.ToObject<List<string>>() ?? new List<string>();
            bool gültig = (int)Angaben["clDocId"] == docId
                          && werte.Properties().All(w => (Standardschlüssel.Contains(w.Name) || Attribute.ContainsKey(w.Name)) && w.Value.Type == JTokenType.String)
                          && (string)werte["revision"] == dokument.Attribute["revision"]
                          && edit.Concat(read).All(rollen.Contains) && !edit.Intersect(read).Any();
            if (!gültig)
            {
                throw new Antwort(404);
            }
            foreach (JProperty wert in werte.Properties())
            {
                dokument.Attribute[wert.Name] = (string)wert.Value;
            }
            string revision = dokument.Attribute["revision"];
            int punkt = revision.LastIndexOf('.');
            dokument.Attribute["revision"] = revision.Substring(0, punkt + 1) + (int.Parse(revision.Substring(punkt + 1)) + 1);
            if (dokument.Attribute["cdate"] == "")
            {
                dokument.Attribute["cdate"] = DateTime.Now.ToString("yyyy-MM-dd");
            }
            dokument.Attribute["ctimestamp"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            dokument.Attribute["changeid"] = benutzer;
            dokument.Attribute["mainfolder"] = dokument.Attribute["folder"].Split('.')[0];
            dokument.EditRoles = edit;
            dokument.ReadRoles = read;
            return new JValue(docId);
        }

        /// <summary>
        /// Und-verknüpfte Filter mit = und !=; folder schließt die Unterordner ein. Neueste zuerst, höchstens 100.
        /// </summary>
        private JToken Suche(JArray Filter)
        {
            IEnumerable<KeyValuePair<int, Dokument>> treffer = dokumente.Where(d => !d.Value.ImPapierkorb);
            foreach (JToken filter in Filter)
            {
                string schlüssel = (string)filter["classifyAttribut"];
                string wert = (string)filter["searchValue"];
                string op = (string)filter["searchOperator"];
                if (op != "=" && op != "!=")
                {
                    throw new Antwort(404);
                }
                Func<string, bool> passt = schlüssel == "folder"
                    ? (v => v == wert || v.StartsWith(wert + "."))
                    : (Func<string, bool>)(v => v == wert);
                string spalte = schlüssel == "folderonly" ? "folder" : schlüssel;
                treffer = treffer.Where(d => d.Value.Attribute.TryGetValue(spalte, out string v) && passt(v) == (op == "=")).ToList();
            }
            return new JArray(treffer.OrderByDescending(d => d.Key).Take(100).Select(d => Info(d.Key, d.Value)));
        }
    }
}
