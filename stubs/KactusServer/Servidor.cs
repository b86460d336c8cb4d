// Stand-in for the Kactus application server, which can't be had here: it hosts the gateway's own
// contract IKNmDpfdnWCF over net.tcp and answers from tables kept in memory (name -> rows).
// What goes in a slot typed object is a string, a number or a byte[] (the rows as UTF-8 text, one a line).
using KNmDpfdnBD.ServiceReference;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;

namespace KactusServer
{
    public class Servidor : ServiceHost
    {
        public readonly string Clave;
        public readonly TimeSpan Inactividad;
        public readonly Dictionary<string, List<string>> Tablas = new Dictionary<string, List<string>>();

        Servidor(int puerto, string clave, int segundos) : base(typeof(Sesion), new Uri("net.tcp://localhost:" + puerto))
        {
            Clave = clave;
            Inactividad = TimeSpan.FromSeconds(segundos);
            AddServiceEndpoint(typeof(IKNmDpfdnWCF), new NetTcpBinding(SecurityMode.Transport), "IKNmDpfdnWCF");
        }

        public static Servidor Abrir(int puerto, string clave, int segundos)
        {
            Servidor host = new Servidor(puerto, clave, segundos);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            Servidor host = Abrir(int.Parse(args[0]), args[1], args.Length > 2 ? int.Parse(args[2]) : 600);
            Console.WriteLine("Servidor Kactus escuchando en net.tcp://localhost:" + args[0] + "/IKNmDpfdnWCF");
            Console.ReadLine();
            host.Close();
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Sesion : IKNmDpfdnWCF
    {
        Servidor host;
        Dictionary<string, List<string>> tablas;
        string usuario;
        string empresa;
        DateTime ultimaLlamada = DateTime.Now;

        // Every call passes here: an idle session is dropped, and only a logged-in one goes on unless libre.
        Dictionary<string, List<string>> Entrar(bool libre = false)
        {
            host = (Servidor)OperationContext.Current.Host;
            if (DateTime.Now - ultimaLlamada > host.Inactividad)
            {
                OperationContext.Current.Channel.Abort();
                throw new CommunicationException("Sesión vencida");
            }
            ultimaLlamada = DateTime.Now;
            if (!libre && usuario == null) { throw new FaultException("Sesión no iniciada"); }
            return tablas = host.Tablas;
        }

        List<string> Filas(string tabla)
        {
            List<string> filas;
            if (!tablas.TryGetValue(tabla, out filas)) { throw new FaultException("Proveedor desconocido: " + tabla); }
            return filas;
        }

        void Agregar(string tabla, IEnumerable<string> filas)
        {
            if (!tablas.ContainsKey(tabla)) { tablas[tabla] = new List<string>(); }
            tablas[tabla].AddRange(filas);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (Entrar())
            {
                Agregar(ProviderName, Encoding.UTF8.GetString((byte[])Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
                ErrorCount = 0;
                return null;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (Entrar())
            {
                List<string> filas = Filas(ProviderName).Take(Count == -1 ? int.MaxValue : Count).ToList();
                RecsOut = filas.Count;
                return Encoding.UTF8.GetBytes(string.Join("\n", filas));
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Entrar();
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            lock (Entrar())
            {
                return string.Join(",", tablas.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (Entrar())
            {
                return Filas(ProviderName).Count;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            lock (Entrar())
            {
                string fila = Filas(ProviderName).FirstOrDefault(f => f.StartsWith(Encoding.UTF8.GetString((byte[])Row)));
                return fila == null ? null : Encoding.UTF8.GetBytes(fila);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (Entrar())
            {
                if (CommandText != "DELETE") { throw new FaultException("Comando desconocido: " + CommandText); }
                Filas(ProviderName).Clear();
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Entrar(true);
            if ((string)pDataIN[1] != host.Clave)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave incorrectos";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Entrar();
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Entrar(true);
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            lock (Entrar())
            {
                Agregar("SALIDAS", new[] { pStCodProg });
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Entrar();
            pDataOUT = pArrPrograma.Select(p => (object)(empresa + "\\" + p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            lock (Entrar())
            {
                Agregar("RMT", new[] { string.Join(",", pDataIN) });
                return 0;
            }
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Entrar();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            lock (Entrar())
            {
                string sql = Convert.ToString(pDataIN[0]);
                Match select = Regex.Match(sql, @"^SELECT \* FROM (\w+)$", RegexOptions.IgnoreCase);
                pDataOUT = select.Success ? Filas(select.Groups[1].Value).ToArray<object>() : new object[0];
                pStError = select.Success ? "" : "Sentencia no admitida: " + sql;
                return select.Success ? 0 : 1;
            }
        }
    }
}
