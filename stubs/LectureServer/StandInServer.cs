// Stand-in for the lecture servers: accepts on 127.0.0.1 with the client's own framing and answers the root login.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LansaLin;
using LansaLin.Sock;

namespace LectureServer
{
    /// <summary>One accepted connection, framed by the client's own SingleSocket.</summary>
    internal sealed class Peer
    {
        public SingleSocket<SimpleSendQueue> Socket;
        public Lecture.User User;
        public ulong Seq;

        public void Send(byte[] frame)
        {
            Socket.SendQueue.Enqueue(frame);
        }
    }

    public sealed class StandInServer : IDisposable
    {
        // RootClient4ClientUser's protocol version
        private const int ROOT_VERSION = 2053046304;

        private readonly List<TcpListener> myListeners = new List<TcpListener>();
        private readonly List<Peer> myPeers = new List<Peer>();
        private readonly Lecture myLecture = new Lecture();

        public int RootPort { get; }
        public int LecturePort { get; }

        /// <summary>Port 0 takes a free port; RootPort and LecturePort tell which.</summary>
        public StandInServer(int rootPort, int lecturePort)
        {
            RootPort = Listen(rootPort, OnRootRecv, delegate { });
            LecturePort = Listen(lecturePort, myLecture.OnRecv, myLecture.OnClosed);
        }

        private int Listen(int port, Action<Peer, TOKEN_ID, byte[]> onRecv, Action<Peer> onClosed)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            myListeners.Add(listener);
            Thread accept = new Thread(delegate ()
            {
                while (true)
                {
                    Socket socket;
                    try { socket = listener.AcceptSocket(); }
                    catch { return; }
                    Peer peer = new Peer();
                    peer.Socket = new SingleSocket<SimpleSendQueue>("LectureServer", socket,
                        e => Closed(peer, onClosed), (tok, bytes) => onRecv(peer, tok, bytes));
                    lock (myPeers) myPeers.Add(peer);
                    peer.Socket.StartReceive();
                }
            });
            accept.IsBackground = true;
            accept.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private void Closed(Peer peer, Action<Peer> onClosed)
        {
            lock (myPeers) myPeers.Remove(peer);
            onClosed(peer);
        }

        /// <summary>
        /// ROOT_SERVER_USER_LOGIN_4_RENT (RootClient4ClientUser.UserLogin4Rent): OK, this machine's
        /// lecture endpoint, teacher by the level given, and a fresh credential for the login id.
        /// </summary>
        private void OnRootRecv(Peer peer, TOKEN_ID tok, byte[] bytes)
        {
            if (tok != TOKEN_ID.MANAGER) return;
            GetBuffer gb = new GetBuffer(bytes);
            PutBuffer ack = new PutBuffer();
            if (gb.Get32() != ROOT_VERSION)
                ack.PutEnum(LANSALIN_ERROR_CODE.WRONG_VERSION);
            else if (gb.GetEnum<SERVER_TOOLS_CMD>() != SERVER_TOOLS_CMD.ROOT_SERVER_USER_LOGIN_4_RENT)
                ack.PutEnum(LANSALIN_ERROR_CODE.MANAGER_INVALID_COMMAND);
            else
            {
                gb.GetStr16(); // client version
                string loginId = gb.GetStr16();
                gb.GetStr16(); // password
                int level = gb.Get32();
                string nickName = gb.GetStr16();
                gb.GetStr16(); // site code
                gb.Get32u(); // lecture reference
                string title = gb.GetStr16();
                bool teacher = level == (int)USER_LEVEL_CODE.TEACHER;
                ack.PutEnum(LANSALIN_ERROR_CODE.OK);
                ack.PutIPEndPoint(new IPEndPoint(IPAddress.Loopback, LecturePort));
                ack.PutBool(teacher);
                ack.PutStr16(myLecture.Grant(loginId, nickName,
                    teacher ? USER_LEVEL_CODE.TEACHER : USER_LEVEL_CODE.STUDENT, title));
            }
            peer.Send(ack.ToByteArray(TOKEN_ID.MANAGER_ACK));
        }

        public void Dispose()
        {
            foreach (TcpListener listener in myListeners) listener.Stop();
            lock (myPeers)
            {
                foreach (Peer peer in myPeers) Utils.SafeDispose(ref peer.Socket);
                myPeers.Clear();
            }
        }
    }
}
