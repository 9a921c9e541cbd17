/*
 * Abstract base for document-management clients, extending ApiBaseClient with a protected REST
 * request cache that subclasses share. Subclasses implement TesteVerbindungAsync, which DmsManager
 * awaits before it assigns the client.
 */
using System.IO.Abstractions;
using System.Net.Http;
using System.Threading.Tasks;
using Daten;
using Daten.Basis.Dms;
using Daten.Basis.Dms.ecoDms.DTOs;
using Logik.Web.REST;
using Newtonsoft.Json.Linq;

namespace Logik.Basis.Dms
{
    public abstract class DmsBaseClient : ApiBaseClient
    {
        #region Attribute
        protected readonly RestRequestCache anfrageCache;
        #endregion

        #region Konstruktoren + Destruktor
        public DmsBaseClient(HttpClient Client, IFileSystem DateiSystem = null)
            : base(Client, DateiSystem)
        {
            anfrageCache = new RestRequestCache(5);
        }

        /// <summary>
        /// Runs at finalization only, so cached requests stay until the garbage collector collects
        /// the client.
        /// </summary>
        ~DmsBaseClient()
        {
            anfrageCache.ClearAll();
        }
        #endregion

        #region Properties
        public RestRequestCache Cache => anfrageCache;
        #endregion

        public abstract Task TesteVerbindungAsync();
    }
}
