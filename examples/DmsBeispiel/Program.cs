// Beispiel: macht den Teil des ERP-Hosts - Verbindung, Benutzer, VerweisManager - und zeigt die Aufgaben der DMS-Logik:
// DmsManager.Init, die Migration der Dokumentenpfade und die Vorschau einer .dwg-Datei.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DatabaseLibrary;
using Daten.Basis.Dms;
using Logik.Basis.Dms;
using Logik.Basis.Dms.ecoDMS;
using Logik.Basis.Dms.Migration;
using Logik.Basis.Dms.PreviewRenderer;
using WindowsControlLibrary.Benutzerverwaltung;
using WindowsControlLibrary.HelperForms;
using WindowsControlLibrary.Interfaces;

namespace DmsBeispiel
{
    internal class KonsolenVerweisManager : Logik.Basis.Dms.VerweisManager
    {
        /// <summary>
        /// Eine Konsole hat keinen Dialog: alle Dokumente gelten als gewählt.
        /// </summary>
        public override List<IEcoDmsDokument> ShowDmsDokumentAuswahlDialog(EcoDmsClient DMSClient, IEnumerable<IEcoDmsDokument> Doks, DmsOrdnerEnum Ordner, bool Belegaufruf = true) => Doks.ToList();
    }

    /// <summary>
    /// A console progress sink that returns itself both as the increment handle and as the
    /// disposable for indefinite steps. Every call only prints text, indented more deeply per
    /// level, and Dispose has nothing to release.
    /// </summary>
    internal class KonsolenFortschritt : IProgressDialog, IProgressIncrement
    {
        /// <summary>
        /// Only Text is printed here. The count, title and start value are ignored.
        /// </summary>
        public IProgressIncrement UseIncrement(int Anzahl, string Titel, string Text, int Start)
        {
            Console.WriteLine(Text);
            return this;
        }

        public void BeginIncrement(string Text) => Console.WriteLine("  " + Text);

        public IDisposable UseIndefinit(string Text)
        {
            Console.WriteLine("    " + Text);
            return this;
        }

        public void Dispose()
        {
        }
    }

    internal static class Program
    {
        private static async Task Main(string[] args)
        {
            // The connection string comes from the environment variable DMS_DB and falls back to a
            // local default when the variable is unset.
            var verbindung = new DbConnection(Environment.GetEnvironmentVariable("DMS_DB") ?? "Server=127.0.0.1;Database=dms;User ID=dms;Password=dms");
            // The session connection, the current user and the VerweisManager instance are host
            // state that the DMS code reads through static properties. That is why all three are
            // set before the first DMS call.
            DbConnection.Standard = verbindung;
            User.Current = new User { ProfileID = 1 };
            Daten.Basis.Dms.VerweisManager.Instanz = new KonsolenVerweisManager();

            // Init is awaited first because the three status lines report what it left behind.
            await DmsManager.Instanz.Init();
            Console.WriteLine("ecoDMS eingestellt: " + Logik.Basis.Dms.VerweisManager.Instanz.EcoDMSEingestellt);
            Console.WriteLine("ecoDMS-Client aktiv: " + DmsManager.EcoDmsClientAktiv);
            Console.WriteLine("ecoDMS-Client nicht verfügbar: " + DmsManager.EcoDmsClientNichtVerfügbar);

            // The migration works through the manager's ecoDMS client on the same connection
            // opened above, and it reports its progress steps to the console.
            await new EcoDmsMigrator(DmsManager.Instanz.GetClient<EcoDmsClient>(), verbindung, false).MigriereDokumentenpfade(new KonsolenFortschritt());

            if (args.Length > 0)
            {
                // RenderPreview gives null when the file carries no preview.
                Bitmap vorschau = new AutoCadPreviewRenderer().RenderPreview(args[0]);
                if (vorschau == null)
                {
                    Console.WriteLine("Keine Vorschau in " + args[0]);
                    return;
                }
                // The picture is written next to the drawing, for example C:\plan\a.dwg becomes
                // C:\plan\a.png.
                string png = Path.ChangeExtension(args[0], ".png");
                vorschau.Save(png, ImageFormat.Png);
                Console.WriteLine($"Vorschau {vorschau.Width} x {vorschau.Height} gespeichert: {png}");
            }
        }
    }
}
