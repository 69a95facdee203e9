// Stands in for the game's server; it is not the real one. An HTTP server on 127.0.0.1 (HttpListener) that does the
// work of each endpoint src/ConnManager.cs calls and answers with the envelope ConnManager parses:
// {path, message, code, time, data}, code 0 on success. State is kept in memory and, given a folder, in state.json there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

public sealed partial class GameServer
{
	// The response codes ConnManager reads (ConnManager.RESP_CODE_*).
	const int OK = 0, PARAMETER_WRONG = 2, NO_DATA = 3, REQUEST_DENY = 5, JSON_DATA_WRONG = 6, WRONG_REQUEST_METHOD = 7,
		VERIFY_ACCESS_TOKEN_FAILED = 70, REGISTER_DENY = 98, LOGIN_DENY = 99, USER_NOT_EXISTED = 300, INVALID_UID = 301,
		INVALID_DEVICE_ID = 302, ARENA_DATA_HAS_EXISTED = 5001;

	static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions {
		IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	readonly object gate = new object();
	readonly string stateFile;
	State state = new State();
	HttpListener listener;
	Dictionary<string, Route> routes;

	// What S1 (service_info) reports; ServerInfo's defaults are both true.
	public bool PlayInterstitialAd = true;
	public bool PlayRewardedVideoAd = true;

	// One line per request: method, path and the code answered.
	public event Action<string> Log;

	public int Port { get; private set; }

	// The base URL for GAME_SERVER_URL.
	public string Url => "http://127.0.0.1:" + Port;

	// stateDir: where state.json is read from and written to; null keeps the state in memory only.
	public GameServer(string stateDir = null)
	{
		if (stateDir != null) {
			Directory.CreateDirectory(stateDir);
			stateFile = Path.Combine(stateDir, "state.json");
			if (File.Exists(stateFile)) {
				state = JsonSerializer.Deserialize<State>(File.ReadAllText(stateFile), jsonOptions);
			}
		}
		routes = CreateRoutes();
	}

	// Listens on 127.0.0.1:port; port 0 takes a free one.
	public void Start(int port = 0)
	{
		if (port == 0) {
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Port = port;
		Task.Run(Serve);
	}

	public void Stop()
	{
		if (listener != null) {
			listener.Close();
			listener = null;
		}
	}

	// A redeem code (S2) worth amount gems.
	public void AddRedeemCode(string code, int amount)
	{
		lock (gate) {
			state.redeemCodes[code] = amount;
			Save();
		}
	}

	async Task Serve()
	{
		HttpListener l = listener;
		while (l.IsListening) {
			HttpListenerContext ctx;
			try {
				ctx = await l.GetContextAsync();
			}
			catch (Exception) {
				return;
			}
			try {
				Handle(ctx);
			}
			catch (Exception e) {
				Log?.Invoke("error: " + e);
				ctx.Response.StatusCode = 500;
				ctx.Response.Close();
			}
		}
	}

	void Handle(HttpListenerContext ctx)
	{
		HttpListenerRequest req = ctx.Request;
		string path = req.Url.AbsolutePath;
		Route route = null;
		string tail = null;
		if (!routes.TryGetValue(path, out route) || route.tail) {
			// "/service_info/{platform}", "/api/redeem_code/{code}", "/player/exist/{uid}"
			int cut = path.LastIndexOf('/') + 1;
			if (routes.TryGetValue(path.Substring(0, cut), out route) && route.tail) {
				tail = Uri.UnescapeDataString(path.Substring(cut));
			}
			else {
				route = null;
			}
		}

		Reply reply;
		if (route == null) {
			ctx.Response.StatusCode = 404;
			reply = Fail(WRONG_REQUEST_METHOD);
		}
		else if (req.HttpMethod != route.method) {
			reply = Fail(WRONG_REQUEST_METHOD);
		}
		else {
			Req r = new Req { tail = tail, query = req.QueryString };
			if (req.HttpMethod == "POST") {
				using (StreamReader reader = new StreamReader(req.InputStream, Encoding.UTF8)) {
					try {
						r.body = JsonNode.Parse(reader.ReadToEnd()) as JsonObject;
					}
					catch (JsonException) {
					}
				}
			}
			if (req.HttpMethod == "POST" && r.body == null) {
				reply = Fail(JSON_DATA_WRONG);
			}
			else {
				lock (gate) {
					reply = route.handler(r);
					if (reply.changed) {
						Save();
					}
				}
			}
		}

		JsonObject envelope = new JsonObject {
			["path"] = path,
			["message"] = reply.code == OK ? "success" : "failed",
			["code"] = reply.code,
			["time"] = Now(),
			["data"] = reply.data
		};
		byte[] bytes = Encoding.UTF8.GetBytes(envelope.ToJsonString(jsonOptions));
		ctx.Response.ContentType = "application/json; charset=utf-8";
		ctx.Response.ContentLength64 = bytes.Length;
		ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
		ctx.Response.Close();
		Log?.Invoke(req.HttpMethod + " " + req.Url.PathAndQuery + " -> " + reply.code);
	}

	void Save()
	{
		if (stateFile != null) {
			File.WriteAllText(stateFile + ".tmp", JsonSerializer.Serialize(state, jsonOptions));
			File.Move(stateFile + ".tmp", stateFile, true);
		}
	}

	// The server's clock in the game's timestamp format, UTC (GameRecord.getLocalCreatedTime turns it to local time).
	static string Now()
	{
		return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
	}

	static Reply Ok(JsonNode data = null, bool changed = false)
	{
		return new Reply { code = OK, data = data, changed = changed };
	}

	static Reply Fail(int code)
	{
		return new Reply { code = code };
	}

	sealed class Route
	{
		public string method;
		public bool tail;
		public Func<Req, Reply> handler;
	}

	sealed class Reply
	{
		public int code;
		public JsonNode data;
		public bool changed;
	}

	// One request: the path's last part (for the routes that carry it), the query and the JSON body.
	sealed class Req
	{
		public string tail;
		public System.Collections.Specialized.NameValueCollection query;
		public JsonObject body;

		public string Str(string key)
		{
			JsonNode n = body != null ? body[key] : null;
			return n == null ? null : n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();
		}

		public int Int(string key, int fallback = 0)
		{
			int v;
			string s = body != null ? Str(key) : query[key];
			return int.TryParse(s, out v) ? v : fallback;
		}
	}

	sealed class State
	{
		public int nextKey = 1;
		public Dictionary<string, Player> players = new Dictionary<string, Player>();
		public List<Record> records = new List<Record>();
		public List<Party> parties = new List<Party>();
		public List<Battle> battles = new List<Battle>();
		public List<Reward> rewards = new List<Reward>();
		public List<Transaction> transactions = new List<Transaction>();
		public Dictionary<string, int> redeemCodes = new Dictionary<string, int>();
		public List<string> redeemedCodes = new List<string>();
	}

	sealed class Player
	{
		public string uid, token, deviceId, nickname = "", countryCode = "", createdTime, lastLoginTime;
	}

	sealed class Record
	{
		public int pkey;
		public string uid, createdTime, data;
	}

	sealed class Party
	{
		public int pkey, rule, category, score, win, lose;
		public bool active;
		public string uid, appVersion, createdTime;
		public JsonArray partyData;
	}

	sealed class Battle
	{
		public int pkey, partyKey, battleTime, victory;
		public string uid, nickname, opponentUid, opponentNickname, appVersion, createdTime;
	}

	sealed class Reward
	{
		public int pkey, rule, category, ranking, type, amount, status;
		public string uid, createdTime, updatedTime;
	}

	sealed class Transaction
	{
		public int pkey, amount;
		public string uid, platform, guid, productId, productName, currency, price, priceString, createdTime;
	}
}
