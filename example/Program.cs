/*
 * Logs in to the application server given by the first two arguments, using the next two as user
 * and password, and stops unless the login gives 1. It then sends every value after the provider
 * name to that provider as rows. It reads all of the provider's rows back and prints them, then
 * prints the server's date.
 */
using System;
using System.Linq;

using KNmIchelBD;

namespace Example
{
    /// <summary>
    /// Does the part of the COM client: Example.exe HOST PORT USER PASSWORD PROVIDER VALUE...
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmIchel servidor = new KNmIchel();
            servidor.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            int login = servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + error);
            if (login != 1)
            {
                return;
            }

            int errores;
            object owner = null;
            // Each value becomes a one-column row, so the values a b become the delta {{a}, {b}}.
            servidor.AS_ApplyUpdates(args[4], args.Skip(5).Select(v => (object)new object[] { v }).ToArray(), 0, out errores, ref owner);
            Console.WriteLine("ErrorCount: " + errores);

            int leidas;
            object parametros = DBNull.Value;
            // Count -1 asks for every row, and the tests expect DBNull.Value as Params to select
            // no key.
            object filas = servidor.AS_GetRecords(args[4], -1, out leidas, 0, "", ref parametros, ref owner);
            Console.WriteLine("RecsOut: " + leidas);
            foreach (object[] fila in (object[])filas)
            {
                Console.WriteLine(string.Join(", ", fila));
            }

            Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
            servidor.Dispose();
        }
    }
}
