/*
 * Declares the server side of a communication contract built on ICommunication: it exposes a
 * ServerId and raises events when a message arrives or a client connects or disconnects.
 */
using System;
using NamedPipeWrapper;
using norlelio.Config;
using System.Net.Sockets;

namespace norlelio.BLL.AcceleService
{
    /// <summary>
    /// 通讯服务端
    /// </summary>
    public interface ICommunicationServer : ICommunication
    {
        string ServerId { get; }

        event EventHandler<MessageReceivedEventArgs> MessageReceivedEvent;
        event EventHandler<ClientConnectedEventArgs> ClientConnectedEvent;
        event EventHandler<ClientDisconnectedEventArgs> ClientDisconnectedEvent;
    }
}
