using System.Linq;
using System.Threading.Tasks;
using Daten.Basis.Dms.ecoDms.DTOs;
using Daten.Basis.Dms.ecoDMS.Ordner;
using WindowsControlLibrary.Belege;

namespace Logik.Basis.Dms.ecoDMS
{
    /// <summary>
    /// Übersetzt zwischen den Arten des ERP und denen des ecoDMS.
    /// </summary>
    public class EcoDmsIdTranslator
    {
        private readonly EcoDmsClient client;

        public EcoDmsIdTranslator(EcoDmsClient Client)
        {
            client = Client;
        }

        /// <summary>
        /// Die Dokumentart des ecoDMS, die wie der DMS-Ordner heißt; null, wenn es keine gibt.
        /// </summary>
        public async Task<EcoDmsDokumentTyp> ÜbersetzeZuEcoDmsDokumentArt(EcoDmsOrdner Ordner, BelegTyp Typ)
        {
            if (client.DokTypen == null)
            {
                client.DokTypen = await client.GetDokumentTypenAsync();
            }
            EcoDmsDokumentTyp dokumentTyp = client.DokTypen.FirstOrDefault(t => t.Name == Ordner.DMSOrdner.Bezeichnung);
            if (dokumentTyp != null)
            {
                dokumentTyp.DokArtIDZephir = (int)Typ;
            }
            return dokumentTyp;
        }
    }
}
