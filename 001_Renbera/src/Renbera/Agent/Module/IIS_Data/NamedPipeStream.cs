/*
 * Wraps a client-side NamedPipeClientStream as a plain Stream. The constructor splits the path
 * into a server and a pipe name, maps the FileAccess value to a pipe direction and connects at
 * once. Read, Write and Flush pass straight through to the pipe, while seeking, length and
 * position are unsupported. Disposing this stream also disposes the pipe.
 */
using System;
using System.IO;
using System.IO.Pipes;

namespace Renbera.Agent.Module.IIS_Data
{
    /// <summary>
    /// Client end of a named pipe given by its full path (\\server\pipe\name), opened at once in
    /// the constructor. Opening throws when no server takes the connection within ConnectTimeout.
    /// </summary>
    public class NamedPipeStream : Stream
    {
        /// <summary>
        /// Milliseconds, as passed to Connect(int), which throws TimeoutException when no server
        /// accepts the connection in time.
        /// </summary>
        private const int ConnectTimeout = 1000;

        private readonly NamedPipeClientStream pipe;

        public NamedPipeStream(string pipePath, FileAccess mode)
        {
            // "\\.\pipe\aim_iispipe_v2" gives server "." and pipe "aim_iispipe_v2".
            string[] parts = pipePath.TrimStart('\\').Split('\\');
            // With fewer than three parts there is no server segment, so the local machine is
            // used: "pipe\x" and "x" both give server "." and name "x".
            string server = parts.Length > 2 ? parts[0] : ".";
            string name = parts[parts.Length - 1];
            // Read maps to In and Write to Out; ReadWrite, or any other value, maps to InOut.
            PipeDirection direction = mode == FileAccess.Read ? PipeDirection.In : mode == FileAccess.Write ? PipeDirection.Out : PipeDirection.InOut;
            pipe = new NamedPipeClientStream(server, name, direction);
            try
            {
                pipe.Connect(ConnectTimeout);
            }
            catch
            {
                // No instance reaches the caller when the constructor throws, so the half-built
                // client must be released here or its handle leaks.
                pipe.Dispose();
                throw;
            }
        }

        public override bool CanRead => pipe.CanRead;
        public override bool CanSeek => false;
        public override bool CanWrite => pipe.CanWrite;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() => pipe.Flush();
        public override int Read(byte[] buffer, int offset, int count) => pipe.Read(buffer, offset, count);
        public override void Write(byte[] buffer, int offset, int count) => pipe.Write(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            // Only on an explicit Dispose; finalization leaves the pipe to its own finalizer.
            if (disposing) pipe.Dispose();
            base.Dispose(disposing);
        }
    }
}
