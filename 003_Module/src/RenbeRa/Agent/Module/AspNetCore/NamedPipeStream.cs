/*
 * Adapts a NamedPipeClientStream to the Stream contract: the constructor connects at once, reads,
 * writes and flushes go straight to the pipe, and every seek, length or position member throws
 * NotSupportedException, since a pipe has no position.
 */
using System.IO;
using System.IO.Pipes;

namespace RenbeRa.Agent.Module.AspNetCore
{
    /// <summary>
    /// A client stream on a local named pipe given by its path (\\.\pipe\name). Opening fails when
    /// no server takes the connection within a second.
    /// </summary>
    public class NamedPipeStream : Stream
    {
        private const int ConnectTimeout = 1000;
        private NamedPipeClientStream pipe;

        public NamedPipeStream(string pipePath, FileAccess mode)
        {
            Open(pipePath, mode);
        }

        public void Open(string pipePath, FileAccess mode)
        {
            // FileAccess.Read maps to PipeDirection.In, Write to Out, and ReadWrite to InOut.
            PipeDirection direction = mode == FileAccess.Read ? PipeDirection.In : mode == FileAccess.Write ? PipeDirection.Out : PipeDirection.InOut;
            // Only the text after the last backslash names the pipe, so \\.\pipe\abc connects to
            // abc on the local machine; a path with no backslash gives index -1 + 1 = 0 and is
            // used whole.
            pipe = new NamedPipeClientStream(".", pipePath.Substring(pipePath.LastIndexOf('\\') + 1), direction);
            pipe.Connect(ConnectTimeout);
        }

        public override bool CanRead => pipe.CanRead;
        public override bool CanSeek => false;
        public override bool CanWrite => pipe.CanWrite;
        public override long Length => throw new System.NotSupportedException();
        public override long Position { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
        public override void Flush() => pipe.Flush();
        public override int Read(byte[] buffer, int offset, int count) => pipe.Read(buffer, offset, count);
        public override void Write(byte[] buffer, int offset, int count) => pipe.Write(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => throw new System.NotSupportedException();
        public override void SetLength(long value) => throw new System.NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            // The pipe is released only on explicit disposal, not on the finalizer path, where
            // other managed objects must not be touched.
            if (disposing)
                pipe.Dispose();
            base.Dispose(disposing);
        }
    }
}
