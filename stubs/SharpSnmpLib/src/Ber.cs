// Stand-in for the BER coding of Lextm.SharpSnmpLib (SNMP library): the basic encoding rules
// (X.690, definite lengths) for the few SNMP types the discovery sends and reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// Encodes and decodes the BER elements of SNMP messages, using definite lengths only,
    /// two's-complement integers and base-128 OID arcs. Read walks a buffer by position within an
    /// end bound and throws FormatException on truncated or unexpected elements.
    /// </summary>
    internal static class Ber
    {
        internal const byte Integer = 0x02;
        internal const byte OctetStringTag = 0x04;
        internal const byte Null = 0x05;
        internal const byte Oid = 0x06;
        internal const byte Sequence = 0x30;
        internal const byte IpAddress = 0x40;
        internal const byte Counter32 = 0x41;
        internal const byte Gauge32 = 0x42;
        internal const byte TimeTicks = 0x43;
        internal const byte Counter64 = 0x46;
        internal const byte NoSuchObject = 0x80;
        internal const byte NoSuchInstance = 0x81;
        internal const byte EndOfMibView = 0x82;
        internal const byte GetRequestPdu = 0xA0;
        internal const byte ResponsePdu = 0xA2;
        internal const byte ReportPdu = 0xA8;

        /// <summary>One element read from a buffer: its tag and where its contents lie.</summary>
        internal struct Tlv
        {
            public byte Tag;
            public int Offset;
            public int Length;
        }

        internal static byte[] Encode(byte tag, params byte[][] contents)
        {
            int length = contents.Sum(c => c.Length);
            MemoryStream stream = new MemoryStream();
            stream.WriteByte(tag);
            if (length < 0x80)
                stream.WriteByte((byte)length);
            else
            {
                List<byte> lengthBytes = new List<byte>();
                for (int rest = length; rest > 0; rest >>= 8)
                    lengthBytes.Insert(0, (byte)rest);
                stream.WriteByte((byte)(0x80 | lengthBytes.Count));
                stream.Write(lengthBytes.ToArray(), 0, lengthBytes.Count);
            }
            foreach (byte[] content in contents)
                stream.Write(content, 0, content.Length);
            return stream.ToArray();
        }

        internal static byte[] EncodeInteger(long value)
        {
            // Two's complement in the fewest octets.
            List<byte> bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            }
            while (!(value == 0 && (bytes[0] & 0x80) == 0) && !(value == -1 && (bytes[0] & 0x80) != 0));
            return Encode(Integer, bytes.ToArray());
        }

        internal static byte[] EncodeOctetString(byte[] raw)
        {
            return Encode(OctetStringTag, raw);
        }

        internal static byte[] EncodeOid(string dotted)
        {
            uint[] arcs = dotted.Split('.').Select(uint.Parse).ToArray();
            List<byte> bytes = new List<byte>();
            bytes.AddRange(Base128(arcs[0] * 40 + arcs[1]));
            for (int i = 2; i < arcs.Length; i++)
                bytes.AddRange(Base128(arcs[i]));
            return Encode(Oid, bytes.ToArray());
        }

        private static IEnumerable<byte> Base128(uint value)
        {
            List<byte> bytes = new List<byte> { (byte)(value & 0x7F) };
            for (value >>= 7; value > 0; value >>= 7)
                bytes.Insert(0, (byte)(0x80 | (value & 0x7F)));
            return bytes;
        }

        /// <summary>Reads the element at position (which moves past it); it must end by end.</summary>
        internal static Tlv Read(byte[] buffer, ref int position, int end)
        {
            if (position + 2 > end)
                throw new FormatException("Truncated BER element");
            Tlv tlv = new Tlv { Tag = buffer[position++] };
            int length = buffer[position++];
            if ((length & 0x80) != 0)
            {
                int count = length & 0x7F;
                if (count == 0 || count > 3 || position + count > end)
                    throw new FormatException("Unsupported BER length");
                length = 0;
                for (int i = 0; i < count; i++)
                    length = (length << 8) | buffer[position++];
            }
            if (position + length > end)
                throw new FormatException("Truncated BER element");
            tlv.Offset = position;
            tlv.Length = length;
            position += length;
            return tlv;
        }

        internal static Tlv Read(byte[] buffer, ref int position, int end, byte tag)
        {
            Tlv tlv = Read(buffer, ref position, end);
            if (tlv.Tag != tag)
                throw new FormatException(string.Format("BER tag 0x{0:X2} where 0x{1:X2} was expected", tlv.Tag, tag));
            return tlv;
        }

        internal static long ReadInteger(byte[] buffer, ref int position, int end)
        {
            Tlv tlv = Read(buffer, ref position, end, Integer);
            return ToInteger(buffer, tlv.Offset, tlv.Length);
        }

        internal static long ToInteger(byte[] buffer, int offset, int length)
        {
            if (length == 0 || length > 8)
                throw new FormatException("Bad INTEGER length");
            long value = (sbyte)buffer[offset];
            for (int i = 1; i < length; i++)
                value = (value << 8) | buffer[offset + i];
            return value;
        }

        internal static byte[] Contents(byte[] buffer, Tlv tlv)
        {
            byte[] raw = new byte[tlv.Length];
            Array.Copy(buffer, tlv.Offset, raw, 0, tlv.Length);
            return raw;
        }

        internal static ObjectIdentifier ToOid(byte[] buffer, Tlv tlv)
        {
            List<uint> arcs = new List<uint>();
            uint value = 0;
            for (int i = tlv.Offset; i < tlv.Offset + tlv.Length; i++)
            {
                value = (value << 7) | (uint)(buffer[i] & 0x7F);
                if ((buffer[i] & 0x80) != 0)
                    continue;
                if (arcs.Count == 0)
                {
                    uint first = Math.Min(value / 40, 2);
                    arcs.Add(first);
                    arcs.Add(value - first * 40);
                }
                else
                    arcs.Add(value);
                value = 0;
            }
            return new ObjectIdentifier(arcs.ToArray());
        }

        /// <summary>The value of a variable binding; null for NULL and the "no such" exceptions.</summary>
        internal static ISnmpData ToData(byte[] buffer, Tlv tlv)
        {
            switch (tlv.Tag)
            {
                case OctetStringTag:
                    return new OctetString(Contents(buffer, tlv));
                case Oid:
                    return ToOid(buffer, tlv);
                case Null:
                case NoSuchObject:
                case NoSuchInstance:
                case EndOfMibView:
                    // NULL and the noSuchObject, noSuchInstance and endOfMibView exceptions all
                    // give null here, where SharpSnmpLib returns objects of its Null,
                    // NoSuchObject, NoSuchInstance and EndOfMibView classes.
                    return null;
                default:
                    // Integers, counters, gauges, time ticks and IP addresses share one internal
                    // type here, instead of SharpSnmpLib's separate classes such as Integer32 and
                    // Counter32.
                    return new OtherData(tlv.Tag, Contents(buffer, tlv));
            }
        }
    }
}
