/*
 * Adapts the multi-connection MultiSocket base to exactly one TCP connection, made either by
 * connecting to a remote endpoint or by adopting a socket that is already connected. Each
 * constructor registers the socket, keeps its SOCK_ID and fetches its send queue; receiving starts
 * only when StartReceive is called. Base callbacks for errors and received tokens go to the
 * delegates given at construction, while accept and custom events are not expected.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace LansaLin.Sock
{
    internal class SingleSocket<TSendQueue> : MultiSocket<TSendQueue> where TSendQueue : BaseSendQueue<TSendQueue>, new()
    {
        public delegate void DelegateOnError(Exception e);
        public delegate void DelegateOnRecv(TOKEN_ID TokId, byte[] bytes);

        /// <summary>
        /// Outgoing data queue for this connection, fetched after registration.
        /// </summary>
        public readonly TSendQueue SendQueue;

        /// <summary>
        /// Identifies the one registered connection; it is cleared before the socket is disposed.
        /// </summary>
        private SOCK_ID mySockId;
        private readonly DelegateOnError myOnError;
        private readonly DelegateOnRecv myOnRecv;

        public SingleSocket(string SockName, IPEndPoint RemoteEndPoint, DelegateOnError OnError, DelegateOnRecv OnRecv)
            : base(SockName)
        {
            myOnError = OnError;
            myOnRecv = OnRecv;
            ConnectTo(RemoteEndPoint, null);
            SendQueue = base.GetSendQueue(mySockId);
        }
        public SingleSocket(string SockName, IPEndPoint RemoteEndPoint, IPAddress LocalIpAddress, DelegateOnError OnError, DelegateOnRecv OnRecv)
            : base(SockName)
        {
            myOnError = OnError;
            myOnRecv = OnRecv;
            ConnectTo(RemoteEndPoint, LocalIpAddress);
            SendQueue = base.GetSendQueue(mySockId);
        }
        internal SingleSocket(string SockName, Socket connectedSocket, DelegateOnError OnError, DelegateOnRecv OnRecv)
            : base(SockName)
        {
            myOnError = OnError;
            myOnRecv = OnRecv;
            try
            {
                if (connectedSocket == null || !connectedSocket.Connected)
                    throw new ArgumentException("Connected socket required", "connectedSocket");

                // KeepAlive is enabled on adopted sockets, just as on sockets this class connects
                // itself.
                connectedSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);

                mySockId = RegisterClientSocket(connectedSocket, SockName, null);
                SendQueue = base.GetSendQueue(mySockId);
            }
            catch
            {
                // On failure the adopted socket is disposed as well, so the caller must not reuse
                // it.
                if (connectedSocket != null)
                    connectedSocket.Dispose();
                FreeRessources();
                throw;
            }
        }
        private void ConnectTo(IPEndPoint RemoteEndPoint, IPAddress LocalIpAddress)
        {
            Socket mySocket = null;
            try
            {
                // Only IPv4 TCP sockets are created.
                mySocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                // A local address binds the outgoing connection to that address with an ephemeral
                // port.
                if (LocalIpAddress != null)
                    mySocket.Bind(new IPEndPoint(LocalIpAddress, 0));
                mySocket.Connect(RemoteEndPoint);
                mySocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                D.Write(D.LEVEL.NO_FILE, "Socket Connected = " + mySocket.LocalEndPoint.ToString() + " => " + mySocket.RemoteEndPoint.ToString());

                mySockId = RegisterClientSocket(mySocket, SockName, null);
            }
            catch (SocketException e)
            {
                // Socket failures release the socket and the base resources, then become a
                // LansaLin error code derived from the socket name and the socket error.
                Utils.SafeDispose(ref mySocket);
                FreeRessources();
                throw new LansaLinException(LansaLinErrorCodeExtension.ConnectionFailureCode(SockName, e.SocketErrorCode));
            }
            catch (Exception e)
            {
                Utils.SafeDispose(ref mySocket);
                FreeRessources();
                throw e;
            }
        }

        /// <summary>
        /// True for errors meaning the server could not be reached: refused, timed out, host not
        /// found, or host or network unreachable or down. Any other error gives false.
        /// </summary>
        internal static bool IsServerUnavailable(SocketError error)
        {
            return (
                error == SocketError.ConnectionRefused ||
                error == SocketError.TimedOut ||
                error == SocketError.HostNotFound ||
                error == SocketError.HostUnreachable ||
                error == SocketError.NetworkUnreachable ||
                error == SocketError.NetworkDown);
        }

        protected sealed override void PreSocketDispose()
        {
            mySockId = null;
        }
        protected sealed override void PostSocketDispose()
        {
        }
        /// <summary>
        /// A single outgoing or adopted connection never accepts peers.
        /// </summary>
        protected sealed override bool OnAccept(SOCK_ID SockId, TSendQueue SendQueue)
        {
            D.NeverHere();
            return true;
        }
        protected sealed override void OnError(SOCK_ID SockId, TSendQueue SendQueue, Exception e)
        {
            if (myOnError != null)
                myOnError(e);
        }
        protected sealed override void OnRecv(SOCK_ID SockId, TOKEN_ID TokId, byte[] bytes)
        {
            if (myOnRecv != null)
                myOnRecv(TokId, bytes);
        }
        protected override void OnCustom(object obj)
        {
            D.NeverHere();
        }
        /// <summary>
        /// Starts receiving on the one registered connection; BaseClient calls this after
        /// construction.
        /// </summary>
        public void StartReceive()
        {
            StartReceive(mySockId);
        }
        public IPEndPoint RemoteEndPoint { get { return mySockId.RemoteEndPoint; } }
        public IPAddress RemoteAddress { get { return mySockId.RemoteAddress; } }
    }
}
