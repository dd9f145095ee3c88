/*
 * Serves one named-pipe connection in message mode. Start begins an asynchronous wait; the connect
 * callback raises ClientConnectedEvent and starts a read loop, and each complete message is
 * decoded as UTF-8 and raised through MessageReceivedEvent. SendMessage writes UTF-8 text and
 * reports the outcome through a Task. A zero-byte read raises ClientDisconnectedEvent and calls
 * Stop, which closes and disposes the stream, so an instance handles one connection. The
 * _isStopping flag, checked before and inside a lock, keeps callbacks that finish late away from a
 * closed stream.
 */
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using briredor.Tools;

namespace norlelio.BLL.AcceleService
{
    internal class InternalPipeServer : ICommunicationServer
    {
        private readonly NamedPipeServerStream _pipeServer;

        /// <summary>
        /// Set by Stop and never cleared. The callbacks test it so they drop their work once
        /// teardown has begun.
        /// </summary>
        private bool _isStopping;

        //应该锁一个与实例相关的变量
        private readonly object _lockingObject = new object();

        /// <summary>
        /// Byte size of each read. A message longer than this arrives over several reads, which
        /// EndReadCallBack joins.
        /// </summary>
        private const int BufferSize = 2048;

        public event EventHandler<ClientConnectedEventArgs> ClientConnectedEvent;

        public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnectedEvent;

        public event EventHandler<MessageReceivedEventArgs> MessageReceivedEvent;

        public readonly string Id;

        public string ServerId { get { return this.Id; } }

        /// <summary>
        /// maxNumberOfServerInstances caps how many server ends may share pipeName; this object
        /// owns one of them. The Asynchronous option is needed for the Begin/End calls below.
        /// </summary>
        public InternalPipeServer(string pipeName, int maxNumberOfServerInstances)
        {
            _pipeServer =
                new NamedPipeServerStream(
                    pipeName,
                    PipeDirection.InOut,
                    maxNumberOfServerInstances,
                    PipeTransmissionMode.Message,
                    PipeOptions.Asynchronous);

            Id = pipeName;
        }

        public void Start()
        {
            try
            {
                // Returns at once, and WaitForConnectionCallBack runs when a client connects.
                // Errors are logged, not thrown.
                _pipeServer.BeginWaitForConnection(WaitForConnectionCallBack, null);
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name);
            }
        }

        public void Stop()
        {
            // Set before the stream is closed so that callbacks already in flight skip
            // EndWaitForConnection and the disconnect handling.
            _isStopping = true;
            try
            {
                if (_pipeServer.IsConnected)
                {
                    _pipeServer.Disconnect();
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name);
            }
            finally
            {
                _pipeServer.Close();
                _pipeServer.Dispose();
            }
        }

        public Task<TaskResult> SendMessage(string message)
        {
            var taskCompletionSource = new TaskCompletionSource<TaskResult>();
            // With no client connected nothing is written, and the returned task completes as
            // failed.
            if (!_pipeServer.IsConnected)
            {
                taskCompletionSource.SetResult(new TaskResult { IsSuccess = false, ErrorMessage = "no client connected" });
            }
            else
            {
                var buffer = Encoding.UTF8.GetBytes(message);

                // The callback completes the task with EndWriteCallBack's success result, or with
                // the exception thrown by EndWrite or Flush.
                _pipeServer.BeginWrite(buffer, 0, buffer.Length, asyncResult =>
                {
                    try
                    {
                        taskCompletionSource.SetResult(EndWriteCallBack(asyncResult));
                    }
                    catch (Exception e)
                    {
                        taskCompletionSource.SetException(e);
                    }
                }, null);
            }
            return taskCompletionSource.Task;
        }

        private void BeginRead(Info info)
        {
            try
            {
                // Passes info as the state object, so EndReadCallBack keeps adding to the same
                // message.
                _pipeServer.BeginRead(info.Buffer, 0, BufferSize, EndReadCallBack, info);
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name);
            }
        }

        private void WaitForConnectionCallBack(IAsyncResult result)
        {
            if (!_isStopping)
            {
                // The flag is checked again after the lock is taken. The same lock serializes this
                // with the disconnect branch of EndReadCallBack.
                lock (_lockingObject)
                {
                    if (!_isStopping)
                    {
                        _pipeServer.EndWaitForConnection(result);
                        OnConnected();
                        // Each message starts with a fresh Info, so no decoder state or text
                        // carries over from the previous message.
                        BeginRead(new Info());
                    }
                }
            }
        }

        private void EndReadCallBack(IAsyncResult result)
        {
            int bytesRead;
            try
            {
                bytesRead = _pipeServer.EndRead(result);
            }
            catch (Exception) when (_isStopping)
            {
                // Stop closed the stream under this pending read; there is nothing left to read.
                return;
            }

            // A read of zero bytes means the client closed its end.
            if (bytesRead > 0)
            {
                var info = (Info)result.AsyncState;

                // The decoder holds the bytes of a character split between two reads until the
                // next read completes it.
                info.StringBuilder.Append(info.Chars, 0, info.Decoder.GetChars(info.Buffer, 0, bytesRead, info.Chars, 0));
                // In message mode IsMessageComplete is false while the current message still has
                // bytes left. For example, a 5000-byte message arrives as reads of 2048, 2048 and
                // 904 bytes and raises one event.
                if (!_pipeServer.IsMessageComplete)
                {
                    BeginRead(info);
                    return;
                }

                // Trailing NUL characters are removed, so a message padded with zero bytes yields
                // only its text.
                var content = info.StringBuilder.ToString().TrimEnd('\0');
                OnMessageReceived(content);
                BeginRead(new Info());
            }
            else
            {
                if (!_isStopping)
                {
                    lock (_lockingObject)
                    {
                        if (!_isStopping)
                        {
                            OnDisconnected();

                            // Closing here means the server does not wait for another client.
                            Stop();
                        }
                    }
                }
            }
        }

        private void OnMessageReceived(string message)
        {
            if (MessageReceivedEvent != null)
            {
                MessageReceivedEvent(this, new MessageReceivedEventArgs { Message = message });
            }
        }

        private TaskResult EndWriteCallBack(IAsyncResult asyncResult)
        {
            _pipeServer.EndWrite(asyncResult);
            _pipeServer.Flush();

            return new TaskResult { IsSuccess = true };
        }

        private void OnConnected()
        {
            if (ClientConnectedEvent != null)
            {
                ClientConnectedEvent(this, new ClientConnectedEventArgs { ClientId = Id });
            }
        }

        private void OnDisconnected()
        {
            if (ClientDisconnectedEvent != null)
            {
                ClientDisconnectedEvent(this, new ClientDisconnectedEventArgs { ClientId = Id });
            }
        }

        /// <summary>
        /// One message in progress: the raw read buffer, its decoder and the text gathered so far.
        /// </summary>
        private class Info
        {
            public readonly byte[] Buffer;

            public readonly char[] Chars;

            public readonly Decoder Decoder;

            public readonly StringBuilder StringBuilder;

            public Info()
            {
                Buffer = new byte[BufferSize];
                // Sized for the most characters BufferSize bytes can decode to, so GetChars cannot
                // overrun it.
                Chars = new char[Encoding.UTF8.GetMaxCharCount(BufferSize)];
                Decoder = Encoding.UTF8.GetDecoder();
                StringBuilder = new StringBuilder();
            }
        }
    }
}
