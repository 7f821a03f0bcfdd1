/*
 * Base for clients that exchange versioned manager packets over one SingleSocket, either connected
 * out to an endpoint or adopted from an accepted socket. Command sends a request. For commands
 * with the return flag, it blocks until OnRecvCallback stores the MANAGER_ACK payload and signals
 * myManagerAckEvent. Incoming MANAGER packets are version-checked and passed to the derived
 * OnClientCommand. Close and disposal set the event to release a waiting caller, which then sees
 * myClosed and throws.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Concurrent;
using System.Threading;
using LansaLin.Sock;

namespace LansaLin.ServerTools
{
    internal abstract class BaseClient : DisposableClass
    {
        protected readonly object LOCK_OBJ = new object();
        private SingleSocket<SimpleSendQueue> mySocket;
        /// <summary>
        /// Every incoming MANAGER packet must begin with this value, or it is dropped.
        /// </summary>
        private readonly Int32 myVersion;
        /// <summary>
        /// True only for the accepted-socket constructor; it limits how long Command waits for an
        /// acknowledgement.
        /// </summary>
        private readonly bool reverseConnection;
        private bool myClosed;
        /// <summary>
        /// Written by the receive thread just before the event is set; Command reads it and then
        /// clears it.
        /// </summary>
        private byte[] myManagerAckBuf;
        private AutoResetEvent myManagerAckEvent;
        protected abstract void _Dispose();
        protected abstract void OnClientCommand(SERVER_TOOLS_CMD cmd, GetBuffer buf);
        public bool Closed { get { return myClosed; } }
        public BaseClient(IPEndPoint ep, int version)
        {
            myVersion = version;
            myClosed = false;
            mySocket = new SingleSocket<SimpleSendQueue>(GetType().Name, ep, OnErrorCallback, OnRecvCallback);

            myManagerAckEvent = new AutoResetEvent(false);
            myManagerAckBuf = null;

            // Receiving starts at once, before any derived constructor body has run, so callbacks
            // can arrive early.
            mySocket.StartReceive();
        }
        /// <summary>
        /// Receiving is not started here; it begins when the derived class calls
        /// StartAcceptedConnection.
        /// </summary>
        protected BaseClient(Socket connectedSocket, int version)
        {
            myVersion = version;
            reverseConnection = true;
            myManagerAckEvent = new AutoResetEvent(false);
            try
            {
                mySocket = new SingleSocket<SimpleSendQueue>(GetType().Name, connectedSocket, OnErrorCallback, OnRecvCallback);
            }
            catch
            {
                // If the socket wrapper cannot be built, the event is disposed before the
                // exception propagates.
                Utils.SafeDispose(ref myManagerAckEvent);
                throw;
            }
        }
        protected void StartAcceptedConnection()
        {
            mySocket.StartReceive();
        }
        protected sealed override void FreeRessources()
        {
            myClosed = true;
            if (myManagerAckEvent != null)
            {
                // Setting the event wakes a thread blocked in Command, which then sees myClosed
                // and throws. The event may already have been disposed by Close.
                try
                {
                    myManagerAckEvent.Set();
                }
                catch (ObjectDisposedException)
                {
                }
            }
            Utils.SafeDispose(ref mySocket);
            Utils.SafeDispose(ref myManagerAckEvent);
            _Dispose();
        }
        //If cmd == SERVER_TOOLS_CMD.xxxxxx_WITH_RETURN, it returns client acknowledge packet
        //else returns null
        protected GetBuffer Command(SERVER_TOOLS_CMD cmd, PutBuffer buf)
        {
            if (mySocket == null)
                throw new LansaLinException(LANSALIN_ERROR_CODE.MANAGER_SOCKET_CLOSED);
            if (mySocket.SendQueue == null)
                throw new LansaLinException(LANSALIN_ERROR_CODE.MANAGER_SOCKET_CLOSED);

            // The lock allows only one outstanding command, so the single ack buffer and the
            // auto-reset event pair each reply with its request.
            lock (LOCK_OBJ)
            {
                if (myClosed)
                    throw new LansaLinException(LANSALIN_ERROR_CODE.MANAGER_SOCKET_CLOSED);

                try
                {
                    byte[] bytes = buf.ToByteArray(TOKEN_ID.MANAGER);
                    mySocket.SendQueue.Enqueue(bytes);
                    if ((cmd & SERVER_TOOLS_CMD.NEED_RETURN_FLAG) == 0)
                        return null;

                    if (reverseConnection)
                    {
                        // Accepted connections wait at most 15 seconds; on timeout the client
                        // disposes its socket and reports the socket as closed.
                        if (!myManagerAckEvent.WaitOne(15000))
                        {
                            myClosed = true;
                            Utils.SafeDispose(ref mySocket);
                            throw new LansaLinException(LANSALIN_ERROR_CODE.MANAGER_SOCKET_CLOSED);
                        }
                    }
                    else
                        myManagerAckEvent.WaitOne();
                    // A wake-up caused by Close or disposal leaves myClosed set, which tells it
                    // apart from a real acknowledgement.
                    if (myClosed)
                        throw new LansaLinException(LANSALIN_ERROR_CODE.MANAGER_SOCKET_CLOSED);
                    GetBuffer ret = new GetBuffer(myManagerAckBuf);
                    myManagerAckBuf = null;
                    return ret;
                }
                catch(Exception e)
                {
                    // Any failure after the client has closed is reported as a closed socket
                    // rather than as the underlying exception.
                    if (myClosed)
                        throw new LansaLinException(LANSALIN_ERROR_CODE.MANAGER_SOCKET_CLOSED);
                    throw e;
                }
            }
        }
        public void Start()
        {
        }
        private void OnErrorCallback(Exception e)
        {
            D.Write(D.LEVEL.NOTICE, GetType().Name + ".OnErrorCallback()");
            // A socket error closes the client, which releases any Command that is waiting.
            Close();
        }
        private void OnRecvCallback(TOKEN_ID TokId, byte[] bytes)
        {
            switch (TokId)
            {
                case TOKEN_ID.MANAGER:
                    {
                        GetBuffer gb = new GetBuffer(bytes);
                        int ver = gb.Get32();
                        SERVER_TOOLS_CMD cmd = gb.GetEnum<SERVER_TOOLS_CMD>();
                        // The command code is read before the version check; on a mismatch the
                        // packet is logged and dropped.
                        if (ver != myVersion)
                        {
                            D.Write(D.LEVEL.ERROR, "HOST_MANAGER_VERSION is not valid");
                            return;
                        }
                        try
                        {
                            OnClientCommand(cmd, gb);
                            // Handlers are expected to consume the whole payload; handler
                            // exceptions are logged and do not reach the socket.
                            D.Assert(gb.Remain == 0);
                        }
                        catch(Exception e)
                        {
                            D.Dump(D.LEVEL.ERROR, e);
                        }
                    }
                    break;
                case TOKEN_ID.MANAGER_ACK:
                    {
                        myManagerAckBuf = bytes;
                        myManagerAckEvent.Set();
                    }
                    break;
                default:
                    D.NeverHere();
                    break;
            }
        }
        public void Close()
        {
            myClosed = true;
            if (myManagerAckEvent != null)
            {
                myManagerAckEvent.Set();
                // Close disposes only the event; the socket remains until disposal.
                Utils.SafeDispose(ref myManagerAckEvent);
            }
        }
    }
}
