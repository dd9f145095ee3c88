// Stand-in for the NamedPipeWrapper library (not served by any registry here): only the members this client calls.
// Messages cross the pipe as length-prefixed frames written by BinaryFormatter.
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace NamedPipeWrapper
{
    public delegate void ConnectionEventHandler<TRead, TWrite>(NamedPipeConnection<TRead, TWrite> connection)
        where TRead : class
        where TWrite : class;

    public delegate void ConnectionMessageEventHandler<TRead, TWrite>(NamedPipeConnection<TRead, TWrite> connection, TRead message)
        where TRead : class
        where TWrite : class;

    public delegate void PipeExceptionEventHandler(Exception exception);

    public class NamedPipeConnection<TRead, TWrite>
        where TRead : class
        where TWrite : class
    {
        private readonly PipeStream _stream;
        private readonly BinaryFormatter _formatter = new BinaryFormatter();
        private readonly object _writeLock = new object();
        private int _closed;

        internal event ConnectionMessageEventHandler<TRead, TWrite> ReceiveMessage;
        internal event ConnectionEventHandler<TRead, TWrite> Disconnected;
        internal event PipeExceptionEventHandler Error;

        internal NamedPipeConnection(PipeStream stream)
        {
            _stream = stream;
        }

        public bool IsConnected => _closed == 0 && _stream.IsConnected;

        /// <summary>
        /// Writes the frame at once on the caller's thread, under a lock so frames from different
        /// threads do not interleave; the library instead queues messages and writes them on the
        /// connection's own thread.
        /// </summary>
        internal void PushMessage(TWrite message)
        {
            var buffer = new MemoryStream();
            _formatter.Serialize(buffer, message);
            var frame = buffer.ToArray();
            lock (_writeLock)
            {
                // The length is written in host byte order, where the library uses network order,
                // so only this stub's own reader parses these frames.
                _stream.Write(BitConverter.GetBytes(frame.Length), 0, 4);
                _stream.Write(frame, 0, frame.Length);
                _stream.Flush();
            }
        }

        internal void Open()
        {
            new Thread(ReadLoop) { IsBackground = true, Name = "NamedPipeConnection" }.Start();
        }

        internal void Close()
        {
            if (Interlocked.Exchange(ref _closed, 1) == 0)
            {
                _stream.Dispose();
                Disconnected?.Invoke(this);
            }
        }

        private void ReadLoop()
        {
            try
            {
                var header = new byte[4];
                while (ReadExactly(header))
                {
                    var frame = new byte[BitConverter.ToInt32(header, 0)];
                    if (!ReadExactly(frame))
                    {
                        break;
                    }
                    try
                    {
                        ReceiveMessage?.Invoke(this, (TRead)_formatter.Deserialize(new MemoryStream(frame)));
                    }
                    catch (Exception e)
                    {
                        // A bad message or a failing handler is reported; the frames after it are still read.
                        Error?.Invoke(e);
                    }
                }
            }
            catch (Exception e)
            {
                if (_closed == 0)
                {
                    Error?.Invoke(e);
                }
            }
            Close();
        }

        private bool ReadExactly(byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = _stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }
    }
}
