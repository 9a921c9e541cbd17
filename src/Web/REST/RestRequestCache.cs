using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Logik.Web.REST
{
    /// <summary>
    /// Hält Antworten auf GET-Anfragen für eine Anzahl Minuten vor. Darf aus dem Finalizer-Thread geleert werden.
    /// </summary>
    public class RestRequestCache
    {
        private readonly TimeSpan gültigkeit;
        private readonly ConcurrentDictionary<string, (DateTime GültigBis, object Wert)> einträge = new ConcurrentDictionary<string, (DateTime, object)>();

        public RestRequestCache(int Minuten)
        {
            gültigkeit = TimeSpan.FromMinutes(Minuten);
        }

        /// <summary>
        /// Gibt die vorgehaltene Antwort zurück oder lädt sie und hält sie vor.
        /// </summary>
        public async Task<T> HoleAsync<T>(string Schlüssel, Func<Task<T>> Laden)
        {
            if (einträge.TryGetValue(Schlüssel, out var eintrag) && eintrag.GültigBis > DateTime.UtcNow)
            {
                return (T)eintrag.Wert;
            }
            T wert = await Laden().ConfigureAwait(false);
            einträge[Schlüssel] = (DateTime.UtcNow + gültigkeit, wert);
            return wert;
        }

        public void ClearAll() => einträge.Clear();
    }
}
