// Small working replacement for ServiceWrapper<T> of the maker's discovery library, which can't be
// had here. It opens a real WCF channel to the application server over net.tcp.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds a channel of the contract T to the environment served at a host and port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Creates the channel to net.tcp://{conexion}/{ambiente}.
        /// </summary>
        /// <param name="ambiente">Environment served by the application server</param>
        /// <param name="conexion">host:port of the application server</param>
        public ServiceWrapper(string ambiente, string conexion)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + conexion + "/" + ambiente));
            AplicarTiposConocidos(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }

        /// <summary>
        /// Mono's message formatter does not hand an operation's [ServiceKnownType] types to the
        /// serializer, so each operation gets a serializer built with them. Call it on the
        /// contract before a channel is created or a host opened.
        /// </summary>
        public static void AplicarTiposConocidos(ContractDescription contrato)
        {
            foreach (OperationDescription operacion in contrato.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorConTiposConocidos(operacion));
            }
        }

        class SerializadorConTiposConocidos : DataContractSerializerOperationBehavior
        {
            readonly OperationDescription operacion;

            public SerializadorConTiposConocidos(OperationDescription operacion) : base(operacion)
            {
                this.operacion = operacion;
            }

            public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
            {
                return new DataContractSerializer(type, name, ns, operacion.KnownTypes);
            }
        }
    }
}
