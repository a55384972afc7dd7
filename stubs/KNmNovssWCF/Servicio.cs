// Stand-in for the Kactus application server: the KNmNovssWCF service of one session, over one
// in-memory SQLite database that all sessions of the process share. A provider is the table of
// that name; a row is an object[] of its column values, NULL as null.
using System;
using System.Collections.Generic;
using System.Linq;
using AppServerBridge.ServiceReference;
using Microsoft.Data.Sqlite;

namespace KNmNovssWCF {
    public class Servicio : IAppServerService {
        private static readonly SqliteConnection bd = Abrir();
        private string usuario;
        private object empresa;

        private static SqliteConnection Abrir() {
            SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            return conexion;
        }

        /// <summary>
        /// Ejecuta sql con los valores ligados en orden (?1, ?2, ...) y devuelve a lo sumo max filas (-1: todas)
        ///</summary>
        private static object[] Consultar(string sql, object[] valores, int max = -1) {
            lock (bd) {
                SqliteCommand cmd = bd.CreateCommand();
                cmd.CommandText = sql;
                for (int i = 0; i < valores.Length; i++)
                    cmd.Parameters.AddWithValue("?" + (i + 1), valores[i] ?? DBNull.Value);
                List<object> filas = new List<object>();
                using (SqliteDataReader r = cmd.ExecuteReader()) {
                    while ((max < 0 || filas.Count < max) && r.Read()) {
                        object[] fila = new object[r.FieldCount];
                        for (int i = 0; i < fila.Length; i++)
                            fila[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                        filas.Add(fila);
                    }
                }
                return filas.ToArray();
            }
        }

        private void Validar() {
            if (usuario == null)
                throw new InvalidOperationException("La sesion no ha iniciado");
        }

        private object[] Columnas(string ProviderName) {
            return Consultar("SELECT name FROM pragma_table_info(?1)", new object[] { ProviderName }).Select(f => ((object[])f)[0]).ToArray();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData) {
            Validar();
            ErrorCount = 0;
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta) {
                if (MaxErrors >= 0 && ErrorCount > MaxErrors)
                    break;
                try {
                    Consultar("INSERT OR REPLACE INTO " + ProviderName + " VALUES (" + string.Join(",", fila.Select((v, i) => "?" + (i + 1))) + ")", fila);
                }
                catch (SqliteException e) {
                    ErrorCount++;
                    errores.Add(e.Message);
                }
            }
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData) {
            Validar();
            object[] filas = Consultar(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText, Params, Count);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data) {
            Validar();
            return Data;
        }

        public object AS_GetProviderNames() {
            Validar();
            return string.Join(",", Consultar("SELECT name FROM sqlite_master WHERE type = 'table'", new object[0]).Select(f => ((object[])f)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData) {
            Validar();
            return Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {
            Validar();
            object clave = Row is object[] valores ? valores[0] : Row;
            return Consultar("SELECT * FROM " + ProviderName + " WHERE " + Columnas(ProviderName)[0] + " = ?1", new[] { clave }, 1).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {
            Validar();
            Consultar(CommandText, Params as object[] ?? new[] { Params });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            string u = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(u)) {
                pStError = "Usuario no valido";
                return 1;
            }
            usuario = u;
            pDataOUT = new object[] { u };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT) {
            Validar();
            pDataOUT = new[] { empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor() {
            Validar();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg) {
            Validar();
            Consultar("CREATE TABLE IF NOT EXISTS SALIDAS(PROGRAMA, USUARIO, FECHA)", new object[0]);
            Consultar("INSERT INTO SALIDAS VALUES (?1, ?2, ?3)", new object[] { pStCodProg, usuario, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT) {
            Validar();
            pDataOUT = pArrPrograma.Select(p => (object)(p + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN) {
            Validar();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN) {
            Validar();
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            Validar();
            pDataOUT = null;
            pStError = "";
            try {
                pDataOUT = Consultar((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                return 0;
            }
            catch (SqliteException e) {
                pStError = e.Message;
                return 1;
            }
        }
    }
}
