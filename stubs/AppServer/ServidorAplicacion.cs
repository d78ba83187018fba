// Stand-in for the application server that KGeCpeor talks to. The real one is a whole host program
// with its own database; this one keeps its state in memory, runs no SQL, and computes each reply
// from the call's input and that state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KactusDiscovery;
using KGeCpeorBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// One instance per session: it holds the user logged in and the company assigned.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorAplicacion : IKGeCpeorWCF, IDisposable
    {
        /// <summary>
        /// Records of each provider, by name, and the last command executed on it.
        /// </summary>
        static readonly Dictionary<string, List<object>> proveedores = new Dictionary<string, List<object>>();
        static readonly Dictionary<string, string> comandos = new Dictionary<string, string>();

        /// <summary>
        /// Program exits, as { user, program code }.
        /// </summary>
        public static readonly List<string[]> Salidas = new List<string[]>();

        static string ambiente;
        static int segundosInactividad;

        string usuario;
        string empresa;
        Timer inactividad;

        /// <summary>
        /// Hosts the stand-in at net.tcp://127.0.0.1:{puerto}/{ambiente}. A session with no call
        /// for segundosInactividad seconds is dropped.
        /// </summary>
        public static ServiceHost Iniciar(int puerto, string ambienteServido, int segundosInactividadSesion)
        {
            ambiente = ambienteServido;
            segundosInactividad = segundosInactividadSesion;
            ServiceHost host = new ServiceHost(typeof(ServidorAplicacion));
            // Mono's defaults let 10 sessions at a time in, too few for a server.
            host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = 100, MaxConcurrentCalls = 100 });
            // Under Mono each open session keeps a pool thread waiting for its next message. With the
            // pool's default minimum, one thread a core, a new connection then waits for seconds and
            // can be lost when it meets sessions being dropped.
            ThreadPool.SetMinThreads(100, 100);
            ServiceWrapper<IKGeCpeorWCF>.AplicarTiposConocidos(host.AddServiceEndpoint(typeof(IKGeCpeorWCF),
                new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + puerto + "/" + ambiente).Contract);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8523;
            string ambienteServido = args.Length > 1 ? args[1] : "PRUEBAS";
            int segundos = args.Length > 2 ? int.Parse(args[2]) : 600;
            ServiceHost host = Iniciar(puerto, ambienteServido, segundos);
            Console.WriteLine("Escuchando en " + host.Description.Endpoints[0].Address.Uri + " (Enter para terminar)");
            Console.ReadLine();
            host.Close();
        }

        /// <summary>
        /// Restarts the idle timer of this session, as every call does.
        /// </summary>
        void Actividad()
        {
            if (inactividad == null)
            {
                IContextChannel canal = OperationContext.Current.Channel;
                inactividad = new Timer(estado => canal.Abort());
            }
            inactividad.Change(segundosInactividad * 1000, Timeout.Infinite);
        }

        /// <summary>
        /// Called when the session ends: a closed session is not dropped again.
        /// </summary>
        public void Dispose()
        {
            if (inactividad != null)
                inactividad.Dispose();
        }

        /// <summary>
        /// Every operation but BuscarFechaServidor and ProgramLogin needs a logged-in session.
        /// </summary>
        void RequiereSesion()
        {
            Actividad();
            if (usuario == null)
                throw new FaultException("No hay una sesion iniciada: ejecute ProgramLogin primero");
        }

        static List<object> Proveedor(string ProviderName)
        {
            List<object> registros;
            if (!proveedores.TryGetValue(ProviderName, out registros))
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            return registros;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            RequiereSesion();
            lock (proveedores)
            {
                if (!proveedores.ContainsKey(ProviderName))
                    proveedores[ProviderName] = new List<object>();
                proveedores[ProviderName].Add(Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RequiereSesion();
            lock (proveedores)
            {
                List<object> registros = Proveedor(ProviderName);
                object[] resultado = (Count == -1 ? registros : registros.Take(Count)).ToArray();
                RecsOut = resultado.Length;
                return resultado;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            RequiereSesion();
            lock (proveedores)
                Proveedor(ProviderName);
            return new object[] { ProviderName, Data.Length };
        }

        public object AS_GetProviderNames()
        {
            RequiereSesion();
            lock (proveedores)
                return string.Join(",", proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            RequiereSesion();
            lock (proveedores)
            {
                string comando;
                comandos.TryGetValue(ProviderName, out comando);
                return new object[] { Proveedor(ProviderName).Count, comando ?? "" };
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            RequiereSesion();
            lock (proveedores)
                return Proveedor(ProviderName)[Convert.ToInt32(Row)];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            RequiereSesion();
            lock (proveedores)
            {
                Proveedor(ProviderName);
                comandos[ProviderName] = CommandText;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Actividad();
            string usuarioIN = Convert.ToString(pDataIN[0]);
            if (usuarioIN == "" || Convert.ToString(pDataIN[1]) == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave vacios";
                return 1;
            }
            usuario = usuarioIN;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            RequiereSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Actividad();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            RequiereSesion();
            lock (Salidas)
                Salidas.Add(new string[] { usuario, pStCodProg });
            Console.WriteLine("Salida: " + usuario + " " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            RequiereSesion();
            pDataOUT = pArrPrograma.Select(programa => (object)("/" + ambiente + "/" + programa + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            RequiereSesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            RequiereSesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            RequiereSesion();
            string sql = Convert.ToString(pDataIN[0]);
            if (sql == "")
            {
                pDataOUT = new object[0];
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pDataOUT = new object[] { sql, empresa };
            pStError = "";
            return 0;
        }
    }
}
