using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the client channel of contract T at net.tcp://{server}:{port}/{T's name}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string server, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", server, port, typeof(T).Name)));
            KnownTypesOperationBehavior.ApplyTo(factory.Endpoint);
            Channel = factory.CreateChannel();
        }
    }

    /// <summary>
    /// Hands each operation's known types (its ServiceKnownType attributes) to the serializer.
    /// Mono's WCF adds them only for asynchronous operations, so without this an object[] carried
    /// in an object slot fails to serialize.
    /// </summary>
    public class KnownTypesOperationBehavior : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription operation;

        public KnownTypesOperationBehavior(OperationDescription operation, DataContractFormatAttribute format)
            : base(operation, format)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            List<Type> types = knownTypes == null ? new List<Type>() : knownTypes.ToList();
            types.AddRange(operation.KnownTypes.Except(types));
            return base.CreateSerializer(type, name, ns, types);
        }

        /// <summary>
        /// Puts this behaviour in place of the default one on every operation of the endpoint.
        /// </summary>
        public static void ApplyTo(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription op in endpoint.Contract.Operations)
            {
                DataContractSerializerOperationBehavior old = op.Behaviors.Find<DataContractSerializerOperationBehavior>();
                op.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                op.Behaviors.Add(new KnownTypesOperationBehavior(op, old == null ? null : old.DataContractFormatAttribute));
            }
        }
    }
}
