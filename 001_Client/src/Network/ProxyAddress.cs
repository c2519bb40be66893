using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace Client.Network {
	/// <summary>
	/// Proxy mode only: lobby (TCP) traffic goes through the current entry of the downloaded proxy
	/// list, and the real-time (UDP) proxy for a session is asked of the address server.
	/// </summary>
	public static class ProxyAddress {
		private const int AddressServerTimeoutMs = 5000;

		public static IPEndPoint addressServerEndPoint;

		/// <summary>
		/// Without a proxy list the lobby endpoint is used as it is.
		/// </summary>
		public static IPEndPoint GetTcp(IPEndPoint endPoint) {
			lock (GameSparksInitializer.lockObject) {
				string[] list = GameSparksInitializer.ProxyList;
				if (list == null || list.Length == 0) {
					return endPoint;
				}
				return Parse(list[GameSparksInitializer.ProxyIndex % list.Length]);
			}
		}

		/// <summary>
		/// Sends the session key and the real-time endpoint as one line ("key ip:port") and reads
		/// the proxy endpoint back as "ip:port"; if the address server can't answer, the endpoint
		/// is used as it is.
		/// </summary>
		public static IPEndPoint GetUdp(string key, IPEndPoint endPoint) {
			try {
				using (var client = new TcpClient()) {
					client.SendTimeout = client.ReceiveTimeout = AddressServerTimeoutMs;
					client.Connect(addressServerEndPoint);
					var stream = client.GetStream();
					var writer = new StreamWriter(stream);
					writer.Write(key + " " + endPoint + "\n");
					writer.Flush();
					return Parse(new StreamReader(stream).ReadLine());
				}
			} catch (Exception e) {
				Debug.LogWarning("Cannot get udp proxy address! Reason: " + e.Message);
				return endPoint;
			}
		}

		private static IPEndPoint Parse(string address) {
			string[] split = address.Split(':');
			return new IPEndPoint(IPAddress.Parse(split[0]), int.Parse(split[1]));
		}
	}
}
