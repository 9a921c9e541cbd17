using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace Logik.Web.REST
{
    /// <summary>
    /// Ein HttpClient je Name, der Cookies (etwa die Sitzung des ecoDMS) behält.
    /// </summary>
    public static class HttpClientProvider
    {
        private static readonly Dictionary<string, HttpClient> clients = new Dictionary<string, HttpClient>();

        /// <summary>
        /// Gibt den Client dieses Namens zurück; mit einer anderen Basisadresse wird ein neuer angelegt.
        /// </summary>
        public static HttpClient GetNamedClient(string Name, string BasisAdresse)
        {
            var adresse = new Uri(BasisAdresse);
            lock (clients)
            {
                if (!clients.TryGetValue(Name, out HttpClient client) || client.BaseAddress != adresse)
                {
                    client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), UseCookies = true }) { BaseAddress = adresse };
                    clients[Name] = client;
                }
                return client;
            }
        }
    }
}
