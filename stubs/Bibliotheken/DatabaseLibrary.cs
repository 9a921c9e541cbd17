// Stand-in for the maker's assembly DatabaseLibrary: the ERP's database connection, here over MySqlConnector (MariaDB).
using System;
using System.Collections.Generic;
using MySqlConnector;

namespace DatabaseLibrary
{
    /// <summary>
    /// Eine Datenbankverbindung; Befehle laufen in der offenen Transaktion mit.
    /// </summary>
    public class DbConnection
    {
        internal readonly MySqlConnection Verbindung;
        internal MySqlTransaction OffeneTransaktion;

        public DbConnection(string Verbindungszeichenfolge)
        {
            Verbindung = new MySqlConnection(Verbindungszeichenfolge);
            Verbindung.Open();
        }

        /// <summary>
        /// Die Verbindung der Sitzung.
        /// </summary>
        public static DbConnection Standard { get; set; }

        private MySqlCommand Befehl(string Sql, MySqlParameter[] Parameter)
        {
            var befehl = new MySqlCommand(Sql, Verbindung, OffeneTransaktion);
            befehl.Parameters.AddRange(Parameter);
            return befehl;
        }

        /// <summary>
        /// Liest alle Zeilen auf einmal, damit während des Durchlaufens weitere Befehle laufen können.
        /// </summary>
        public DataReaderEx getResultReaderEx(string Sql, params MySqlParameter[] p)
        {
            var zeilen = new List<Dictionary<string, object>>();
            using (var befehl = Befehl(Sql, p))
            using (var reader = befehl.ExecuteReader())
            {
                while (reader.Read())
                {
                    var zeile = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        zeile[reader.GetName(i)] = reader.GetValue(i);
                    }
                    zeilen.Add(zeile);
                }
            }
            return new DataReaderEx(zeilen);
        }

        public List<object> getSingleColumn(string Sql)
        {
            var spalte = new List<object>();
            using (var befehl = Befehl(Sql, new MySqlParameter[0]))
            using (var reader = befehl.ExecuteReader())
            {
                while (reader.Read())
                {
                    spalte.Add(reader.GetValue(0));
                }
            }
            return spalte;
        }

        public int nonquery(string Sql, params MySqlParameter[] p)
        {
            using (var befehl = Befehl(Sql, p))
            {
                return befehl.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Die bereits gelesenen Zeilen einer Abfrage.
    /// </summary>
    public class DataReaderEx : IDisposable
    {
        private readonly List<Dictionary<string, object>> zeilen;
        private int position = -1;

        internal DataReaderEx(List<Dictionary<string, object>> Zeilen)
        {
            zeilen = Zeilen;
        }

        /// <summary>
        /// Die aktuelle Zeile, Spaltenname -> Wert.
        /// </summary>
        internal Dictionary<string, object> Zeile => zeilen[position];

        public bool Read() => ++position < zeilen.Count;

        public int GetInt32(string Spalte) => Convert.ToInt32(Zeile[Spalte]);

        public string GetString(string Spalte)
        {
            object wert = Zeile[Spalte];
            if (wert is DBNull)
            {
                throw new InvalidCastException("Die Spalte " + Spalte + " ist NULL.");
            }
            return Convert.ToString(wert);
        }

        public int GetNullsafeInt(string Spalte) => Zeile[Spalte] is DBNull ? 0 : GetInt32(Spalte);

        public string GetNullsafeString(string Spalte) => Zeile[Spalte] is DBNull ? "" : GetString(Spalte);

        public DateTime GetNullsafeDateTime(string Spalte, DateTime Standard) => Zeile[Spalte] is DBNull ? Standard : Convert.ToDateTime(Zeile[Spalte]);

        public void Dispose()
        {
        }
    }
}

namespace DatabaseLibrary.Base
{
    /// <summary>
    /// Eine Transaktion auf der Verbindung; Dispose schreibt sie fest, außer nach Rollback.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly DbConnection verbindung;
        private bool zurückgerollt;

        private Transaction(DbConnection Verbindung)
        {
            verbindung = Verbindung;
            verbindung.OffeneTransaktion = verbindung.Verbindung.BeginTransaction();
        }

        public static Transaction Wrap(DbConnection Verbindung) => new Transaction(Verbindung);

        public void Rollback()
        {
            verbindung.OffeneTransaktion.Rollback();
            zurückgerollt = true;
        }

        public void Dispose()
        {
            if (!zurückgerollt)
            {
                verbindung.OffeneTransaktion.Commit();
            }
            verbindung.OffeneTransaktion.Dispose();
            verbindung.OffeneTransaktion = null;
        }
    }

    public static class DatensatzToolkit
    {
        public static bool IsValidID(int ID) => ID > 0;
    }
}
