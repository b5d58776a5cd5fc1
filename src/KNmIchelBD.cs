/*
 * Exposes a session-based WCF service to COM clients through a COM-visible class. Each public
 * method converts COM variant arguments into the arrays the service contract expects, forwards the
 * call over one shared channel, and turns failures into COMException. Set_Appserver must run first
 * to create the channel, and ProgramLogin next, because its input is stored for later reuse. After
 * a communication error or a timeout, some methods rebuild the channel, replay that stored login
 * and repeat the call once. The other methods only report the error, some of them with the fixed
 * inactivity text.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

using Midas;

using KNmIchelBD.ServiceReference;

namespace KNmIchelBD
{
    /// <summary>
    /// COM contract for the non-Midas calls. Each member matches an operation of IKNmIchelWCF, but
    /// array arguments are typed object, because COM callers pass variants and the class casts them
    /// to object[] before forwarding.
    /// </summary>
    [Guid("D0AB740F-9621-467E-8E34-2AEC59B9C2AC")]
    [ComVisible(true)]
    public interface IKNmIchel
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        Int32 Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// One instance holds one service channel, and with it one server session, plus the endpoint
    /// and login values needed to rebuild both. It also implements the Midas IAppServer calls, so
    /// Midas clients can use the same session.
    /// </summary>
    [Guid("0F4F25E6-6192-4F3E-8DB8-C0ED5DB8B510")]
    [ComVisible(true)]
    [ProgId("KNmIchelBD.KNmIchel")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmIchel : IAppServer, IKNmIchel, IDisposable
    {
        /// <summary>
        /// Created only by Set_Appserver. The class casts it to IClientChannel to abort or close
        /// it, so it must hold a WCF client channel and not a plain object.
        /// </summary>
        private KNmIchelBD.ServiceReference.IKNmIchelWCF com;

        /// <summary>
        /// Last input given to ProgramLogin. InicializaServer replays it, so a reconnect needs
        /// ProgramLogin to have run at least once.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of the replayed login in InicializaServer. Nothing else reads it.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from the replayed login. InicializaServer uses it as the COMException message
        /// when the login result is not 1.
        /// </summary>
        private string g_Txterror;
        private string g_host;
        private string g_port;

        /// <summary>
        /// Fixed text that some methods put after the exception type name when a call times out or
        /// loses its connection.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KNmIchel() { }

        /// <summary>
        /// Rebuilds the channel from the last endpoint values and replays the last login input,
        /// because a new channel starts a new session. The channel must exist before the login can
        /// run. A login result other than 1 is treated as a failure and becomes a COMException
        /// carrying the error text.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver aborts the old channel before it creates the new one, so the replayed
            // login runs on a fresh session.
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        #region IAppServer Members

        /// <summary>
        /// A communication error or a timeout leads to one reconnect and one repeat of the call. An
        /// error in that repeat is not caught here and propagates as it is.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // The service may return null. The branch below turns that into DBNull.Value, so
                // the COM caller gets a DBNull variant instead of a null reference.
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (resultado == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return resultado;
                }
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (resultado == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return resultado;
                }
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (resultado == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return resultado;
                }
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Params is normalised before the call and reset to an empty string after it. The caller
        /// therefore never gets back whatever the service put into the array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText becomes an empty string before it is sent to the service.
            if (CommandText == null) CommandText = "";
            // A DBNull Params becomes "" and then falls into the single-element wrap below, giving
            // { "" }.
            if (Params is System.DBNull) { Params = ""; }
            object[] oParams;
            if (Params is object[])
            {
                oParams = (object[])Params;
            }
            else
            {
                // A scalar is wrapped so the contract always gets an array. For example, Params =
                // 5 becomes { 5 }, and an existing object[] is passed through unchanged.
                oParams = new object[1] { Params };
            }

            try
            {
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oParams, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The retry reuses the oParams array that was built before the first attempt.
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oParams, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oParams, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] oDataIN;

            // This cast runs outside the try block. A Data value that is neither DBNull nor an
            // object[] raises InvalidCastException, and this method does not convert it to a
            // COMException.
            if (Data is System.DBNull) { oDataIN = new object[1] { "" }; } else { oDataIN = (object[])Data; }

            try
            {
                return com.AS_DataRequest(ProviderName, oDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, oDataIN);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Only a CommunicationException leads to a reconnect and one retry. Timeouts are reported
        /// with the inactivity text.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// No error path reconnects here. A CommunicationException is passed on only as its message
        /// inside a COMException.
        /// </summary>
        public void AS_Execute(String ProviderName, String CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        #region IKNmIchel Members

        /// <summary>
        /// The endpoint values are kept so that InicializaServer can rebuild the channel after a
        /// failure. The channel it replaces is aborted, so that it is not left open.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            // On the first call com is still null, so there is no old channel to abort.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }

            // The channel comes from a wrapper built from the host and the port. A failure here is
            // not caught and reaches the caller directly.
            com = new KactusDiscovery.ServiceWrapper<KNmIchelBD.ServiceReference.IKNmIchelWCF>(host, port).Channel;
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call, so a later reconnect can replay it even if
                // this login fails.
                g_data_in = p_data_in;

                // The cast is inside the try block, so an input that is not an object[] ends up in
                // the general catch as a COMException.
                object[] p = (object[])p_data_in;
                object[] pOUT;
                int m = com.ProgramLogin(p, out pOUT, out p_txtError);
                p_data_out = pOUT;

                return m;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Connection failures and timeouts do not throw. The method returns 0 with the
                // boxed integer 0 as output and the exception message as error text.
                // InicializaServer treats that result as a failed login.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] oDataIN;

            // As in AS_DataRequest, DBNull becomes { "" }, and the cast outside the try block is
            // not wrapped in a COMException.
            if (pDataIN is System.DBNull) { oDataIN = new object[1] { "" }; } else { oDataIN = (object[])pDataIN; }

            try
            {
                object[] pOUT;
                int m = com.Generic(oDataIN, out pOUT);
                pDataOUT = pOUT;

                return m;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // From here on, messages put two spaces between the exception type name and the
                // text.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try block, so an input that is not an array ends up in
                // the general catch as a COMException.
                object[] aArrPrograma = (object[])pArrPrograma;
                object[] datosOUT;
                com.BuscarPathProgramaArreglo(aArrPrograma, pStParams, pStTipUsua, pStCodUsua, out datosOUT);
                pDataOUT = datosOUT;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] aDataIN = (object[])pDataIN;
                return com.GenerarRMT(aDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] aDataIN = (object[])pDataIN;
                com.AsignaEmpresa(aDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// A communication error or a timeout leads to one reconnect and one repeat, as in
        /// AS_ApplyUpdates. If InicializaServer throws during that, the COMException from the
        /// failed login reaches the caller.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataINSQL = (object[])pDataIN;
                object[] pDataOUTSQL = null;
                int resultado = com.EjecutarSQL(pDataINSQL, out pDataOUTSQL, out pStError);
                pDataOUT = pDataOUTSQL;

                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The input is cast again because the variables from the try block are out of
                // scope in the catch block.
                object[] pDataINSQL = (object[])pDataIN;
                object[] pDataOUTSQL = null;
                int resultado = com.EjecutarSQL(pDataINSQL, out pDataOUTSQL, out pStError);
                pDataOUT = pDataOUTSQL;

                return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] pDataINSQL = (object[])pDataIN;
                object[] pDataOUTSQL = null;
                int resultado = com.EjecutarSQL(pDataINSQL, out pDataOUTSQL, out pStError);
                pDataOUT = pDataOUTSQL;

                return resultado;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted WCF channel must be aborted, because calling Close on it throws. A channel in
        /// any other state is closed normally.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
        #endregion
    }
}
