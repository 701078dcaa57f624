// Stand-in for Lextm.SharpSnmpLib.Messaging.Discoverer (SNMP library): finds the SNMP agents that
// answer at an address (usually a broadcast address). Written from the SNMP specifications:
// v1/v2c GetRequest for sysDescr.0 (RFC 1157, RFC 3416), v3 engine discovery (RFC 3412, RFC 3414).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lextm.SharpSnmpLib.Messaging
{
    public sealed class AgentFoundEventArgs : EventArgs
    {
        public AgentFoundEventArgs(IPEndPoint agent, Variable variable)
        {
            Agent = agent;
            Variable = variable;
        }

        /// <summary>The address the agent answered from.</summary>
        public IPEndPoint Agent { get; private set; }

        /// <summary>sysDescr.0 for a v1/v2c answer; null for a v3 answer (a discovery report).</summary>
        public Variable Variable { get; private set; }
    }

    public sealed class ExceptionRaisedEventArgs : EventArgs
    {
        public ExceptionRaisedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public sealed class Discoverer
    {
        private const string SysDescr = "1.3.6.1.2.1.1.1.0";
        private const int MaxMessageSize = 65507;
        private static int lastId = Environment.TickCount & 0x3FFFFFFF;

        public event EventHandler<AgentFoundEventArgs> AgentFound;

        public event EventHandler<ExceptionRaisedEventArgs> ExceptionRaised;

        /// <summary>
        /// Sends one discovery request to the address and, for interval milliseconds, raises
        /// AgentFound for each agent that answers it. Returns when the interval is over.
        /// </summary>
        public void Discover(VersionCode version, IPEndPoint broadcastAddress, OctetString community, int interval)
        {
            int id = Interlocked.Increment(ref lastId) & 0x7FFFFFFF;
            byte[] request = version == VersionCode.V3
                ? EngineDiscovery(id)
                : GetSysDescr(version, community, id);

            using (Socket socket = new Socket(broadcastAddress.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
            {
                if (broadcastAddress.AddressFamily == AddressFamily.InterNetwork)
                    socket.EnableBroadcast = true;
                socket.Bind(new IPEndPoint(broadcastAddress.AddressFamily == AddressFamily.InterNetwork ? IPAddress.Any : IPAddress.IPv6Any, 0));
                socket.SendTo(request, broadcastAddress);

                byte[] buffer = new byte[MaxMessageSize];
                DateTime end = DateTime.UtcNow.AddMilliseconds(interval);
                while (true)
                {
                    int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0 || !socket.Poll(left * 1000, SelectMode.SelectRead))
                        break;

                    EndPoint remote = new IPEndPoint(broadcastAddress.AddressFamily == AddressFamily.InterNetwork ? IPAddress.Any : IPAddress.IPv6Any, 0);
                    Variable variable;
                    try
                    {
                        int count = socket.ReceiveFrom(buffer, ref remote);
                        if (!IsAnswer(buffer, count, version, id, out variable))
                            continue;
                    }
                    catch (Exception ex)
                    {
                        // An unreadable datagram or a socket error (such as an ICMP "port
                        // unreachable" report) ends nothing: listening goes on.
                        ExceptionRaised?.Invoke(this, new ExceptionRaisedEventArgs(ex));
                        continue;
                    }
                    AgentFound?.Invoke(this, new AgentFoundEventArgs((IPEndPoint)remote, variable));
                }
            }
        }

        /// <summary>Message(version, community, GetRequest-PDU(id, 0, 0, [sysDescr.0 = NULL])).</summary>
        private static byte[] GetSysDescr(VersionCode version, OctetString community, int requestId)
        {
            byte[] varbind = Ber.Encode(Ber.Sequence, Ber.EncodeOid(SysDescr), Ber.Encode(Ber.Null));
            byte[] pdu = Ber.Encode(Ber.GetRequestPdu, Ber.EncodeInteger(requestId), Ber.EncodeInteger(0), Ber.EncodeInteger(0),
                Ber.Encode(Ber.Sequence, varbind));
            return Ber.Encode(Ber.Sequence, Ber.EncodeInteger((int)version), Ber.EncodeOctetString(community.GetRaw()), pdu);
        }

        /// <summary>
        /// A v3 message with an empty engine id and user, flagged reportable and with an empty
        /// GetRequest: an agent answers it with a Report (usmStatsUnknownEngineIDs) carrying its engine id.
        /// </summary>
        private static byte[] EngineDiscovery(int id)
        {
            byte[] empty = new byte[0];
            byte[] header = Ber.Encode(Ber.Sequence, Ber.EncodeInteger(id), Ber.EncodeInteger(MaxMessageSize),
                Ber.EncodeOctetString(new byte[] { 0x04 }), Ber.EncodeInteger(3));
            byte[] usm = Ber.Encode(Ber.Sequence, Ber.EncodeOctetString(empty), Ber.EncodeInteger(0), Ber.EncodeInteger(0),
                Ber.EncodeOctetString(empty), Ber.EncodeOctetString(empty), Ber.EncodeOctetString(empty));
            byte[] pdu = Ber.Encode(Ber.GetRequestPdu, Ber.EncodeInteger(id), Ber.EncodeInteger(0), Ber.EncodeInteger(0),
                Ber.Encode(Ber.Sequence));
            byte[] scopedPdu = Ber.Encode(Ber.Sequence, Ber.EncodeOctetString(empty), Ber.EncodeOctetString(empty), pdu);
            return Ber.Encode(Ber.Sequence, Ber.EncodeInteger((int)VersionCode.V3), header, Ber.EncodeOctetString(usm), scopedPdu);
        }

        /// <summary>
        /// True when the datagram answers the request: same version and, for v1/v2c, a Response
        /// with the request id (variable = its first binding); for v3, a message with the message id.
        /// </summary>
        private static bool IsAnswer(byte[] buffer, int count, VersionCode version, int id, out Variable variable)
        {
            variable = null;
            int position = 0;
            Ber.Tlv message = Ber.Read(buffer, ref position, count, Ber.Sequence);
            position = message.Offset;
            int end = message.Offset + message.Length;
            if (Ber.ReadInteger(buffer, ref position, end) != (int)version)
                return false;

            if (version == VersionCode.V3)
            {
                Ber.Tlv header = Ber.Read(buffer, ref position, end, Ber.Sequence);
                int headerPosition = header.Offset;
                return Ber.ReadInteger(buffer, ref headerPosition, header.Offset + header.Length) == id;
            }

            Ber.Read(buffer, ref position, end, Ber.OctetStringTag);
            Ber.Tlv pdu = Ber.Read(buffer, ref position, end, Ber.ResponsePdu);
            position = pdu.Offset;
            end = pdu.Offset + pdu.Length;
            if (Ber.ReadInteger(buffer, ref position, end) != id)
                return false;
            Ber.ReadInteger(buffer, ref position, end);
            Ber.ReadInteger(buffer, ref position, end);
            Ber.Tlv bindings = Ber.Read(buffer, ref position, end, Ber.Sequence);
            if (bindings.Length > 0)
            {
                position = bindings.Offset;
                Ber.Tlv binding = Ber.Read(buffer, ref position, end, Ber.Sequence);
                position = binding.Offset;
                end = binding.Offset + binding.Length;
                Ber.Tlv name = Ber.Read(buffer, ref position, end, Ber.Oid);
                Ber.Tlv value = Ber.Read(buffer, ref position, end);
                variable = new Variable(Ber.ToOid(buffer, name), Ber.ToData(buffer, value));
            }
            return true;
        }
    }
}
