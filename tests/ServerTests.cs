using System;
using UnityEngine;
using Xunit;

// The game's server calls reach the server's stand-in (stubs/GameServer), started here on a free loopback port.
public class ServerTests : GameTest, IDisposable
{
	readonly GameServer server = new GameServer();

	public ServerTests()
	{
		server.Start();
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
		// The first start makes the device id that the requests carry.
		Assert.True(EngineHost.LoadScene("LoadingScene"));
	}

	public new void Dispose()
	{
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
		server.Stop();
		base.Dispose();
	}

	// Runs frames until ConnManager calls back; gives the result and the response code.
	static (bool, int) send(Action<ConnManager.SendRequestCallback> request)
	{
		bool? result = null;
		int code = 0;
		request((r, c, data) => { result = r; code = c; });
		while (result == null) {
			EngineHost.Step();
		}
		return (result.Value, code);
	}

	static (bool, int) register(string uid, string password)
	{
		return send(cb => ConnManager.Instance.registerUser(uid, GameManager.generatePlayerToken(uid, password), Utils.getNow(), cb));
	}

	static (bool, int) login(string uid, string password)
	{
		return send(cb => ConnManager.Instance.loginUser(uid, GameManager.generatePlayerToken(uid, password), UserPref.getDeviceId(), cb));
	}

	[Fact]
	public void RegisterThenLogIn()
	{
		Assert.Equal((true, 0), register("hero1", "secret"));
		Assert.Equal((true, 0), login("hero1", "secret"));
	}

	[Fact]
	public void TakenIdAndWrongPasswordAreRefused()
	{
		register("hero1", "secret");
		Assert.Equal((false, 98), register("hero1", "other"));
		Assert.Equal((false, 99), login("hero1", "wrong"));
	}
}
