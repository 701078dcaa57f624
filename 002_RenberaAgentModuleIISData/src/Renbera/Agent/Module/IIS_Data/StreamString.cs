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
            // The peer closed the stream before a length arrived: no more strings.
            if (len < 0)
                return null;
            var inBuffer = new byte[len];
            // A frame may arrive in several pieces: read until all of it is in, or the stream ends.
            int read = 0, count;
            while (read < len && (count = this.ioStream.Read(inBuffer, read, len - read)) > 0)
                read += count;

            return this.streamEncoding.GetString(inBuffer);
        }

        public int WriteString(string outString)
        {
            byte[] outBuffer = this.streamEncoding.GetBytes(outString);
            int len = outBuffer.Length;
            // The length prefix holds at most 65535, so longer text is cut to 65534 bytes, a whole
            // number of UTF-16 code units.
            if (len > UInt16.MaxValue)
            {
                len = UInt16.MaxValue - 1;
            }

            this.ioStream.WriteByte((byte)(len / 256));
            this.ioStream.WriteByte((byte)(len & 255));
            this.ioStream.Write(outBuffer, 0, len);
            this.ioStream.Flush();

            // Returns the bytes written: the (cut) length plus the two prefix bytes.
            return len + 2;
        }
    }
}
