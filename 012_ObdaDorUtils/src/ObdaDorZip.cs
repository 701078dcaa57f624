using System.IO;
using System.IO.Compression;
using System.Text;

namespace ObdaDor.Utils
{
    public static class ObdaDorZip
    {
        /// <summary>
        /// Deflates the UTF-8 bytes of the text.
        /// </summary>
        public static byte[] ZipDeflate(string text)
        {
            // Null becomes empty text, which still gives a valid deflate stream.
            byte[] data = Encoding.UTF8.GetBytes(text ?? string.Empty);
            using (MemoryStream output = new MemoryStream())
            {
                using (DeflateStream deflate = new DeflateStream(output, CompressionMode.Compress))
                {
                    deflate.Write(data, 0, data.Length);
                }
                // The DeflateStream is disposed first so its final block is written to output. The
                // result is raw deflate with no zlib or gzip header.
                return output.ToArray();
            }
        }
    }
}
