using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a WCF channel of contract T to net.tcp://{address}/{serviceName}, where address is
    /// the server's host:port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string address, string serviceName)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + address + "/" + serviceName));
            KnownTypesBehavior.ApplyTo(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }
    }

    /// <summary>
    /// Gives each operation's serializer that operation's known types (its [ServiceKnownType]
    /// attributes), which Mono does not pass on for synchronous operations by itself (an object[]
    /// in an object slot would fail). Used by the client channel and by the server host alike.
    /// </summary>
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        readonly Type[] knownTypes;

        KnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            knownTypes = operation.KnownTypes.ToArray();
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Concat(this.knownTypes).ToList());
        }

        public static void ApplyTo(ContractDescription contract)
        {
            foreach (OperationDescription operation in contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation));
            }
        }
    }
}
