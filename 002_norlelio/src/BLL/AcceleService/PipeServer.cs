/*
 * Hosts named-pipe servers and re-raises their events on the thread context captured when it was
 * constructed. Start creates an InternalPipeServer for the pipe name and stores it in a concurrent
 * dictionary under the server's Id. It subscribes to the server's connect, disconnect and message
 * events. Each handler posts the matching public event to the captured context. A disconnect also
 * stops and removes the server registered under the disconnect's ClientId. Stop detaches, stops
 * and forgets every server, and SendMessage forwards to one server chosen by Id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using briredor.Extension;
using briredor.Tools;

namespace norlelio.BLL.AcceleService
{
    public class PipeServer

    {
        private readonly string _pipeName;
        /// <summary>
        /// AsyncOperationManager supplies the constructing thread's context, or a default one that
        /// posts to the thread pool when that thread has none.
        /// </summary>
        private readonly SynchronizationContext _synchronizationContext;
        /// <summary>
        /// Keyed by each server's Id. Entries are added by Start and removed from inside a server
        /// event handler as well as by Stop.
        /// </summary>
        private readonly IDictionary<string, ICommunicationServer> _servers;
        /// <summary>
        /// Passed unchanged to each InternalPipeServer.
        /// </summary>
        private const int MaxNumberOfServerInstances = 10;


        /// <summary>
        /// Uses a new GUID string as the pipe name, so clients must learn the name through
        /// ServerId.
        /// </summary>
        public PipeServer() : this(Guid.NewGuid().ToString())
        {
        }

        public PipeServer(string pipName)
        {
            _pipeName = pipName;
            // This library relies on windows event messages which are delivered via
            // the same thread that the message is created on.  As such we need to cache
            // context of the calling thread.
            _synchronizationContext = AsyncOperationManager.SynchronizationContext;
            _servers = new ConcurrentDictionary<string, ICommunicationServer>();
        }

        public string ServerId => _pipeName;

        /// <summary>
        /// 开启命名管道
        /// </summary>
        public void Start()
        {
            StartNamedPipeServer();
        }

        /// <summary>
        /// 关闭命名管道
        /// </summary>
        public void Stop()
        {
            // A failure in one server is logged and the loop continues, so every server gets a
            // stop attempt before the dictionary is cleared.
            foreach (var server in _servers.Values)
            {
                try
                {
                    UnregisterFromServerEvents(server);
                    server.Stop();
                }
                catch (Exception ex)
                {
                    ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name);
                }

            }

            _servers.Clear();
        }

        private void StartNamedPipeServer()
        {
            // Each call adds another server for the same pipe name under that server's own Id. Its
            // handlers stay attached until StopNamedPipeServer or Stop removes them.
            var server = new InternalPipeServer(_pipeName, MaxNumberOfServerInstances);
            _servers[server.Id] = server;

            server.ClientConnectedEvent += ClientConnectedHandler;
            server.ClientDisconnectedEvent += ClientDisconnectedHandler;
            server.MessageReceivedEvent += MessageReceivedHandler;

            server.Start();
        }

        private void StopNamedPipeServer(string id)
        {
            ICommunicationServer server = null;

            // The id comes from a disconnect's ClientId. When no server is registered under it,
            // nothing is stopped.
            if (_servers.TryGetValue(id, out server))
            {
                UnregisterFromServerEvents(server);
                server.Stop();
                _servers.Remove(id);
            }
        }

        /// <summary>
        /// Sends to the server registered under ID and returns that server's task; an unknown id
        /// sends nothing and its task completes as failed.
        /// </summary>
        public Task<TaskResult> SendMessage(string ID, string message)
        {
            var taskCompletionSource = new TaskCompletionSource<TaskResult>();
            if (_servers.Keys.Contains(ID))
            {
                var server = _servers[ID];
                // A key that maps to null also falls through to the failed result.
                if (server != null)
                    return server.SendMessage(message);
            }
            taskCompletionSource.SetResult(new TaskResult { IsSuccess = false, ErrorMessage = "no server " + ID });
            return taskCompletionSource.Task;
        }


        /// <summary>
        /// 消息接收
        /// </summary>
        public event EventHandler<MessageReceivedEventArgs> MessageReceivedEvent;

        /// <summary>
        /// 客户端连接
        /// </summary>
        public event EventHandler<ClientConnectedEventArgs> ClientConnectedEvent;

        /// <summary>
        /// 客户端断开连接
        /// </summary>
        public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnectedEvent;

        private void UnregisterFromServerEvents(ICommunicationServer server)
        {
            server.ClientConnectedEvent -= ClientConnectedHandler;
            server.ClientDisconnectedEvent -= ClientDisconnectedHandler;
            server.MessageReceivedEvent -= MessageReceivedHandler;
        }

        private void OnMessageReceived(MessageReceivedEventArgs eventArgs)
        {
            // Post queues the raise on the captured context, so subscribers run there
            // asynchronously rather than on the thread that raised the server event.
            _synchronizationContext.Post(e => MessageReceivedEvent.SafeInvoke(this, (MessageReceivedEventArgs)e), eventArgs);
        }

        private void OnClientConnected(ClientConnectedEventArgs eventArgs)
        {
            _synchronizationContext.Post(e => ClientConnectedEvent.SafeInvoke(this, (ClientConnectedEventArgs)e), eventArgs);
        }

        private void OnClientDisconnected(ClientDisconnectedEventArgs eventArgs)
        {
            _synchronizationContext.Post(e => ClientDisconnectedEvent.SafeInvoke(this, (ClientDisconnectedEventArgs)e), eventArgs);
        }

        private void ClientConnectedHandler(object sender, ClientConnectedEventArgs eventArgs)
        {
            OnClientConnected(eventArgs);
        }

        private void ClientDisconnectedHandler(object sender, ClientDisconnectedEventArgs eventArgs)
        {
            // Subscribers are notified before the server registered under that ClientId is stopped
            // and removed.
            OnClientDisconnected(eventArgs);
            StopNamedPipeServer(eventArgs.ClientId);
        }

        private void MessageReceivedHandler(object sender, MessageReceivedEventArgs eventArgs)
        {
            OnMessageReceived(eventArgs);
        }
    }
}
