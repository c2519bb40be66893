using System;
using System.Net;

namespace Client.Lobby.AssassinsTower.RoomTemplates
{
	/// <summary>
	/// The address translations the network layer's sockets apply in proxy mode; null while proxy
	/// mode is off, so endpoints are used as they are.
	/// </summary>
	public static class ProxyTool
	{
		public static Func<IPEndPoint, IPEndPoint> TcpProxy;
		public static Func<IPEndPoint, IPEndPoint> UdpProxy;
	}
}
