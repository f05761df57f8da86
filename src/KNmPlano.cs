/*
 * Exposes a session-based WCF service to COM clients. Each COM-visible method casts its variant
 * arguments to object arrays, forwards them over the channel held in com, and turns WCF failures
 * into COMException. Set_Appserver must run first to build the channel, and ProgramLogin must run
 * next. ProgramLogin's input is stored so that InicializaServer can abort the channel, rebuild it
 * and replay the login after a communication error. Some calls retry once after that reconnect;
 * others only wrap the error. Dispose closes the channel, or aborts it when it is faulted.
 */
using System;
using KactusDiscovery;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Midas;
namespace KNmPlanoBD
{
    /// <summary>
    /// The Guid and ProgId register the class with COM. AutoDual exposes its public methods to both
    /// early-bound and late-bound callers. The AS_ members implement IAppServer, and the rest
    /// implement IKNmPlano.
    /// </summary>
    [Guid("3F84682E-C048-4C38-811B-6D7300DC09AB")]
    [ProgId("KNmPlanoBD.KNmPlano")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmPlano : KNmPlanoBD.IKNmPlano, IAppServer, IDisposable
    {
        #region Variable(s) general(es)
        /// <summary>
        /// Text appended after the exception type name when a timeout, and in several methods a
        /// communication error, is reported. In those cases it replaces the exception's own
        /// message.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Channel to the service, null until Set_Appserver runs. A service call made before then
        /// raises NullReferenceException, which the general catch wraps in a COMException.
        /// InicializaServer replaces this channel on reconnect.
        /// </summary>
        private ServiceReference.IKNmPlanoWCF com = null;
        /// <summary>
        /// Last login input, kept so that InicializaServer can replay it on a new session.
        /// </summary>
        private object g_data_in = null;
        /// <summary>
        /// Receive the output and error text of a replayed login. Only the error text is read
        /// afterwards, to build the exception.
        /// </summary>
        private object g_data_out = null;
        private string g_Txterror = "";
        /// <summary>
        /// Arguments of the last Set_Appserver call, reused as they are when the channel is
        /// rebuilt.
        /// </summary>
        private string g_valueA = "";
        private string g_valueB = "";
        #endregion

        #region Métodos específicos

        #region IAppServer para el MIDAS

        /// <summary>
        /// This method retries once, after a reconnect, on a CommunicationException. If the retry
        /// also fails, that exception is thrown from inside a catch block, so the sibling catches do
        /// not handle it and it reaches the caller unwrapped. A timeout is not retried, because the
        /// server may already have applied the delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object resultado;

            // FaultException must be caught before CommunicationException, its base class, and C#
            // rejects the reverse order. If it were not, a fault returned by the service would be
            // handled as a broken connection. TimeoutException is not a CommunicationException, so
            // its catch is independent.
            try
            {
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is replaced by DBNull.Value, which COM interop marshals as a null
                // variant rather than an empty one.
                if (resultado == null)
                    return DBNull.Value;
                return resultado;

            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException)
            {
                // The reconnect runs inside the catch block. If the replayed login fails, its
                // COMException also reaches the caller as it is.
                this.InicializaServer();
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                    return DBNull.Value;
                return resultado;

            }
            catch (TimeoutException e)
            { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] dto;

            // Normalizes COM input so that the service always receives an array. A null command
            // becomes an empty string. DBNull becomes "", which the else branch wraps, so DBNull
            // gives {""}, a scalar 7 gives {7}, and an existing object[] is passed as is.
            if (CommandText == null)
                CommandText = "";
            if (Params is System.DBNull)
                Params = "";

            if (Params is object[])
                dto = (object[])Params;
            else
            {
                dto = new object[1];
                dto[0] = Params;
            }

            try
            {
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dto, ref OwnerData);
                // Params is reset to "" on return, so anything the service wrote back into dto
                // does not reach the COM caller.
                Params = "";
                return resultado;

            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException)
            {
                this.InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dto, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException)
            {
                // Unlike the other AS_ calls, a timeout here is also retried after a reconnect. As
                // in the communication case, a failure of the retry propagates unwrapped.
                this.InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dto, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] dto;
            // A non-DBNull Data is cast before the try block, so a value that is not an array
            // throws InvalidCastException itself instead of a COMException. DBNull becomes {""}.
            if (!(Data is System.DBNull))
                dto = (object[])Data;
            else
            {
                dto = new object[1];
                dto[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, dto);
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException)
            { InicializaServer(); return com.AS_DataRequest(ProviderName, dto); }
            catch (TimeoutException e)
            { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e)
            { throw new COMException(e.GetType().FullName + e.Message); }
        }

        /// <summary>
        /// Follows the same pattern as AS_DataRequest, AS_GetParams and AS_RowRequest: one retry
        /// after a reconnect on a communication error, while faults and timeouts become
        /// COMException.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException)
            { InicializaServer(); return com.AS_GetProviderNames(); }
            catch (TimeoutException e)
            { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e)
            { throw new COMException(e.GetType().FullName + e.Message); }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException)
            { InicializaServer(); return com.AS_GetParams(ProviderName, ref OwnerData); }
            catch (TimeoutException e)
            { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e)
            { throw new COMException(e.GetType().FullName + e.Message); }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException)
            { InicializaServer(); return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (TimeoutException e)
            { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e)
            { throw new COMException(e.GetType().FullName + e.Message); }
        }

        /// <summary>
        /// No retry here. A communication error is reported with its own message rather than with
        /// Message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException e)
            { throw new COMException(e.Message); }
            catch (TimeoutException e)
            { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e)
            { throw new COMException(e.GetType().FullName + e.Message); }
        }
        #endregion


        #region IKNmPlano Miembros

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so that InicializaServer replays exactly what the caller
                // passed.
                g_data_in = p_data_in;
                object[] pdata_in = (object[])p_data_in;
                object[] pdata_out;
                // Transport failures and timeouts are not thrown. The method returns 1, a boxed 0
                // as output and the exception text as the error; InicializaServer checks for that
                // same 1. Any other exception, including a failed cast, becomes a COMException
                // carrying only its message.
                int response = com.ProgramLogin(pdata_in, out pdata_out, out p_txtError);
                p_data_out = pdata_out;
                return response;
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException e)
            { p_data_out = 0; p_txtError = e.Message; return 1; }
            catch (TimeoutException e)
            { p_data_out = 0; p_txtError = e.Message; return 1; }
            catch (Exception e)
            { throw new COMException(e.Message); }
        }


        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] datain;

            // DBNull becomes {""}. Any other value is cast outside the try, so a value that is not
            // an array throws InvalidCastException unwrapped.
            if (pDataIN is System.DBNull)
            {
                datain = new object[1];
                datain[0] = "";
            }
            else
                datain = (object[])pDataIN;


            try
            {
                object[] dataOut;
                // Communication errors are not retried here. They and timeouts are reported as the
                // exception type name followed by Message.
                int response = com.Generic(datain, out dataOut);
                pDataOUT = dataOut;
                return response;
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException e)
            { throw new COMException(e.GetType().FullName + Message); }
            catch (TimeoutException e)
            { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e)
            { throw new COMException(e.GetType().FullName + e.Message); }
        }

        /// <summary>
        /// This method and those after it, EjecutarSQL aside, never retry. A failure becomes a
        /// COMException whose text is the exception type name, two spaces, and then Message for
        /// communication errors and timeouts, or the exception's own message otherwise. Faults keep
        /// only their message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException e)
            { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (TimeoutException e)
            { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e)
            { throw new COMException(e.GetType().FullName + "  " + e.Message); }

        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException e)
            { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (TimeoutException e)
            { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e)
            { throw new COMException(e.GetType().FullName + "  " + e.Message); }

        }

        /// <summary>
        /// Busca el archivo APP del programa escogido
        /// </summary>
        /// <param name="pArrPrograma">parametros que se enviaron desde el arbol</param>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {


            try
            {
                // The cast is inside the try, so an input that is not an array surfaces as a
                // COMException naming InvalidCastException. The same holds in GenerarRMT,
                // AsignaEmpresa, EjecutarSQL, ListarTablasDB and ListarCampos.
                object[] arrPrograma = (object[])pArrPrograma;
                object[] pData;

                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out pData);
                pDataOUT = pData;
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException e)
            { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (TimeoutException e)
            { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e)
            { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }




        /// <summary>
        /// Efectua el proceso para RMT
        /// </summary>
        /// <param name="pDataIN">Dimensión Array</param>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] DataIN = (object[])pDataIN;
                return com.GenerarRMT(DataIN);
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException e)
            { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (TimeoutException e)
            { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e)
            { throw new COMException(e.GetType().FullName + "  " + e.Message); }

        }

        /// <summary>
        /// Conecta a la empresa del usuario logueado
        /// </summary>
        /// <param name="pDataIN"></param>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] DataIN = (object[])pDataIN;
                com.AsignaEmpresa(DataIN);
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException e)
            { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (TimeoutException e)
            { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e)
            { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }



        /// <summary>
        /// This call retries once, after a reconnect, on a communication error. A second failure on
        /// the retry propagates unwrapped, because it is thrown from inside a catch block. A timeout
        /// is not retried, because the server may already have run the statement.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] dataOut;

            try
            {


                // An input that is not an array fails here with InvalidCastException, which the
                // general catch wraps, so it never reaches the retry.
                object[] datain = (object[])pDataIN;
                int response = com.EjecutarSQL(datain, out dataOut, out pStError);
                pDataOUT = dataOut;
                return response;
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException)
            {
                this.InicializaServer();
                // The input is cast again because the variable from the first cast is scoped to
                // the try block.
                object[] datain = (object[])pDataIN;
                int response = com.EjecutarSQL(datain, out dataOut, out pStError);
                pDataOUT = dataOut;
                return response;
            }
            catch (TimeoutException e)
            { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e)
            { throw new COMException(e.GetType().FullName + "  " + e.Message); }

        }

        public int ListarTablasDB(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] dataIn = (object[])pDataIn;
                object[] dataOut;
                int response = com.ListarTablasDB(dataIn, out dataOut, out pStError);
                pDataOut = dataOut;
                return response;
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException e)
            { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (TimeoutException e)
            { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e)
            { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }
        /// <summary>
        /// ListarCampos 
        /// </summary>
        /// <param name="pDataIn">Arreglo objecto de [0]Campos, [1]Tablas, [2]Condiciòn</param>
        /// <param name="pDataOut">Arreglo de Objecto de tabla de campos</param>
        /// <param name="pStError">Mensaje de Error en caso de Fail</param>
        public int ListarCampos(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] dataIn = (object[])pDataIn;
                object[] dataOut;
                int response = com.ListarCampos(dataIn, out dataOut, out pStError);
                pDataOut = dataOut;
                return response;
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException e)
            { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (TimeoutException e)
            { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e)
            { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        #endregion

        #endregion

        #region Métodos helpers
        /// <summary>
        /// Aborts the current channel, builds a new one from the saved Set_Appserver values, and
        /// then replays the saved login. Because ProgramLogin turns a transport failure into a
        /// return of 1, an unreachable server ends here as a COMException with that failure's text.
        /// A fault during the replayed login escapes as the COMException that ProgramLogin throws.
        /// </summary>
        private void InicializaServer()
        {
            // A fresh channel is created first, because a session-required contract cannot be
            // reused once its channel has failed, and the login has to run on the new session.
            // The failed channel is aborted, so that neither it nor its server session is left open.
            ((System.ServiceModel.IClientChannel)com).Abort();
            this.Set_Appserver(g_valueA, g_valueB);
            // A login result of 1, a rejection or a transport failure, stops the retry, and its
            // error text becomes the exception.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            // Saving the arguments lets InicializaServer rebuild an equivalent channel later.
            // Calling this again replaces com and keeps only the newest arguments.
            this.g_valueA = valueA;
            this.g_valueB = valueB;

            com = new ServiceWrapper<ServiceReference.IKNmPlanoWCF>(valueA, valueB).Channel;

        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }


        public void Dispose()
        {
            // A faulted WCF channel throws if Close is called on it, so it is aborted instead,
            // while a healthy channel is closed gracefully. A null channel is skipped.
            if (com != null)
            {
                if (((System.ServiceModel.IClientChannel)com).State == CommunicationState.Faulted)
                    ((System.ServiceModel.IClientChannel)com).Abort();
                else
                    ((System.ServiceModel.IClientChannel)com).Close();
            }
        }

        #endregion




    }

    #region Interface
    /// <summary>
    /// COM-visible contract listing Set_Appserver and the ten operations this class offers outside
    /// IAppServer. Its Guid identifies the interface to COM.
    /// </summary>
    [ComVisible(true)]
    [Guid("E95E318E-C963-4415-BFF3-5CCE8415AACA")]
    public interface IKNmPlano
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int ListarTablasDB(object pDataIn, out object pDataOut, out string pStError);
        int ListarCampos(object pDataIn, out object pDataOut, out string pStError);
    }
    #endregion

}
