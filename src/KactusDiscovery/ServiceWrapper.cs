using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the channel of contract T to the application server at net.tcp://host:port/ and
    /// the contract's name without its leading I. The binding has no security; net.tcp gives the
    /// session that the contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                "net.tcp://" + host + ":" + port + "/" + typeof(T).Name.Substring(1));
            KnownTypesBehavior.Apply(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }
    }

    /// <summary>
    /// Hands the known types of the whole contract to the serializer of each operation, because
    /// Mono's WCF leaves out the ServiceKnownType of synchronous operations, and AS_GetProviderNames,
    /// which names none, returns an array too. The stand-in server uses it as well.
    /// </summary>
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        private List<Type> knownTypes;

        public KnownTypesBehavior(OperationDescription operation, List<Type> knownTypes) : base(operation)
        {
            this.knownTypes = knownTypes;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, this.knownTypes);
        }

        /// <summary>
        /// Replaces the serializer behaviour of each operation of the contract with this one.
        /// </summary>
        public static void Apply(ContractDescription contract)
        {
            List<Type> knownTypes = contract.Operations.SelectMany(operation => operation.KnownTypes).Distinct().ToList();
            foreach (OperationDescription operation in contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation, knownTypes));
            }
        }
    }
}
