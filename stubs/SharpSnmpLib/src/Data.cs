// Stand-in for the data types of Lextm.SharpSnmpLib (SNMP library): only what the DeviceDiscovery
// module (006) uses, written from the SNMP specifications (RFC 1157, 3416, 3412, 3414).
using System;
using System.Text;

namespace Lextm.SharpSnmpLib
{
    /// <summary>SNMP message versions, with the values the messages carry on the wire.</summary>
    public enum VersionCode
    {
        V1 = 0,
        V2 = 1,
        V3 = 3
    }

    /// <summary>A value of a variable binding.</summary>
    public interface ISnmpData
    {
    }

    /// <summary>OCTET STRING: text such as a community or sysDescr.</summary>
    public sealed class OctetString : ISnmpData
    {
        private readonly byte[] raw;

        public OctetString(string content)
        {
            raw = Encoding.UTF8.GetBytes(content ?? string.Empty);
        }

        internal OctetString(byte[] raw)
        {
            this.raw = raw;
        }

        internal byte[] GetRaw()
        {
            return raw;
        }

        public override string ToString()
        {
            return Encoding.UTF8.GetString(raw);
        }
    }

    /// <summary>OBJECT IDENTIFIER, shown in dotted form.</summary>
    public sealed class ObjectIdentifier : ISnmpData
    {
        private readonly uint[] arcs;

        internal ObjectIdentifier(uint[] arcs)
        {
            this.arcs = arcs;
        }

        public override string ToString()
        {
            return string.Join(".", arcs);
        }
    }

    /// <summary>Any other value (INTEGER, Counter32, Gauge32, TimeTicks, Counter64, IpAddress, Opaque).</summary>
    internal sealed class OtherData : ISnmpData
    {
        private readonly byte tag;
        private readonly byte[] raw;

        internal OtherData(byte tag, byte[] raw)
        {
            this.tag = tag;
            this.raw = raw;
        }

        public override string ToString()
        {
            switch (tag)
            {
                case Ber.Integer:
                    return Ber.ToInteger(raw, 0, raw.Length).ToString();
                case Ber.Counter32:
                case Ber.Gauge32:
                case Ber.TimeTicks:
                case Ber.Counter64:
                    ulong value = 0;
                    foreach (byte b in raw)
                        value = (value << 8) | b;
                    return value.ToString();
                case Ber.IpAddress:
                    return string.Join(".", raw);
                default:
                    return BitConverter.ToString(raw).Replace("-", " ");
            }
        }
    }

    /// <summary>A variable binding: an object identifier and its value (null when the agent has none).</summary>
    public sealed class Variable
    {
        public Variable(ObjectIdentifier id, ISnmpData data)
        {
            Id = id;
            Data = data;
        }

        public ObjectIdentifier Id { get; private set; }

        public ISnmpData Data { get; private set; }
    }
}
