// Stand-in for the NamedPipeWrapper library (not served by any registry here): only the members this client calls.
// Connects to a NamedPipeServer by pipe name and, with AutoReconnect, connects again after the pipe drops.
using System;
using System.IO.Pipes;
using System.Threading;

namespace NamedPipeWrapper
{
    public class NamedPipeClient<TReadWrite> where TReadWrite : class
    {
        private readonly string _pipeName;
        private NamedPipeConnection<TReadWrite, TReadWrite> _connection;
        private TimeSpan _connectTimeout;

        public bool AutoReconnect { get; set; }

        public event ConnectionMessageEventHandler<TReadWrite, TReadWrite> ServerMessage;
        public event ConnectionEventHandler<TReadWrite, TReadWrite> Disconnected;
        public event PipeExceptionEventHandler Error;

        public NamedPipeClient(string pipeName)
        {
            _pipeName = pipeName;
        }

        /// <summary>
        /// Connects in the background; a connection not made within connectTimeout is reported through Error.
        /// </summary>
        public void Start(TimeSpan connectTimeout)
        {
            _connectTimeout = connectTimeout;
            new Thread(Connect) { IsBackground = true, Name = "NamedPipeClient" }.Start();
        }

        public void PushMessage(TReadWrite message)
        {
            _connection?.PushMessage(message);
        }

        private void Connect()
        {
            do
            {
                var stream = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                try
                {
                    stream.Connect((int)_connectTimeout.TotalMilliseconds);
                }
                catch (Exception e)
                {
                    stream.Dispose();
                    Error?.Invoke(e);
                    continue;
                }
                var connection = new NamedPipeConnection<TReadWrite, TReadWrite>(stream);
                connection.ReceiveMessage += (c, m) => ServerMessage?.Invoke(c, m);
                connection.Error += e => Error?.Invoke(e);
                connection.Disconnected += OnDisconnected;
                _connection = connection;
                connection.Open();
                return;
            } while (AutoReconnect);
        }

        private void OnDisconnected(NamedPipeConnection<TReadWrite, TReadWrite> connection)
        {
            _connection = null;
            Disconnected?.Invoke(connection);
            if (AutoReconnect)
            {
                Connect();
            }
        }
    }
}
