/*
 * Logs in through one KNmDpfdn gateway, which is used both as IAppServerGateway and as
 * Midas.IAppServer. It then sends command-line arguments 5 onward to provider args[4] as
 * newline-joined UTF-8 rows. Finally it reads every record back (a count of -1) and prints the
 * count, the rows, the provider names and the server date.
 */
using KNmDpfdnBD;
using System;
using System.Linq;
using System.Text;

namespace Cliente
{
    // Does the Delphi MIDAS client's part: Cliente SERVER PORT USER PASSWORD PROVIDER [ROW...]
    class Cliente
    {
        static int Main(string[] args)
        {
            using (KNmDpfdn gateway = new KNmDpfdn())
            {
                IAppServerGateway kactus = gateway;
                Midas.IAppServer midas = gateway;
                object datos, owner = null, parametros = DBNull.Value;
                string error;
                int errores, registros;

                kactus.Set_Appserver(args[0], args[1]);
                // A nonzero result means the login failed: the server's text is printed and the
                // program exits with 1 before any provider call.
                if (kactus.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) != 0)
                {
                    Console.WriteLine(error);
                    return 1;
                }
                midas.AS_ApplyUpdates(args[4], Encoding.UTF8.GetBytes(string.Join("\n", args.Skip(5))), 0, out errores, ref owner);
                byte[] filas = (byte[])midas.AS_GetRecords(args[4], -1, out registros, 0, "", ref parametros, ref owner);
                Console.WriteLine(registros + " registros de " + args[4] + ":");
                Console.WriteLine(Encoding.UTF8.GetString(filas));
                Console.WriteLine("Proveedores: " + midas.AS_GetProviderNames());
                Console.WriteLine("Fecha del servidor: " + kactus.BuscarFechaServidor());
                return 0;
            }
        }
    }
}
