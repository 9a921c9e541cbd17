/*
 * Application-level reference manager that exposes the base singleton under this type and adds a
 * dialog for choosing ecoDMS documents.
 */
using System.Collections.Generic;
using Daten;
using Daten.Basis.Dms;
using WindowsControlLibrary.Base;
using WindowsControlLibrary.Interfaces;

namespace Logik.Basis.Dms
{
    public abstract class VerweisManager : Daten.Basis.Dms.VerweisManager
    {
        public new static VerweisManager Instanz => (VerweisManager)Daten.Basis.Dms.VerweisManager.Instanz;

        /// <summary>
        /// Reads DmsManager's configuration, so DmsManager.Init must have set DmsKonfig first.
        /// </summary>
        public override bool EcoDMSEingestellt => DmsManager.Instanz.DmsKonfig.DmsSystem == DmsSystem.EcoDMS;

        public abstract List<IEcoDmsDokument> ShowDmsDokumentAuswahlDialog(ecoDMS.EcoDmsClient DMSClient, IEnumerable<IEcoDmsDokument> Doks, DmsOrdnerEnum Ordner, bool Belegaufruf = true);
    }
}
