// Stand-in for the maker's assembly WindowsControlLibrary: the few types of its namespaces that the DMS logic uses.
using System;
using System.Linq;
using System.Reflection;

namespace WindowsControlLibrary.Base
{
    public enum MessageType { Information, Warning, Error }

    public enum MessageOptions { Ok }
}

namespace WindowsControlLibrary.Benutzerverwaltung
{
    public class User
    {
        /// <summary>
        /// Der angemeldete Benutzer.
        /// </summary>
        public static User Current { get; set; }

        public int ProfileID { get; set; }
    }
}

namespace WindowsControlLibrary.Globalization
{
    public static class Sprachtools
    {
        /// <summary>
        /// Deutsch ist die Ausgangssprache: der Text kommt mit gefüllten Platzhaltern zurück.
        /// </summary>
        public static string Translate(string Text, params object[] Werte) => Werte.Length == 0 ? Text : string.Format(Text, Werte);
    }
}

namespace WindowsControlLibrary.HelperForms
{
    /// <summary>
    /// Ein Fortschrittsdialog; den gibt der Aufrufer mit.
    /// </summary>
    public interface IProgressDialog
    {
        IProgressIncrement UseIncrement(int Anzahl, string Titel, string Text, int Start);

        IDisposable UseIndefinit(string Text);
    }

    public interface IProgressIncrement : IDisposable
    {
        void BeginIncrement(string Text);
    }
}

namespace WindowsControlLibrary.Interfaces
{
    public interface IEcoDmsDokument
    {
    }
}

namespace WindowsControlLibrary.KategorienControls
{
    public class KategorieTyp
    {
        public static readonly KategorieTyp Maschinen = new KategorieTyp(1);
        public static readonly KategorieTyp Werkzeuge = new KategorieTyp(2);

        private KategorieTyp(int ID)
        {
            this.ID = ID;
        }

        public int ID { get; }
    }
}

namespace WindowsControlLibrary.Misc
{
    public static class EnumWrapper
    {
        /// <summary>
        /// Die öffentlichen statischen Felder vom Typ T.
        /// </summary>
        public static T[] GetValues<T>() => typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static)
                                                     .Where(f => f.FieldType == typeof(T))
                                                     .Select(f => (T)f.GetValue(null))
                                                     .ToArray();
    }

    public static class StringErweiterungen
    {
        /// <summary>
        /// Ersetzt nur das erste Vorkommen.
        /// </summary>
        public static string ErsetzeErstes(this string Text, string Alt, string Neu)
        {
            int stelle = Text.IndexOf(Alt, StringComparison.Ordinal);
            return stelle < 0 ? Text : Text.Substring(0, stelle) + Neu + Text.Substring(stelle + Alt.Length);
        }
    }
}

namespace WindowsControlLibrary.SpecialControls.Dokumentenverwaltung
{
    public static class DokDokument
    {
        /// <summary>
        /// Erhöht die Unterversion: "1.0" -> "1.1".
        /// </summary>
        public static string Revisionerhöhen(string Revision)
        {
            int punkt = Revision.LastIndexOf('.');
            return Revision.Substring(0, punkt + 1) + (int.Parse(Revision.Substring(punkt + 1)) + 1);
        }
    }
}

namespace WindowsControlLibrary.Belege
{
    public enum BelegTyp { Unbestimmt }
}
