// Does the Delphi MIDAS host's part: creates KNmNovss, points it at a server and drives it as
// that client does, printing what comes back.
// dotnet run --project example/KNmNovssHost -- SERVER SERVICE USER PROVIDER [SQL ...]
using System;
using System.Linq;
using System.Runtime.InteropServices;
using KNmNovssBD;

namespace KNmNovssHost {
    public static class Program {

        /// <summary>
        /// Turns a value into text, recursing into nested object arrays, so object[]{1, object[]{2,
        /// 3}} prints as "{ 1, { 2, 3 } }"; any other value goes through Convert.ToString.
        /// </summary>
        static string Texto(object valor) {
            return valor is object[] arreglo ? "{ " + string.Join(", ", arreglo.Select(Texto)) + " }" : Convert.ToString(valor);
        }

        public static int Main(string[] args) {
            KNmNovss bd = new KNmNovss();
            try {
                bd.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                // A result of 1 counts as failure: the error text is printed and the run ends with
                // exit code 1.
                int res = bd.ProgramLogin(new object[] { args[2] }, out datos, out error);
                Console.WriteLine("ProgramLogin: " + res + " " + Texto(datos));
                if (res == 1) {
                    Console.WriteLine(error);
                    return 1;
                }
                // Each argument after the provider name, from args[4] on, runs as its own
                // statement; a 0 result prints the rows, any other result prints the error.
                foreach (string sql in args.Skip(4)) {
                    res = bd.EjecutarSQL(new object[] { sql }, out datos, out error);
                    Console.WriteLine("EjecutarSQL: " + res + " " + (res == 0 ? Texto(datos) : error));
                }
                Console.WriteLine("BuscarFechaServidor: " + bd.BuscarFechaServidor());
                Console.WriteLine("AS_GetProviderNames: " + bd.AS_GetProviderNames());
                object parametros = DBNull.Value;
                object owner = null;
                int recsOut;
                // Asks for the provider named in args[3] with Count -1, an empty command text and
                // DBNull parameters.
                object filas = bd.AS_GetRecords(args[3], -1, out recsOut, 0, "", ref parametros, ref owner);
                Console.WriteLine("AS_GetRecords: " + recsOut);
                foreach (object fila in (object[])filas)
                    Console.WriteLine("  " + Texto(fila));
                return 0;
            }
            catch (COMException e) {
                Console.WriteLine("COMException: " + e.Message);
                return 1;
            }
            finally {
                // Runs on every exit, including the early return after a failed login and a caught
                // COMException.
                bd.Dispose();
            }
        }
    }
}
