/*
 * Exposes a COM-visible object whose methods each forward to a WCF session channel of type
 * IKGeCpeorWCF, held in the field com, so COM clients can call the service with variant arguments.
 * Set_Appserver builds that channel and stores its environment and connection values. ProgramLogin
 * stores its input. InicializaServer replays both, first to rebuild the channel and then to log in
 * again. Failures are mapped onto COM: service faults and unexpected exceptions become
 * COMException. Communication and timeout errors either trigger one reconnect-and-retry through
 * InicializaServer, are reported with the inactivity message, or, in ProgramLogin, come back as a
 * return value. Arguments arrive as object and are cast to object[], with DBNull replaced in some
 * methods.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KGeCpeorBD.ServiceReference;

namespace KGeCpeorBD
{
    /// <summary>
    /// COM interface with a fixed Guid for the operations other than the AS_ ones. Compiled COM
    /// clients bind to this Guid and to the member order, so changing either breaks them.
    /// </summary>
    [Guid("7BB30B74-D127-42A8-954A-6E4DA5BACF53"), ComVisible(true)]
    public interface IKGeCpeor
    {
        /// <summary>
        /// Must be called before any other member, because until then com is null and every
        /// forwarded call fails.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Returns the service's status code, and InicializaServer treats 1 as a failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }


    /// <summary>
    /// AutoDual generates a class interface that exposes every public member to both late- and
    /// early-bound COM clients, including Dispose and the AS_ methods of Midas.IAppServer.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
    [ProgId("KGeCpeorBD.KGeCpeor")]
    [Guid("BEF5867C-2E3A-4EC5-8B27-089C483B0C8B")]
    public class KGeCpeor : IKGeCpeor, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Proxy for the current service session, replaced only by Set_Appserver.
        /// </summary>
        IKGeCpeorWCF com;
        /// <summary>
        /// Last input given to ProgramLogin, kept so InicializaServer can log in again with the
        /// same data after a reconnect.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Together with g_Txterror, receives the outputs of the login that InicializaServer
        /// replays. Only g_Txterror is read, as the exception text when that login returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Together with g_conexion, holds the arguments last passed to Set_Appserver, which
        /// InicializaServer reuses to build a fresh channel to the same target.
        /// </summary>
        string g_ambiente;
        string g_conexion;

        /// <summary>
        /// User-facing text appended to the exception type name when a call fails with a timeout,
        /// or in some methods a communication error, and is not retried.
        /// </summary>
        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region IAppServer Members

        /// <summary>
        /// A null result from the service is returned as DBNull.Value, which COM interop marshals
        /// as a null variant rather than an empty one. Communication and timeout errors both
        /// reconnect and retry once. The retry runs inside the catch block, so a second failure
        /// escapes as the raw .NET exception instead of a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)       
        {

            try
            {
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (FaultException exception)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // ahead of the next one. Otherwise a fault raised by the service would be treated
                // as a broken connection and the call would be resent.
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                // InicializaServer replaces com with a new channel and logs in again. If that
                // login returns 1 it throws COMException and no retry happens.
                InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (System.TimeoutException exception)
            {
                InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }            
            catch(Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            // A null CommandText is sent as an empty string.
            CommandText = CommandText == null ? "" : CommandText;
            Params = Params is DBNull ? "" : Params;
            // The contract takes object[], so this line adapts Params. A DBNull becomes {""}, a
            // single value such as 5 becomes {5}, and an existing array passes through unchanged.
            object[] params_in = Params is object[] ? (object[])Params : new object[] { Params };

            try
            {
                object retval = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref params_in, ref OwnerData);
                // The client always gets "" back in Params. Whatever the service wrote back into
                // params_in is not copied to the caller.
                Params = "";
                return retval;
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                InicializaServer();
                // The retry sends the same params_in array and OwnerData that were handed to the
                // failed call.
                object retval = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref params_in, ref OwnerData);
                Params = "";
                return retval;
            }
            catch (System.TimeoutException exception)
            {
                InicializaServer();
                object retval = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref params_in, ref OwnerData);
                Params = "";
                return retval;
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {

            // A DBNull Data is sent as {""}, and any other value must already be an object[]. This
            // cast runs before the try, so a mismatch escapes as InvalidCastException rather than
            // COMException.
            object[] data_in = !(Data is DBNull) ? (object[])Data : new object[] { "" };

            try
            {
                return com.AS_DataRequest(ProviderName, data_in);
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, data_in);
            }
            catch (System.TimeoutException exception)
            {
                // Unlike AS_ApplyUpdates and AS_GetRecords, a timeout here is not retried; only
                // communication errors reconnect.
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_GetProviderNames()
        {

            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                InicializaServer();
                // Retried once on the channel that InicializaServer has just rebuilt.
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {

            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {

            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                // AS_Execute does not reconnect on any failure; a communication error is passed
                // back with its own message.
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        #endregion

        #region IKGeCpeor Members
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, whether or not the call succeeds, so a later
                // InicializaServer replays this input. When InicializaServer itself calls this
                // method, it passes g_data_in, leaving it unchanged.
                g_data_in = p_data_in;

                // A non-array argument fails this cast inside the try and surfaces as a
                // COMException carrying only the cast message.
                object[] data_in = (object[])p_data_in;
                object[] data_out;
                int error = this.com.ProgramLogin(data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return error;
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                // Communication and timeout failures do not throw here. p_data_out becomes boxed
                // 0, the message goes to p_txtError, and 0 is returned. When InicializaServer is
                // the caller, 0 is not the value 1 it checks, so the failed re-login is not raised
                // there, and the calling method goes on to its retry.
                p_data_out = 0;
                p_txtError = exception.Message;
                return 0;
            }
            catch (System.TimeoutException exception)
            {
                p_data_out = 0;
                p_txtError = exception.Message;
                return 0;
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {

            // DBNull becomes {""}, and any other non-array value fails this cast before the try
            // and is not wrapped in COMException.
            object[] data_in = pDataIN is DBNull ? new object[] { "" } : (object[])pDataIN;

            try
            {
                object[] data_out;
                int error = this.com.Generic(data_in, out data_out);
                pDataOUT = data_out;
                return error;
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                // Generic does not reconnect. A lost connection is reported with the inactivity
                // message, the same way as a timeout.
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + MensajeInactividad);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + MensajeInactividad);
            }
            catch(Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                // From here on, the methods separate the type name from the message with two
                // spaces, unlike the AS_ methods above.
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch(Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }

        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch(Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }

        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so a non-array pArrPrograma is reported as a
                // COMException with the type name InvalidCastException.
                object[] data_in = (object[])pArrPrograma;
                object[] data_out;

                this.com.BuscarPathProgramaArreglo(data_in, pStParams, pStTipUsua, pStCodUsua, out data_out);
                pDataOUT = data_out;
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch(Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] data_in = (object[])pDataIN;

                return this.com.GenerarRMT(data_in);
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch(Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] data_in = (object[])pDataIN;

                this.com.AsignaEmpresa(data_in);
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch(Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] data_in = (object[])pDataIN;
                object[] data_out;

                // The service's return value is passed through unchanged as the method result,
                // with its error text in pStError.
                int error = this.com.EjecutarSQL(data_in, out data_out, out pStError);

                pDataOUT = data_out;

                return error;
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                // Reconnects once and repeats the whole call, casting pDataIN again. As in
                // AS_ApplyUpdates, a failure of the retry is not wrapped in COMException.
                InicializaServer();
                object[] data_in = (object[])pDataIN;
                object[] data_out;

                int error = this.com.EjecutarSQL(data_in, out data_out, out pStError);

                pDataOUT = data_out;

                return error;
            }
            catch (System.TimeoutException exception)
            {
                InicializaServer();
                object[] data_in = (object[])pDataIN;
                object[] data_out;

                int error = this.com.EjecutarSQL(data_in, out data_out, out pStError);

                pDataOUT = data_out;

                return error;
            }
            catch(Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// A new channel starts a new WCF session, since the contract requires sessions, so the
        /// stored login is replayed on it. The channel is rebuilt from g_ambiente and g_conexion. A
        /// login result of 1 throws COMException with the service's error text, which stops the
        /// caller's retry, while any other result lets the retry proceed.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_ambiente, g_conexion);
            int retValue = this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            if (retValue == 1 ) 
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        /// <summary>
        /// Metodo para establecer los datos de conexion
        /// del AppServer
        /// </summary>
        /// <param name="valueA">Ambiente</param>
        /// <param name="valueB">Conexion</param>
        public void Set_Appserver(string valueA, string valueB)
        {
            // Stored before the channel is built. If building throws, these already hold the new
            // values while com still points at the old channel.
            g_ambiente = valueA;
            g_conexion = valueB;
            // Once the new channel is built, the previous proxy held in com is released as Dispose
            // does and replaced, and later calls all go to the new channel.
            IKGeCpeorWCF canal = new KactusDiscovery.ServiceWrapper<IKGeCpeorWCF>(valueA, valueB).Channel;
            Dispose();
            com = canal;
        }
        #endregion

        #region IDisposable Members

        
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel has to be aborted, because Close on a faulted channel throws. Any
        /// other state is closed normally, and aborted when Close fails or times out.
        /// </summary>
        public void Dispose()
        {
            // Verify that the proxy variable is not null. 
            if (com != null)
            {
                // Verify that the communication object is in a faulted state. 
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    // Abort the communication object.  
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else
                {
                    // Close the communication object. 
                    try
                    {
                        ((System.ServiceModel.ICommunicationObject)com).Close();
                    }
                    catch (System.ServiceModel.CommunicationException)
                    {
                        ((System.ServiceModel.IClientChannel)com).Abort();
                    }
                    catch (System.TimeoutException)
                    {
                        ((System.ServiceModel.IClientChannel)com).Abort();
                    }
                }
            }
        }

        #endregion
    }
}
