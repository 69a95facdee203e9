using System;
using LitJson;
using UnityEngine;
using Xunit;

// Base of the tests whose jobs call the game's server: its stand-in (stubs/GameServer) runs in-process on a free loopback port.
public abstract class ServerTests : GameTest, IDisposable
{
	protected readonly GameServer server = new GameServer();

	protected ServerTests()
	{
		server.Start();
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
	}

	public new void Dispose()
	{
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
		server.Stop();
		base.Dispose();
	}

	// Runs frames until ConnManager calls back; gives the result, the response code and the data.
	protected static (bool, int, JsonData) send(Action<ConnManager.SendRequestCallback> request)
	{
		bool? result = null;
		int code = 0;
		JsonData payload = null;
		request((r, c, data) => { result = r; code = c; payload = data; });
		while (result == null) {
			EngineHost.Step();
		}
		return (result.Value, code, payload);
	}
}
