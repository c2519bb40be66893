// Stand-in for the GameSparks Unity real-time component (GameSparksRTUnity, with the game's SendRTData): the client's end of a match's
// real-time session, here the in-process session the lobby backend opened for the match; packets are handed out in Update, and
// none comes or goes while the phone's network is down (GSInstance.NetworkDown); not GameSparks' code.
using System;
using System.Collections.Generic;
using GameSparks.Backend;
using GameSparks.Core;
using GameSparks.RT;
using UnityEngine;

public class GameSparksRTUnity : MonoBehaviour {
	readonly Queue<RTPacket> incoming = new Queue<RTPacket>();
	string accessToken;
	Action<RTPacket> onPacket;
	Action<bool> onReady;
	RealTimeSession session;
	bool connecting;

	// This player's peer id in the session; null while not in one.
	public int? PeerId { get; private set; }

	// host and port are the ones the match-found message gave; nothing connects to them, the session is found by accessToken.
	public void Configure(string host, int port, string accessToken, Action<RTPacket> onPacket, Action<bool> onReady) {
		this.accessToken = accessToken;
		this.onPacket = onPacket;
		this.onReady = onReady;
	}

	// Joins the session in the next frame, then calls onReady(true), or onReady(false) if no open match has the access token.
	public void Connect() {
		Disconnect();
		connecting = true;
	}

	// Leaves the session; for the server this ends the local player's match.
	public void Disconnect() {
		connecting = false;
		incoming.Clear();
		if (session == null) return;
		session.Leave();
		session = null;
		PeerId = null;
	}

	// Sends one packet (buffer holds the game's encoded envelope) to the session; answers the bytes sent.
	public int SendRTData(int opCode, GameSparksRT.DeliveryIntent intent, byte[] buffer, int length) {
		if (session == null || GSInstance.Current.NetworkDown) return 0;
		session.Receive(opCode, buffer, length);
		return length;
	}

	internal void Deliver(RTPacket packet) => incoming.Enqueue(packet);

	void Update() {
		if (connecting) {
			connecting = false;
			session = GSInstance.Current.NetworkDown ? null : RealTimeSession.Join(accessToken, this);
			PeerId = session?.LocalPeerId;
			onReady?.Invoke(session != null);
		}
		if (GSInstance.Current.NetworkDown) incoming.Clear();
		while (incoming.Count > 0 && session != null) {
			onPacket?.Invoke(incoming.Dequeue());
		}
	}

	void OnDestroy() => Disconnect();
}
