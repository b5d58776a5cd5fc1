// Stands in for the application server, which can't be had here: a plain WCF host of the
// contract IKNmIchelWCF that keeps rows in memory per provider name and logs in one user.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;

using KactusDiscovery;
using KNmIchelBD.ServiceReference;

namespace KNmIchelWCFServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmIchelWCF : IKNmIchelWCF
    {
        private static readonly SortedDictionary<string, List<object[]>> Proveedores = new SortedDictionary<string, List<object[]>>();
        private static string Usuario;
        private static string Clave;

        private bool sesionIniciada;
        private object empresa;

        public static void Main(string[] args)
        {
            Console.WriteLine(Abrir(int.Parse(args[0]), args[1], args[2]).Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the host at net.tcp://localhost:port/KNmIchelWCF, logging in the given user.
        /// </summary>
        public static ServiceHost Abrir(int port, string user, string password)
        {
            Usuario = user;
            Clave = password;
            ServiceHost host = new ServiceHost(typeof(KNmIchelWCF));
            host.AddServiceEndpoint(typeof(IKNmIchelWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/KNmIchelWCF");
            KnownTypesBehavior.Apply(host.Description.Endpoints[0].Contract);
            host.Open();
            return host;
        }

        /// <summary>
        /// Prints the call and, but for the login, refuses it when the session has not logged in.
        /// </summary>
        private void Servir(string operacion, params object[] args)
        {
            Console.WriteLine(operacion + "(" + string.Join(", ", args.Select(Texto)) + ")");
            if (!sesionIniciada && operacion != "ProgramLogin")
            {
                throw new FaultException("Sesión no iniciada");
            }
        }

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "{" + string.Join(", ", arreglo.Select(Texto)) + "}";
        }

        private static List<object[]> Filas(string ProviderName)
        {
            List<object[]> filas;
            if (!Proveedores.TryGetValue(ProviderName, out filas))
            {
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            }
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Servir("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            List<object> errores = new List<object>();
            lock (Proveedores)
            {
                List<object[]> filas;
                if (!Proveedores.TryGetValue(ProviderName, out filas))
                {
                    Proveedores[ProviderName] = filas = new List<object[]>();
                }
                foreach (object fila in (object[])Delta)
                {
                    if (fila is object[]) filas.Add((object[])fila); else errores.Add(fila);
                }
            }
            ErrorCount = errores.Count;
            return ErrorCount == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Servir("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object clave = Params[0];
            lock (Proveedores)
            {
                IEnumerable<object[]> filas = Filas(ProviderName).Where(f => Equals(clave, "") || Equals(f[0], clave));
                object[] resultado = (Count >= 0 ? filas.Take(Count) : filas).ToArray<object>();
                RecsOut = resultado.Length;
                return resultado;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Servir("AS_DataRequest", ProviderName, Data);
            lock (Proveedores) Filas(ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Servir("AS_GetProviderNames");
            lock (Proveedores) return Proveedores.Keys.ToArray<object>();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Servir("AS_GetParams", ProviderName, OwnerData);
            lock (Proveedores) return Filas(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Servir("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            lock (Proveedores) return Filas(ProviderName).FirstOrDefault(f => Equals(f[0], Row));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Servir("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            object clave = Params;
            lock (Proveedores) Params = Filas(ProviderName).RemoveAll(f => Equals(f[0], clave));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Servir("ProgramLogin", pDataIN);
            sesionIniciada = Equals(pDataIN[0], Usuario) && Equals(pDataIN[1], Clave);
            pDataOUT = sesionIniciada ? new object[] { Usuario } : new object[0];
            pStError = sesionIniciada ? "" : "Usuario o clave no válidos";
            return sesionIniciada ? 1 : 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Servir("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Servir("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Servir("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Servir("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = new object[] { pArrPrograma, pStParams, pStTipUsua, pStCodUsua };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Servir("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Servir("AsignaEmpresa", pDataIN);
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Servir("EjecutarSQL", pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
