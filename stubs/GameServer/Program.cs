// Stands in for the game's server; it is not the real one. Starts the stand-in on 127.0.0.1:
//   dotnet run --project stubs/GameServer [port] [state folder] [CODE=GEMS ...]
// port defaults to 8787; the state folder keeps state.json; CODE=GEMS adds a redeem code. Then the game runs with
// GAME_SERVER_URL=http://127.0.0.1:PORT. Typed lines: "season" ends a ranking season (gives the rewards), "quit" stops.
using System;
using System.Threading;

public static class Program
{
	public static int Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 8787;
		GameServer server = new GameServer(args.Length > 1 ? args[1] : null);
		for (int i = 2; i < args.Length; i++) {
			string[] kv = args[i].Split('=');
			server.AddRedeemCode(kv[0], int.Parse(kv[1]));
		}
		server.Log += Console.WriteLine;
		server.Start(port);
		Console.WriteLine("game server stand-in listening: GAME_SERVER_URL=" + server.Url);

		string line;
		while ((line = Console.ReadLine()) != null && line.Trim() != "quit") {
			if (line.Trim() == "season") {
				Console.WriteLine(server.CloseSeason() + " rewards given");
			}
		}
		// Started in the background (no input): serve until stopped.
		if (line == null) {
			Thread.Sleep(Timeout.Infinite);
		}
		server.Stop();
		return 0;
	}
}
