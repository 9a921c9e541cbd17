using System;
using System.IO.Abstractions;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Logik.Web.REST
{
    /// <summary>
    /// Basis der REST-Clients: sendet Anfragen über den gegebenen HttpClient und liest JSON-Antworten.
    /// </summary>
    public abstract class ApiBaseClient
    {
        protected readonly HttpClient Client;

        /// <summary>
        /// Das Dateisystem, aus dem hochzuladende Dateien gelesen werden.
        /// </summary>
        protected readonly IFileSystem DateiSystem;

        protected ApiBaseClient(HttpClient Client, IFileSystem DateiSystem = null)
        {
            this.Client = Client;
            this.DateiSystem = DateiSystem ?? new FileSystem();
        }

        /// <summary>
        /// Ergänzt jede Anfrage vor dem Senden, etwa um die Anmeldung.
        /// </summary>
        protected virtual void Vorbereiten(HttpRequestMessage Anfrage)
        {
        }

        /// <summary>
        /// Sendet die Anfrage und gibt den Text der Antwort zurück; ein Status, der kein Erfolg ist, wirft.
        /// </summary>
        protected async Task<string> SendeAsync(HttpMethod Methode, string Adresse, HttpContent Inhalt = null)
        {
            using (var anfrage = new HttpRequestMessage(Methode, Adresse) { Content = Inhalt })
            {
                Vorbereiten(anfrage);
                using (HttpResponseMessage antwort = await Client.SendAsync(anfrage).ConfigureAwait(false))
                {
                    if (!antwort.IsSuccessStatusCode)
                    {
                        throw new HttpRequestException($"{(int)antwort.StatusCode} {antwort.StatusCode}: {Methode} {new Uri(Client.BaseAddress, Adresse)}");
                    }
                    return await antwort.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
        }

        protected async Task<JToken> GetJsonAsync(string Adresse) => JToken.Parse(await SendeAsync(HttpMethod.Get, Adresse).ConfigureAwait(false));

        protected async Task<JToken> PostJsonAsync(string Adresse, JToken Inhalt)
        {
            var json = new StringContent(Inhalt.ToString(Formatting.None), Encoding.UTF8, "application/json");
            return JToken.Parse(await SendeAsync(HttpMethod.Post, Adresse, json).ConfigureAwait(false));
        }
    }
}
