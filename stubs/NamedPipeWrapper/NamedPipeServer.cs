// Stand-in for the NamedPipeWrapper library (not served by any registry here): only the members this client calls.
// Waits for clients on one pipe name; every client gets its own connection over System.IO.Pipes.
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Threading;

namespace NamedPipeWrapper
{
    public class NamedPipeServer<TReadWrite> where TReadWrite : class
    {
        private readonly string _pipeName;
        private readonly List<NamedPipeConnection<TReadWrite, TReadWrite>> _connections = new List<NamedPipeConnection<TReadWrite, TReadWrite>>();
        private volatile bool _stopped;

        public event ConnectionEventHandler<TReadWrite, TReadWrite> ClientConnected;
        public event ConnectionMessageEventHandler<TReadWrite, TReadWrite> ClientMessage;
        public event PipeExceptionEventHandler Error;

        public NamedPipeServer(string pipeName)
        {
            _pipeName = pipeName;
        }

        public void Start()
        {
            _stopped = false;
            new Thread(ListenLoop) { IsBackground = true, Name = "NamedPipeServer" }.Start();
        }

        public void PushMessage(TReadWrite message)
        {
            foreach (var connection in Snapshot())
            {
                try
                {
                    connection.PushMessage(message);
                }
                catch (Exception e)
                {
                    Error?.Invoke(e);
                }
            }
        }

        public void Stop()
        {
            _stopped = true;
            // A throwaway client ends the wait for a connection that is still pending.
            try
            {
                using (var wake = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut))
                {
                    wake.Connect(500);
                }
            }
            catch (Exception)
            {
            }
            foreach (var connection in Snapshot())
            {
                connection.Close();
            }
        }

        private List<NamedPipeConnection<TReadWrite, TReadWrite>> Snapshot()
        {
            lock (_connections)
            {
                return new List<NamedPipeConnection<TReadWrite, TReadWrite>>(_connections);
            }
        }

        private void ListenLoop()
        {
            while (!_stopped)
            {
                NamedPipeServerStream stream = null;
                try
                {
                    // Each client is served on this same pipe name, whereas the library uses it
                    // only for a handshake and then moves each client to a separate data pipe, so
                    // clients of the real library cannot talk to this stub.
                    stream = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    stream.WaitForConnection();
                }
                catch (Exception e)
                {
                    stream?.Dispose();
                    Error?.Invoke(e);
                    Thread.Sleep(100);
                    continue;
                }
                if (_stopped)
                {
                    stream.Dispose();
                    break;
                }
                var connection = new NamedPipeConnection<TReadWrite, TReadWrite>(stream);
                connection.ReceiveMessage += (c, m) => ClientMessage?.Invoke(c, m);
                connection.Error += e => Error?.Invoke(e);
                connection.Disconnected += c =>
                {
                    lock (_connections)
                    {
                        _connections.Remove(c);
                    }
                };
                lock (_connections)
                {
                    _connections.Add(connection);
                }
                ClientConnected?.Invoke(connection);
                connection.Open();
            }
        }
    }
}
