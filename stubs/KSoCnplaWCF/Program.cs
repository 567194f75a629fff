// Stand-in for the Kactus application server, which can't be had here: it hosts IKSoCnplaWCF on
// net.tcp://localhost:<port>/ with one instance per session. No SQL engine and no user store: each
// answer is made from the call's input or from what earlier calls stored.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KSoCnplaBD.ServiceReference;

namespace KSoCnplaWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KSoCnplaWCF : IKSoCnplaWCF
    {
        static readonly Dictionary<string, object> Records = new Dictionary<string, object>();
        static readonly Dictionary<string, object> ProviderParams = new Dictionary<string, object>();
        bool loggedIn;

        void Call(string operation, object input)
        {
            Console.WriteLine(operation + " " + Show(input));
            if (!loggedIn) throw new FaultException(operation + ": no hay sesion iniciada con ProgramLogin");
        }

        static string Show(object value)
        {
            object[] array = value as object[];
            if (array != null) return "{" + string.Join(", ", Array.ConvertAll(array, Show)) + "}";
            return value == null ? "null" : value.ToString();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            Console.WriteLine("ProgramLogin " + user);
            pDataOUT = new object[] { user };
            pStError = "";
            if (user == "") pStError = "Usuario vacio";
            else if (pDataIN.Length < 2 || Convert.ToString(pDataIN[1]) == "") pStError = "Clave vacia para " + user;
            loggedIn = pStError == "";
            return loggedIn ? 0 : 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName);
            lock (Records) Records[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", new object[] { ProviderName, CommandText, Params });
            object data;
            lock (Records)
                if (!Records.TryGetValue(ProviderName, out data)) throw new FaultException("Proveedor desconocido: " + ProviderName);
            object[] rows = data as object[];
            RecsOut = rows == null ? 1 : rows.Length;
            return data;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames", "");
            lock (Records) return string.Join(",", Records.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName);
            object value;
            lock (ProviderParams) ProviderParams.TryGetValue(ProviderName, out value);
            return value;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", Row);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", new object[] { ProviderName, CommandText });
            lock (ProviderParams) ProviderParams[ProviderName] = Params;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor", "");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma);
            List<object> data = new List<object>(pArrPrograma);
            data.AddRange(new object[] { pStParams, pStTipUsua, pStCodUsua });
            pDataOUT = data.ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }

    // Mono's WCF ignores [ServiceKnownType]: this serializer knows object[] for every operation.
    class ObjectArraySerializerBehavior : DataContractSerializerOperationBehavior
    {
        public ObjectArraySerializerBehavior(OperationDescription operation) : base(operation) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, new List<Type>(knownTypes) { typeof(object[]) });
        }
    }

    // Mono's WCF answers a FaultException with a generic fault that does not relate to the request:
    // this one carries the fault's own message and relates to the request, as the client expects.
    class FaultReplies : IErrorHandler
    {
        public bool HandleError(Exception error) { return false; }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message), "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current?.IncomingMessageHeaders.MessageId;
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            string address = "net.tcp://localhost:" + args[0] + "/";
            ServiceHost host = new ServiceHost(typeof(KSoCnplaWCF));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKSoCnplaWCF), new NetTcpBinding(SecurityMode.None), address);
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new ObjectArraySerializerBehavior(operation));
            }
            host.Open();
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(new FaultReplies());
            Console.WriteLine("KSoCnplaWCF listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
