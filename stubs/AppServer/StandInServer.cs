// Stand-in for the application server that KNmClide reaches over net.tcp: it is not the maker's
// server. It listens on 127.0.0.1 and speaks the two layers of NetTcpBinding itself: .NET Message
// Framing, and the binary session encoder of the WCF client package. Each request is dispatched by
// reflection over IKNmClideWCF to a StandInService, one per connection (session).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmClideBD.ServiceReference;

namespace AppServer
{
    public class StandInServer : IDisposable
    {
        const string Soap12 = "http://www.w3.org/2003/05/soap-envelope";
        const string FaultAction = "http://schemas.microsoft.com/net/2005/12/windowscommunicationfoundation/dispatcher/fault";
        static readonly string Ns = typeof(IKNmClideWCF).GetCustomAttribute<ServiceContractAttribute>().Namespace;
        static readonly Dictionary<string, MethodInfo> Operations =
            typeof(IKNmClideWCF).GetMethods().ToDictionary(m => m.GetCustomAttribute<OperationContractAttribute>().Action);

        readonly TcpListener listener;
        readonly int idleSeconds;
        readonly TextWriter log;

        /// <param name="port">Port on 127.0.0.1; 0 takes a free one (see Port).</param>
        /// <param name="idleSeconds">A session that sends nothing for this long is dropped; 0 never.</param>
        /// <param name="log">Gets one line per call: the operation and its arguments.</param>
        public StandInServer(int port, int idleSeconds, TextWriter log)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            this.idleSeconds = idleSeconds;
            this.log = TextWriter.Synchronized(log);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Start()
        {
            listener.Start();
            Run(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); }
                    catch (Exception) { return; } // stopped
                    Run(() => Serve(client));
                }
            });
        }

        // Each session blocks on its socket, so each gets a thread of its own.
        static void Run(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Stop();
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Session(client);
                }
                catch (Exception ex)
                {
                    log.WriteLine("session dropped: " + ex.GetType().Name);
                }
            }
        }

        void Session(TcpClient client)
        {
            if (idleSeconds > 0)
            {
                client.ReceiveTimeout = idleSeconds * 1000;
            }
            Stream stream = client.GetStream();
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            IKNmClideWCF service = new StandInService();
            while (true)
            {
                switch (stream.ReadByte())
                {
                    // The version, mode, via and known-encoding records are read and ignored here,
                    // so any value passes. A WCF service host checks them and answers one it does
                    // not accept with a framing fault record.
                    case 0x00: stream.ReadExactly(new byte[2]); break; // version
                    case 0x01: stream.ReadExactly(new byte[1]); break; // mode
                    case 0x02: stream.ReadExactly(new byte[ReadSize(stream)]); break; // via
                    case 0x03: stream.ReadExactly(new byte[1]); break; // known encoding
                    case 0x0C: stream.WriteByte(0x0B); break; // preamble end, answered by its ack
                    case 0x06: // sized envelope
                        byte[] request = new byte[ReadSize(stream)];
                        stream.ReadExactly(request);
                        Message reply = Dispatch(service, encoder.ReadMessage(new ArraySegment<byte>(request), buffers, encoder.ContentType));
                        ArraySegment<byte> bytes = encoder.WriteMessage(reply, int.MaxValue, buffers);
                        stream.WriteByte(0x06);
                        WriteSize(stream, bytes.Count);
                        stream.Write(bytes.Array, bytes.Offset, bytes.Count);
                        break;
                    case 0x07: stream.WriteByte(0x07); return; // end
                    default: return; // closed, or a record the client never sends here
                }
            }
        }

        Message Dispatch(IKNmClideWCF service, Message request)
        {
            // An action that IKNmClideWCF lacks throws here and drops the session with no reply. A
            // WCF service host answers it with an ActionNotSupported fault.
            MethodInfo method = Operations[request.Headers.Action];
            ParameterInfo[] parameters = method.GetParameters();
            ParameterInfo[] inputs = parameters.Where(p => !p.IsOut).ToArray();
            object[] args = new object[parameters.Length];
            XmlDictionaryReader body = request.GetReaderAtBodyContents();
            body.ReadStartElement(method.Name, Ns);
            foreach (ParameterInfo p in inputs)
            {
                args[p.Position] = Serializer(p.ParameterType, p.Name).ReadObject(body);
            }
            log.WriteLine(method.Name + "(" + string.Join(", ", inputs.Select(p => p.Name + "=" + Format(args[p.Position]))) + ")");

            Message reply;
            // Only a FaultException thrown by the service becomes a fault reply. Any other
            // exception leaves Session and closes the connection with no answer, where a WCF
            // service host first sends a fault for the internal error.
            try
            {
                object result = method.Invoke(service, args);
                reply = Message.CreateMessage(request.Version, method.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new Body(writer =>
                {
                    writer.WriteStartElement(method.Name + "Response", Ns);
                    if (method.ReturnType != typeof(void))
                    {
                        Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                    }
                    foreach (ParameterInfo p in parameters.Where(p => p.ParameterType.IsByRef))
                    {
                        Serializer(p.ParameterType, p.Name).WriteObject(writer, args[p.Position]);
                    }
                    writer.WriteEndElement();
                }));
            }
            catch (TargetInvocationException ex) when (ex.InnerException is FaultException)
            {
                reply = Message.CreateMessage(request.Version, FaultAction, new Body(writer =>
                {
                    writer.WriteStartElement("Fault", Soap12);
                    writer.WriteStartElement("Code", Soap12);
                    writer.WriteStartElement("Value", Soap12);
                    writer.WriteQualifiedName("Sender", Soap12);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement("Reason", Soap12);
                    writer.WriteStartElement("Text", Soap12);
                    writer.WriteAttributeString("xml", "lang", null, "es");
                    writer.WriteString(ex.InnerException.Message);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }));
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, new[] { typeof(object[]) });
        }

        static string Format(object value)
        {
            switch (value)
            {
                case null: return "null";
                case string text: return "\"" + text + "\"";
                case object[] items: return "[" + string.Join(", ", items.Select(Format)) + "]";
                default: return value.ToString();
            }
        }

        // Framing sizes: 7-bit groups, lowest first, high bit set while more follow.
        static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    throw new EndOfStreamException();
                }
                size |= (b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                {
                    return size;
                }
            }
        }

        static void WriteSize(Stream stream, int size)
        {
            for (; size >= 0x80; size >>= 7)
            {
                stream.WriteByte((byte)(size | 0x80));
            }
            stream.WriteByte((byte)size);
        }

        class Body : BodyWriter
        {
            readonly Action<XmlDictionaryWriter> write;

            public Body(Action<XmlDictionaryWriter> write) : base(true)
            {
                this.write = write;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                write(writer);
            }
        }
    }
}
