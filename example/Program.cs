/*
 * Drives KNmHextr from the command line as a COM client would: connects and logs in, selects the
 * company, prints the server date, runs each argument from the fifth on as a statement, then lists
 * the providers through Midas.IAppServer.
 */
using System;
using KNmHextrBD;

namespace Example
{
    /// <summary>
    /// Plays the COM client, since there is no COM here: Example.exe HOST PORT USER COMPANY [SQL...]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            KNmHextr servidor = new KNmHextr();
            servidor.Set_Appserver(args[0], args[1]);
            object datos;
            string pStError;
            // A result of 1 means the login was refused; pStError holds the reason.
            if (servidor.ProgramLogin(new object[] { args[2] }, out datos, out pStError) == 1)
            {
                Console.WriteLine(pStError);
                return 1;
            }
            servidor.AsignaEmpresa(new object[] { args[3] });
            Console.WriteLine("Fecha del servidor: " + servidor.BuscarFechaServidor());
            for (int i = 4; i < args.Length; i++)
            {
                // The count is rows affected for a statement with no columns, rows read for a
                // query, or -1 with pStError set when SQLite rejects it.
                int liResultado = servidor.EjecutarSQL(new object[] { args[i] }, out datos, out pStError);
                Console.WriteLine(args[i] + ": " + liResultado);
                if (liResultado < 0)
                {
                    Console.WriteLine(pStError);
                }
                foreach (object fila in (object[])datos)
                {
                    Console.WriteLine(fila);
                }
            }
            Console.WriteLine("Proveedores: " + ((Midas.IAppServer)servidor).AS_GetProviderNames());
            servidor.Dispose();
            return 0;
        }
    }
}
