using System;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Text;

namespace Renbera.Agent.Module.IIS_Data
{
    /// <summary>
    /// Each frame is a two-byte big-endian length followed by that many UTF-16 little-endian bytes,
    /// with no byte order mark.
    /// </summary>
    public class StreamString
    {
        private Stream ioStream;
        private UnicodeEncoding streamEncoding;

        public StreamString(Stream ioStream)
        {
            this.ioStream = ioStream;
            streamEncoding = new UnicodeEncoding();
        }

        public string ReadString()
        {
            int len = 0;

            // The high byte comes first. For example, the bytes 0x01 and 0x02 give a length of
            // 258.
            len = this.ioStream.ReadByte() * 256;
            len += this.ioStream.ReadByte();
            var inBuffer = new byte[len];
            this.ioStream.Read(inBuffer, 0, len);

            return this.streamEncoding.GetString(inBuffer);
        }

        public int WriteString(string outString)
        {
            byte[] outBuffer = this.streamEncoding.GetBytes(outString);
            int len = outBuffer.Length;
            // The length prefix holds at most 65535, so longer text is cut to that many bytes.
            if (len > UInt16.MaxValue)
            {
                len = (int)UInt16.MaxValue;
            }

            this.ioStream.WriteByte((byte)(len / 256));
            this.ioStream.WriteByte((byte)(len & 255));
            this.ioStream.Write(outBuffer, 0, len);
            this.ioStream.Flush();

            // Returns the full encoded length plus the two prefix bytes, even when the written
            // text was cut.
            return outBuffer.Length + 2;
        }
    }
}
