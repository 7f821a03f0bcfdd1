/*
 * Identifies a connection by its socket and remote endpoint, with an optional display name;
 * OTHER_SOCK_ID has no socket and an endpoint of IPAddress.None, port 0.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace LansaLin
{
	/// <summary>
	/// 送受信のソケットのID
	/// </summary>
	internal class SOCK_ID
	{
		public static readonly SOCK_ID OTHER_SOCK_ID = new SOCK_ID(0);

		private readonly Socket mySocketHandle;
		public readonly IPEndPoint RemoteEndPoint;
		public string Name;	// サーバ側で使用用のプロパティ

		public SOCK_ID(Socket SocketHandle, IPEndPoint approvedEndpoint = null)
		{
			mySocketHandle = SocketHandle;
			// An approved endpoint, when given, takes precedence over the socket's own remote
			// endpoint.
			RemoteEndPoint = approvedEndpoint ?? (IPEndPoint)SocketHandle.RemoteEndPoint;
			Name = null;
		}

		private SOCK_ID(int dummy)
		{
			mySocketHandle = null;
			RemoteEndPoint = new IPEndPoint(IPAddress.None, 0);
			Name = null;
		}

		public IPAddress RemoteAddress
		{
			get
			{
				return RemoteEndPoint.Address;
			}
		}
		
		public override string ToString()
		{
			if (String.IsNullOrEmpty(Name)) {
				return RemoteEndPoint.ToString();
			} else {
				// The name is appended in parentheses only when set.
				return RemoteEndPoint.ToString() + "(" + Name + ")";
			}
		}
	}
}
