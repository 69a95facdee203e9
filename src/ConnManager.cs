/*
 * Wraps the game server's API. Each public method checks its arguments and builds an address with
 * getConnURL. Most signed-in calls also build a JSON body holding uid, an access token from
 * GameManager.generateAccessToken and a time from Utils.getNow. The method then passes the
 * address, the body and two lambdas to MyHttpRequest.send. The success lambda parses the reply
 * with parseResponsedData, reads its code and treats 0 as success. Callers get results only
 * through the optional SendRequestCallback, in three shapes: (false) with code -1 for bad
 * arguments or a transport error, (false, code) for a nonzero server code, or (true, 0) with or
 * without the reply's data. loadServiceInfo also sets ServerInfo's system time.
 */
using UnityEngine;
using LitJson;

/// <summary>
/// Holds no instance fields. Each request's context lives only in the variables its lambdas
/// capture, so overlapping requests share no state in this class.
/// </summary>
public class ConnManager : Singleton<ConnManager>
{
	/// <summary>
	/// respCode defaults to -1, the same value as RESP_CODE_UNKNOWN, and data defaults to null.
	/// When result is false, a caller can tell a local or transport failure (code -1) from a server
	/// refusal (the server's nonzero code) by checking respCode.
	/// </summary>
	public delegate void SendRequestCallback(bool result, int respCode = -1, JsonData data = null);

	private const bool DEBUG_LOG = false;

	/// <summary>
	/// These are values the server may put in the reply's code field. This class tests only
	/// RESP_CODE_SUCCESS. The rest are for callers that compare respCode after a failed request,
	/// for example against RESP_CODE_USER_NOT_EXISTED.
	/// </summary>
	public const int RESP_CODE_UNKNOWN						= -1;
	public const int RESP_CODE_SUCCESS						= 0;
	public const int RESP_CODE_INTERNAL_ERROR				= 1;
	public const int RESP_CODE_PARAMETER_WRONG				= 2;
	public const int RESP_CODE_NO_DATA						= 3;
	public const int RESP_CODE_ACCESS_DB_ERROR				= 4;
	public const int RESP_CODE_REQUEST_DENY				= 5;
	public const int RESP_CODE_JSON_DATA_WRONG				= 6;
	public const int RESP_CODE_WRONG_REQUEST_METHOD		= 7;
	public const int RESP_CODE_WRONG_API_VERSION			= 8;
	public const int RESP_CODE_SEND_MAIL_FAILED			= 60;
	public const int RESP_CODE_VERIFY_ACCESS_TOKEN_FAILED	= 70;
	public const int RESP_CODE_VERIFY_TIMESTAMP_FAILED		= 71;
	public const int RESP_CODE_RESGISTER_DENY				= 98;
	public const int RESP_CODE_LOGIN_DENY					= 99;
	public const int RESP_CODE_USER_NOT_EXISTED			= 300;
	public const int RESP_CODE_INVALID_UID					= 301;
	public const int RESP_CODE_INVALID_DEVICE_ID			= 302;
	public const int RESP_CODE_EMIAL_HAS_TAKEN				= 303;
	public const int RESP_CODE_NICKNAME_HAS_TAKEN			= 304;
	public const int RESP_CODE_BLACKLIST					= 666;
	public const int RESP_CODE_ARENA_DATA_HAS_EXISTED		= 5001;
	public const int RESP_CODE_GAME_DATA_NOT_COMPATIBLE	= 9000;

	/// <summary>
	/// Parses the raw reply with JsonMapper.ToObject and reads its path, message, code, time and
	/// data members to write them as one console entry. It returns the whole parsed object, not
	/// just data, because the request methods go on to read code and time from it and take data
	/// through getData.
	/// </summary>
	JsonData parseResponsedData(string responsedData)
	{
		JsonData jsonobj = JsonMapper.ToObject(responsedData);

		string path         = jsonobj["path"].ToString();
		string message      = jsonobj["message"].ToString();
		int code            = jsonobj["code"].AsInt;
		string time         = jsonobj["time"].ToString();
		JsonData data       = jsonobj["data"];

		// Writes every parsed reply to the Unity console, whatever its code.
		Debug.LogFormat("------------------------\npath: {0}\nmessage: {1}\ncode: {2}\ntime: {3}\ndata: {4}\n------------------------",
		                path, message, code, time, data);

		return jsonobj;
	}

	/// <summary>
	/// A reply counts as successful only when its code is exactly 0. A reply with code 3 still
	/// arrives through the success lambda of MyHttpRequest.send, but it reaches the caller as
	/// (false, 3).
	/// </summary>
	bool isSuccess(JsonData jsonobj)
	{
		int code = getResponsedCode(jsonobj);
		return (code == RESP_CODE_SUCCESS);
	}

	/// <summary>
	/// Reads the numeric code member; each request method passes this value on to its callback.
	/// </summary>
	int getResponsedCode(JsonData jsonobj)
	{
		return jsonobj["code"].AsInt;
	}

	/// <summary>
	/// Returns the reply's data member as parsed, so the callback gets that JsonData object itself.
	/// </summary>
	JsonData getData(JsonData jsonobj)
	{
		return jsonobj["data"];
	}

	/// <summary>
	/// The base address comes from the environment variable when it is set, otherwise from the
	/// built-in default. uri is appended verbatim with no separator, so callers pass paths that
	/// begin with a slash and may end in a query string. For example, "/player/login" yields the
	/// base followed by /player/login.
	/// </summary>
	string getConnURL(string uri="")
	{ 
		string url = string.Empty;

		// GAME_SERVER_URL, where set, points the game at another server (the stand-in in stubs/GameServer).
		url = System.Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "https://api.example/goblinxshop";

		url += uri;

		return url;
	}

	public void log(string str)
	{
	}

	/// <summary>
	/// Forwards to Utils.logWarning. The argument checks and most nonzero-code branches below call
	/// it before notifying the callback.
	/// </summary>
	public void logWarning(string str)
	{
		Utils.logWarning(str);
	}

	public void logError(string str)
	{
		Utils.logError(str);
	}

	/// <summary>
	/// Requests service information for one platform, with the platform name in the path and no
	/// body. On success it stores the server clock in ServerInfo before calling back, so the
	/// callback can already read the updated systemTime.
	/// </summary>
	public void loadServiceInfo(string platform, SendRequestCallback callback=null)
	{
		string url = getConnURL("/service_info/" + platform);

		// The first lambda runs when a reply body arrives; the second receives an error string
		// when the request fails in transport.
		MyHttpRequest.send(url, null, (string responsedData) => {

			JsonData jsonobj 	= parseResponsedData(responsedData);
			int respCode 		= getResponsedCode(jsonobj);

			log("responsed data: " + jsonobj.ToJson());

			if (this.isSuccess(jsonobj)) {
				// The time is read from the top-level reply, not from data. It is parsed with the
				// pattern yyyy-MM-dd HH:mm:ss, so it must be a four-digit year, month and day,
				// followed by 24-hour time with seconds.
				string systemTime = jsonobj["time"].AsString;
				Singleton<ServerInfo>.Instance.systemTime = Utils.parseTimestamp(systemTime, "yyyy-MM-dd HH:mm:ss");

				if(callback!=null) {
					JsonData data = getData(jsonobj);
					callback(true, respCode, data);
				}
			}
			else {
				logWarning("call API failed... response code: " + respCode);

				if(callback!=null) {
					callback(false, respCode);
				}
			}
		}, (string error) => {

			// A transport error reports only false, which leaves respCode at -1 and data null for
			// the caller.
			if(callback!=null) {
				callback(false);
			}
		});
	}

	/// <summary>
	/// Sends a redeem code in the URL path with no body. A nonzero server code only goes to the
	/// callback, but a transport error is also shown to the player, with an alert and an error
	/// sound before the callback.
	/// </summary>
	public void sendRedeemCode(string code, SendRequestCallback callback=null)
	{
		string url = getConnURL("/api/redeem_code/" + code);

		MyHttpRequest.send(url, null, (string responsedData) => {

			JsonData jsonobj 	= parseResponsedData(responsedData);
			int respCode 		= getResponsedCode(jsonobj);

			log("responsed data: " + jsonobj.ToJson());

			if (this.isSuccess(jsonobj)) {

				if(callback!=null) {
					JsonData data = getData(jsonobj);
					callback(true, respCode, data);
				}
			}
			else {
				logWarning("call API failed... response code: " + respCode);

				if(callback!=null) {
					callback(false, respCode);
				}
			}
		}, (string error) => {

			// show notice
			{
				// The alert is raised only when GameManager has a current scene. Without one it is
				// skipped, but the sound and the callback still run.
				MyScene scene = Singleton<GameManager>.Instance.getCurrScene();
				if (scene != null) {
					scene.alert("S_ALERT_REDEEM_CODE_FAILED", null, null, null);
				}
			}

			// play SFX
			SoundManager.play("error", 0f, false);

			if(callback!=null) {
				callback(false);
			}
		});
	}
		
	/// <summary>
	/// Asks whether a user id exists; a null or empty id fails locally without any request. Success
	/// carries no data, so (true, 0) is the whole answer. Any nonzero code, such as
	/// RESP_CODE_USER_NOT_EXISTED, arrives as (false, code).
	/// </summary>
	public void checkUserIdExist(string userId, SendRequestCallback callback=null)
	{
		if (string.IsNullOrEmpty(userId)) {
			logWarning("parameter is wrong!");

			if(callback!=null) {
				callback(false);
			}
			return;
		}

		string url = getConnURL("/player/exist/" + userId);

		MyHttpRequest.send(url, null, (string responsedData) => {

			JsonData jsonobj 	= parseResponsedData(responsedData);
			int respCode 		= getResponsedCode(jsonobj);

			log("responsed data: " + jsonobj.ToJson());

			if (this.isSuccess(jsonobj)) {

				if(callback!=null) {
					callback(true, respCode);
				}
			}
			else {
				logWarning("call API failed... response code: " + respCode);

				if(callback!=null) {
					callback(false, respCode);
				}
			}
		}, (string error) => {

			if(callback!=null) {
				callback(false);
			}
		});
	}

	/// <summary>
	/// Registers a user; userId, token and timestamp must all be non-empty. Unlike the later
	/// signed-in calls, it posts the raw token and the caller's timestamp instead of a generated
	/// access token and Utils.getNow. It takes the device id from UserPref rather than from a
	/// parameter.
	/// </summary>
	public void registerUser(string userId, string token, string timestamp, SendRequestCallback callback=null)
	{
		if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token) || string.IsNullOrEmpty(timestamp)) {
			logWarning("parameter is wrong!");

			if(callback!=null) {
				callback(false);
			}
			return;
		}

		string url = getConnURL("/player/register");

		JsonData postobj = new JsonData();
		postobj["uid"]          = new JsonData(userId);
		postobj["token"]        = new JsonData(token);
		// The device id is read when the request is built, so it is the value UserPref holds at
		// that moment.
		postobj["device_id"]    = new JsonData(UserPref.getDeviceId());
		postobj["timestamp"]    = new JsonData(timestamp);
		string postData = postobj.ToJson();

		MyHttpRequest.send(url, postData, (string responsedData) => {

			JsonData jsonobj 	= parseResponsedData(responsedData);
			int respCode 		= getResponsedCode(jsonobj);

			log("responsed data: " + jsonobj.ToJson());

			if (this.isSuccess(jsonobj)) {

				if(callback!=null) {
					JsonData data = getData(jsonobj);
					// On success the callback receives the reply's data object along with code 0.
					callback(true, respCode, data);
				}
			}
			else {
				logWarning("call API failed... response code: " + respCode);

				if(callback!=null) {
					callback(false, respCode);
				}
			}
		}, (string error) => {

			if(callback!=null) {
				callback(false);
			}
		});
	}

	/// <summary>
	/// Logs a user in. Only userId and token are checked; deviceId is posted as given. The body
	/// pairs an access token derived from userId and token with the current time, and the remaining
	/// signed-in requests follow the same pattern.
	/// </summary>
	public void loginUser(string userId, string token, string deviceId, SendRequestCallback callback=null)
	{
		if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token)) {
			logWarning("parameter is wrong!");

			if(callback!=null) {
				callback(false);
			}
			return;
		}

		string url = getConnURL("/player/login");

		// The timestamp and access token are computed when the request is built, not when the
		// reply arrives.
		string timestamp = Utils.getNow();
		string accessToken = GameManager.generateAccessToken(userId, token);

		JsonData postobj = new JsonData();
		postobj["uid"]              = new JsonData(userId);
		postobj["access_token"]     = new JsonData(accessToken);
		postobj["device_id"]        = new JsonData(deviceId);
		postobj["timestamp"]        = new JsonData(timestamp);
		string postData = postobj.ToJson();

		MyHttpRequest.send(url, postData, (string responsedData) => {

			JsonData jsonobj 	= parseResponsedData(responsedData);
			int respCode 		= getResponsedCode(jsonobj);

			log("responsed data: " + jsonobj.ToJson());

			if (this.isSuccess(jsonobj)) {

				if(callback!=null) {
					JsonData data = getData(jsonobj);
					callback(true, respCode, data);
				}
			}
			else {
				logWarning("call API failed... response code: " + respCode);

				if(callback!=null) {
					callback(false, respCode);
				}
			}
		}, (string error) => {

			if(callback!=null) {
				callback(false);
			}
		});
	}

	/// <summary>
	/// Logs a user out with the same uid, access token and timestamp body as login, minus the
	/// device id. Success returns no data.
	/// </summary>
	public void logoutUser(string userId, string token, SendRequestCallback callback=null)
	{
		if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token)) {
			logWarning("parameter is wrong!");

			if(callback!=null) {
				callback(false);
			}
			return;
		}

		string url = getConnURL("/player/logout");

		string timestamp = Utils.getNow();
		string accessToken = GameManager.generateAccessToken(userId, token);

		JsonData postobj = new JsonData();
		postobj["uid"]              = new JsonData(userId);
		postobj["access_token"]     = new JsonData(accessToken);
		postobj["timestamp"]        = new JsonData(timestamp);
		string postData = postobj.ToJson();

		MyHttpRequest.send(url, postData, (string responsedData) => {

			JsonData jsonobj 	= parseResponsedData(responsedData);
			int respCode 		= getResponsedCode(jsonobj);

			log("responsed data: " + jsonobj.ToJson());

			if (this.isSuccess(jsonobj)) {

				if(callback!=null) {
					callback(true, respCode);
				}
			}
			else {
				logWarning("call API failed... response code: " + respCode);

				if(callback!=null) {
					callback(false, respCode);
				}
			}
		}, (string error) => {

			if(callback!=null) {
				callback(false);
			}
		});
	}

	/// <summary>
	/// Uploads the current game data. It also fails locally when GameData.instance is null, so
	/// nothing is sent before game data exists.
	/// </summary>
	public void saveRecord(string userId, string token, SendRequestCallback callback=null)
	{
		if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token) || GameData.instance==null) {
			logWarning("parameter is wrong!");

			if(callback!=null) {
				callback(false);
			}
			return;
		}

		string url = getConnURL("/player/save");

		string timestamp = Utils.getNow();
		string accessToken = GameManager.generateAccessToken(userId, token);

		JsonData postobj = new JsonData();
		postobj["uid"]              = new JsonData(userId);
		postobj["access_token"]     = new JsonData(accessToken);
		postobj["timestamp"]        = new JsonData(timestamp);
		// toJSON() is serialized to text first, and that string becomes the data member. The save
		// therefore travels as an escaped JSON string inside the outer object, not as a nested
		// object the way party_data does in registerArenaParty.
		postobj["data"]             = (JsonData)GameData.instance.toJSON().ToJson();
		string postData = postobj.ToJson();

		MyHttpRequest.send(url, postData, (string responsedData) => {

			JsonData jsonobj 	= parseResponsedData(responsedData);
			int respCode 		= getResponsedCode(jsonobj);

			log("responsed data: " + jsonobj.ToJson());

			if (this.isSuccess(jsonobj)) {

				if(callback!=null) {
					callback(true, respCode);
				}
			}
			else {
				logWarning("call API failed... response code: " + respCode);

				if(callback!=null) {
					callback(false, respCode);
				}
			}
		}, (string error) => {

			if(callback!=null) {
				callback(false);
			}
		});
	}

	/// <summary>
	/// Fetches one saved record by pkey, which must be greater than 0; a pkey of 0 or less fails
	/// locally before any request. On success the reply's data goes to the callback.
	/// </summary>
	public void loadRecord(string userId, string token, int pkey, SendRequestCallback callback=null)
	{
		if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token) || pkey<=0) {
			logWarning("parameter is wrong!");

			if(callback!=null) {
				callback(false);
			}
			return;
		}

		string url = getConnURL("/player/load");

		string timestamp = Utils.getNow();
		string accessToken = GameManager.generateAccessToken(userId, token);

		JsonData postobj = new JsonData();
		postobj["uid"]              = new JsonData(userId);
		postobj["access_token"]     = new JsonData(accessToken);
		postobj["timestamp"]        = new JsonData(timestamp);
		// pkey goes into the body as a JSON number, not in the URL.
		postobj["pkey"]             = new JsonData(pkey);
		string postData = postobj.ToJson();

		MyHttpRequest.send(url, postData, (string responsedData) => {

			JsonData jsonobj 	= parseResponsedData(responsedData);
			int respCode 		= getResponsedCode(jsonobj);

			if (this.isSuccess(jsonobj)) {

				if(callback!=null) {
					JsonData data = getData(jsonobj);
					callback(true, respCode, data);
				}
			}
			else {
				logWarning("call API failed... response code: " + respCode);

				if(callback!=null) {
					callback(false, respCode);
				}
			}
		}, (string error) => {

			if(callback!=null) {
				callback(false);
			}
		});
	}

	/// <summary>
	/// Fetches the record list with the standard uid, access token and timestamp body, and passes
	/// the reply's data to the callback on success.
	/// </summary>
	public void loadRecordList(string userId, string token, SendRequestCallback callback=null)
	{
		if (string.IsNullOrEmpty(userId)) {
			logWarning("parameter is wrong!");

			if(callback!=null) {
				callback(false);
			}
			return;
		}

		string url = getConnURL("/player/records");

		string timestamp = Utils.getNow();
		string accessToken = GameManager.generateAccessToken(userId, token);

		JsonData postobj = new JsonData();
		postobj["uid"]              = new JsonData(userId);
		postobj["access_token"]     = new JsonData(accessToken);
		postobj["timestamp"]        = new JsonData(timestamp);
		string postData = postobj.ToJson();

		MyHttpRequest.send(url, postData, (string responsedData) => {

			JsonData jsonobj 	= parseResponsedData(responsedData);
			int respCode 		= getResponsedCode(jsonobj);

			log("responsed data: " + jsonobj.ToJson());

			if (this.isSuccess(jsonobj)) {

				if(callback!=null) {
					JsonData data = getData(jsonobj);
					callback(true, respCode, data);
				}
			}
			else {
				logWarning("call API failed... response code: " + respCode);

				if(callback!=null) {
					callback(false, respCode);
				}
			}
		}, (string error) => {

			if(callback!=null) {
				callback(false);
			}
		});
	}
		
	/// <summary>
	/// Registers a party for the arena. Besides the standard members, the body carries the app
	/// version, the challenge's rule and category as integer enum values, and the monster list. A
	/// refusal such as RESP_CODE_ARENA_DATA_HAS_EXISTED comes back as (false, code).
	/// </summary>
	public void registerArenaParty(string userId, string token, Challenge challenge, SendRequestCallback callback=null)
	{
		if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token) || challenge==null) {
			logWarning("parameter is wrong!");

			if(callback!=null) {
				callback(false);
			}
			return;
		}

		string url = getConnURL("/arena/register");

		string timestamp = Utils.getNow();
		string appVersion = Utils.getCurrVersion();
		string accessToken = GameManager.generateAccessToken(userId, token);

		JsonData postobj = new JsonData();
		postobj["uid"]              = new JsonData(userId);
		postobj["access_token"]     = new JsonData(accessToken);
		postobj["timestamp"]        = new JsonData(timestamp);
		postobj["app_version"]      = new JsonData(appVersion);
		postobj["rule"]             = new JsonData((int)challenge.rule);
		postobj["category"]			= new JsonData((int)challenge.category);
		// getMonstersJsonData's result is placed as JSON data, so it is serialized as part of the
		// outer object rather than as a quoted string.
		postobj["party_data"]       = challenge.getMonstersJsonData();
		string postData = postobj.ToJson();

		MyHttpRequest.send(url, postData, (string responsedData) => {

			JsonData jsonobj 	= parseResponsedData(responsedData);
			int respCode 		= getResponsedCode(jsonobj);

			log("responsed data: " + jsonobj.ToJson());

			if (this.isSuccess(jsonobj)) {

				if(callback!=null) {
					callback(true, respCode);
				}
			}
			else {
				logWarning("call API failed... response code: " + respCode);

				if(callback!=null) {
					callback(false, respCode);
				}
			}
		}, (string error) => {

			if(callback!=null) {
				callback(false);
			}
		});
	}

	/// <summary>
	/// Looks up a challenge by pkey in the query string, with no body and no access token. A pkey
	/// of 42 gives /arena/view_challenge?pkey=42.
	/// </summary>
	public void viewArenaChallenge(int pkey, SendRequestCallback callback=null)
	{
		string url = getConnURL("/arena/view_challenge?pkey=" + pkey);

		MyHttpRequest.send(url, null, (string responsedData) => {

			JsonData jsonobj 	= parseResponsedData(responsedData);
			int respCode 		= getResponsedCode(jsonobj);

			if (this.isSuccess(jsonobj)) {

				if(callback!=null) {
					JsonData data = getData(jsonobj);
					callback(true, respCode, data);
				}
			}
			else {
				logWarning("call API failed... response code: " + respCode);

				if(callback!=null) {
					callback(false, respCode);
				}
			}
		}, (string error) => {

			if(callback!=null) {
				callback(false);
			}
		});
	}

	/// <summary>
	/// Loads the caller's arena challenge, posting testMode as the integer test_mode (0 by
	/// default). callback comes after testMode, so a caller passing a callback by position must
	/// also pass testMode unless it names the argument.
	/// </summary>
	public void loadArenaChallenge(string userId, string token, int testMode=0, SendRequestCallback callback=null)
	{
		if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token)) {
			logWarning("parameter is wrong!");

			if(callback!=null) {
				callback(false);
			}
			return;
		}

		string url = getConnURL("/arena/load_challenge");

		string timestamp = Utils.getNow();
		string accessToken = GameManager.generateAccessToken(userId, token);

		JsonData postobj = new JsonData();
		postobj["uid"]              = new JsonData(userId);
		postobj["access_token"]     = new JsonData(accessToken);
		postobj["timestamp"]        = new JsonData(timestamp);
		postobj["test_mode"]        = new JsonData(testMode);
		string postData = postobj.ToJson();

		MyHttpRequest.send(url, postData, (string responsedData) => {

			JsonData jsonobj 	= parseResponsedData(responsedData);
			int respCode 		= getResponsedCode(jsonobj);

			log("responsed data: " + jsonobj.ToJson());

			if (this.isSuccess(jsonobj)) {

				if(callback!=null) {
					JsonData data = getData(jsonobj);
					callback(true, respCode, data);
				}
			}
			else {
				logWarning("call API failed... response code: " + respCode);

				if(callback!=null) {
					callback(false, respCode);
				}
			}
		}, (string error) => {

			if(callback!=null) {
				callback(false);
			}
		});
	}

	/// <summary>
	/// Fetches arena opponents for the challenge's rule and category. callback comes before the
	/// optional targetOpponentUid.
	/// </summary>
	public void loadArenaOpponents(string userId, string token, Challenge challenge, SendRequestCallback callback=null, string targetOpponentUid=null)
	{
		if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token) || challenge==null) {
			logWarning("parameter is wrong!");

			if(callback!=null) {
				callback(false);
			}
			return;
		}

		string url = getConnURL("/arena/get_opponents");
		// Only null is tested here. A uid "abc" gives /arena/get_opponents?target=abc, and an
		// empty string still adds ?target= with nothing after it.
		if (targetOpponentUid != null) {
			url += "?target=" + targetOpponentUid;
		}

		string timestamp = Utils.getNow();
		string accessToken = GameManager.generateAccessToken(userId, token);

		JsonData postobj = new JsonData();
		postobj["uid"]              = new JsonData(userId);
		postobj["access_token"]     = new JsonData(accessToken);
		postobj["timestamp"]        = new JsonData(timestamp);
		postobj["rule"]             = new JsonData((int)challenge.rule);
		postobj["category"]			= new JsonData((int)challenge.category);
		string postData = postobj.ToJson();

		MyHttpRequest.send(url, postData, (string responsedData) => {

			JsonData jsonobj 	= parseResponsedData(responsedData);
			int respCode 		= getResponsedCode(jsonobj);

			log("responsed data: " + jsonobj.ToJson());

			if (this.isSuccess(jsonobj)) {

				if(callback!=null) {
					JsonData data = getData(jsonobj);
					callback(true, respCode, data);
				}
			}
			else {
				logWarning("call API failed... response code: " + respCode);

				if(callback!=null) {
					callback(false, respCode);
				}
			}
		}, (string error) => {

			if(callback!=null) {
				callback(false);
			}
		});
	}

	/// <summary>
	/// Abandons the challenge identified by challenge.pkey; success returns no data.
	/// </summary>
	public void abandonArenaChallenge(string userId, string token, Challenge challenge, SendRequestCallback callback=null)
	{
		if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token)) {
			logWarning("parameter is wrong!");

			if(callback!=null) {
				callback(false);
			}
			return;
		}

		string url = getConnURL("/arena/abandon_challenge");

		string timestamp = Utils.getNow();
		string accessToken = GameManager.generateAccessToken(userId, token);

		JsonData postobj = new JsonData();
		postobj["uid"]              = new JsonData(userId);
		postobj["access_token"]     = new JsonData(accessToken);
		postobj["timestamp"]        = new JsonData(timestamp);
		postobj["pkey"]             = new JsonData(challenge.pkey);
		string postData = postobj.ToJson();

		MyHttpRequest.send(url, postData, (string responsedData) => {

			JsonData jsonobj 	= parseResponsedData(responsedData);
			int respCode 		= getResponsedCode(jsonobj);

			log("responsed data: " + jsonobj.ToJson());

			if (this.isSuccess(jsonobj)) {

				if(callback!=null) {
					callback(true, respCode);
				}
			}
			else {
				logWarning("call API failed... response code: " + respCode);

				if(callback!=null) {
					callback(false, respCode);
				}
			}
		}, (string error) => {

			if(callback!=null) {
				callback(false);
			}
		});
	}

	/// <summary>
	/// Starts a fight for challenge.pkey. The body posted to the server holds only uid, access
	/// token, timestamp and pkey.
	/// </summary>
	public void beginArenaFight(string userId, string token, Challenge challenge, Challenge opponentData, SendRequestCallback callback=null)
	{
		if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token)) {
			logWarning("parameter is wrong!");

			if(callback!=null) {
				callback(false);
			}
			return;
		}

		string url = getConnURL("/arena/begin_fight");

		string timestamp = Utils.getNow();
		string accessToken = GameManager.generateAccessToken(userId, token);
		string appVersion = Utils.getCurrVersion();

		JsonData postobj = new JsonData();
		postobj["uid"]              = new JsonData(userId);
		postobj["access_token"]     = new JsonData(accessToken);
		postobj["timestamp"]        = new JsonData(timestamp);
		postobj["pkey"]             = new JsonData(challenge.pkey);
		string postData = postobj.ToJson();

		MyHttpRequest.send(url, postData, (string responsedData) => {

			JsonData jsonobj 	= parseResponsedData(responsedData);
			int respCode 		= getResponsedCode(jsonobj);

			log("responsed data: " + jsonobj.ToJson());

			if (this.isSuccess(jsonobj)) {

				if(callback!=null) {
					callback(true, respCode);
				}
			}
			else {
				logWarning("call API failed... response code: " + respCode);

				if(callback!=null) {
					callback(false, respCode);
				}
			}
		}, (string error) => {

			if(callback!=null) {
				callback(false);
			}
		});
	}

	/// <summary>
	/// Reports a finished fight. The result goes out as victory 1 or 0, and battleTime is posted as
	/// given. The body also carries the app version and the opponent's uid and nickname, taken from
	/// opponentData.
	/// </summary>
	public void createArenaRecord(string userId, string token, bool bVictory, int battleTime, Challenge challenge, Challenge opponentData, SendRequestCallback callback=null)
	{
		if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token)) {
			logWarning("parameter is wrong!");

			if(callback!=null) {
				callback(false);
			}
			return;
		}

		string url = getConnURL("/arena/create_record");

		string timestamp = Utils.getNow();
		string accessToken = GameManager.generateAccessToken(userId, token);
		string appVersion = Utils.getCurrVersion();

		JsonData postobj = new JsonData();
		postobj["uid"]              = new JsonData(userId);
		postobj["access_token"]     = new JsonData(accessToken);
		postobj["timestamp"]        = new JsonData(timestamp);
		postobj["pkey"]             = new JsonData(challenge.pkey);
		postobj["victory"]          = new JsonData(bVictory ? 1 : 0);
		postobj["app_version"]      = new JsonData(appVersion);
		postobj["opponent_uid"]     = new JsonData(opponentData.uid);
		postobj["opponent_nickname"]= new JsonData(opponentData.nickname);
		postobj["battle_time"]      = new JsonData(battleTime);
		string postData = postobj.ToJson();

		MyHttpRequest.send(url, postData, (string responsedData) => {

			JsonData jsonobj 	= parseResponsedData(responsedData);
			int respCode 		= getResponsedCode(jsonobj);

			log("responsed data: " + jsonobj.ToJson());

			if (this.isSuccess(jsonobj)) {

				if(callback!=null) {
					callback(true, respCode);
				}
			}
			else {
				logWarning("call API failed... response code: " + respCode);

				if(callback!=null) {
					callback(false, respCode);
				}
			}
		}, (string error) => {

			if(callback!=null) {
				callback(false);
			}
		});
	}

	/// <summary>
	/// Fetches a ranking page with every parameter in the query string, no body and no access
	/// token. The rule is always Challenge.Rule.Ranking, sent as its integer value.
	/// </summary>
	public void getRankingList(string uid, Challenge.Category category, int page, bool bSearch, SendRequestCallback callback=null)
	{
		Challenge.Rule rule = Challenge.Rule.Ranking;
		// Values are concatenated verbatim. For uid u1, category 2, page 3 and bSearch true, the
		// tail reads uid=u1&rule=<Ranking as int>&category=2&page=3&search=1.
		string url = getConnURL("/arena/get_ranking_list?v=1&uid=" + uid + "&rule=" + (int)rule + "&category=" + (int)category + "&page=" + page + "&search=" + (bSearch ? 1 : 0));

		MyHttpRequest.send(url, null, (string responsedData) => {

			JsonData jsonobj 	= parseResponsedData(responsedData);
			int respCode 		= getResponsedCode(jsonobj);

			log("responsed data: " + jsonobj.ToJson());

			if (this.isSuccess(jsonobj)) {

				if(callback!=null) {
					JsonData data = getData(jsonobj);
					callback(true, respCode, data);
				}
			}
			else {
				logWarning("call API failed... response code: " + respCode);

				if(callback!=null) {
					callback(false, respCode);
				}
			}
		}, (string error) => {

			if(callback!=null) {
				callback(false);
			}
		});
	}

	/// <summary>
	/// Fetches arena history through the query string. page and type default to 0, and callback
	/// comes after them, so a positional callback needs both filled in.
	/// </summary>
	public void getArenaHistoryList(string uid, int page=0, int type=0, SendRequestCallback callback=null)
	{
		// uid u1, page 2 and type 1 give /arena/get_record_list?uid=u1&page=2&type=1. No argument
		// is checked before sending.
		string url = getConnURL("/arena/get_record_list?uid=" + uid + "&page=" + page + "&type=" + type);

		MyHttpRequest.send(url, null, (string responsedData) => {

			JsonData jsonobj 	= parseResponsedData(responsedData);
			int respCode 		= getResponsedCode(jsonobj);

			log("responsed data: " + jsonobj.ToJson());

			if (this.isSuccess(jsonobj)) {

				if(callback!=null) {
					JsonData data = getData(jsonobj);
					callback(true, respCode, data);
				}
			}
			else {
				logWarning("call API failed... response code: " + respCode);

				if(callback!=null) {
					callback(false, respCode);
				}
			}
		}, (string error) => {

			if(callback!=null) {
				callback(false);
			}
		});
	}

	/// <summary>
	/// Lists arena rewards for uid through the query string, without an access token or body.
	/// </summary>
	public void getArenaRewardList(string uid, SendRequestCallback callback=null)
	{
		string url = getConnURL("/arena/get_reward_list?uid=" + uid);

		MyHttpRequest.send(url, null, (string responsedData) => {

			JsonData jsonobj 	= parseResponsedData(responsedData);
			int respCode 		= getResponsedCode(jsonobj);

			log("responsed data: " + jsonobj.ToJson());

			if (this.isSuccess(jsonobj)) {

				if(callback!=null) {
					JsonData data = getData(jsonobj);
					callback(true, respCode, data);
				}
			}
			else {
				logWarning("call API failed... response code: " + respCode);

				if(callback!=null) {
					callback(false, respCode);
				}
			}
		}, (string error) => {

			if(callback!=null) {
				callback(false);
			}
		});
	}

	/// <summary>
	/// Claims the reward with the given pkey using the standard signed-in body, and passes the
	/// reply's data to the callback on success.
	/// </summary>
	public void cliamArenaReward(string userId, string token, int pkey, SendRequestCallback callback=null)
	{
		if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token)) {
			logWarning("parameter is wrong!");

			if(callback!=null) {
				callback(false);
			}
			return;
		}

		string url = getConnURL("/arena/claim_reward");

		string timestamp = Utils.getNow();
		string accessToken = GameManager.generateAccessToken(userId, token);

		JsonData postobj = new JsonData();
		postobj["uid"]              = new JsonData(userId);
		postobj["access_token"]     = new JsonData(accessToken);
		postobj["timestamp"]        = new JsonData(timestamp);
		postobj["pkey"]             = new JsonData(pkey);
		string postData = postobj.ToJson();

		MyHttpRequest.send(url, postData, (string responsedData) => {

			JsonData jsonobj 	= parseResponsedData(responsedData);
			int respCode 		= getResponsedCode(jsonobj);

			log("responsed data: " + jsonobj.ToJson());

			if (this.isSuccess(jsonobj)) {

				if(callback!=null) {
					JsonData data = getData(jsonobj);
					callback(true, respCode, data);
				}
			}
			else {
				logWarning("call API failed... response code: " + respCode);

				if(callback!=null) {
					callback(false, respCode);
				}
			}
		}, (string error) => {

			if(callback!=null) {
				callback(false);
			}
		});
	}

	/// <summary>
	/// Reads transaction data for userId, which is sent in the query string; a null or empty id
	/// fails locally.
	/// </summary>
	public void retrievePWTransaction(string userId, SendRequestCallback callback=null)
	{
		if (string.IsNullOrEmpty(userId)) {
			logWarning("parameter is wrong!");

			if(callback!=null) {
				callback(false);
			}
			return;
		}

		string url = getConnURL("/transaction/retrieve_pwtrans?uid="+userId);

		MyHttpRequest.send(url, null, (string responsedData) => {

			JsonData jsonobj 	= parseResponsedData(responsedData);
			int respCode 		= getResponsedCode(jsonobj);

			if (this.isSuccess(jsonobj)) {

				if(callback!=null) {
					JsonData data = getData(jsonobj);
					callback(true, respCode, data);
				}
			}
			else {
				logWarning("call API failed... response code: " + respCode);

				if(callback!=null) {
					callback(false, respCode);
				}
			}
		}, (string error) => {

			if(callback!=null) {
				callback(false);
			}
		});
	}

	/// <summary>
	/// Answers a yes/no question through result. Instead of separate branches, the success lambda
	/// passes isSuccess directly with the code, so any nonzero code becomes (false, code) without a
	/// warning or data.
	/// </summary>
	public void hasPWTransactionFullVersion(string userId, SendRequestCallback callback=null)
	{
		if (string.IsNullOrEmpty(userId)) {
			logWarning("parameter is wrong!");

			if(callback!=null) {
				callback(false);
			}
			return;
		}

		string url = getConnURL("/transaction/is_pwtrans_full_version?uid="+userId);

		MyHttpRequest.send(url, null, (string responsedData) => {

			JsonData jsonobj    = parseResponsedData(responsedData);
			int respCode        = getResponsedCode(jsonobj);

			if(callback!=null) {
				callback(this.isSuccess(jsonobj), respCode);
			}
		}, (string error) => {

			if(callback!=null) {
				callback(false);
			}
		});
	}

	/// <summary>
	/// Records a purchase. On top of the standard signed-in members, it posts platform as its enum
	/// name, price converted with ToString, and the other IAPTransaction fields as given. A missing
	/// id or token logs its own message and reports (false) without sending anything.
	/// </summary>
	public void createTransactionRecord(string userId, string token, IAPTransaction transaction, SendRequestCallback callback=null)
	{
		if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token)) {
			logWarning("there is no userId or token, skip sending request to server.");

			if(callback!=null) {
				callback(false);
			}
			return;
		}

		// The path ends in a slash, so requests go to the /transaction/ address itself.
		string url = getConnURL("/transaction/");

		string timestamp = Utils.getNow();
		string accessToken = GameManager.generateAccessToken(userId, token);

		JsonData postobj = new JsonData();
		postobj["uid"]              = new JsonData(userId);
		postobj["access_token"]     = new JsonData(accessToken);
		postobj["timestamp"]        = new JsonData(timestamp);
		postobj["platform"]			= new JsonData(transaction.platform.ToString());
		postobj["guid"]				= new JsonData(transaction.guid);
		postobj["product_id"]		= new JsonData(transaction.productId);
		postobj["product_name"]		= new JsonData(transaction.productName);
		postobj["currency"]			= new JsonData(transaction.currency);
		// price and price_string are posted as two separate strings, one from ToString on the
		// numeric price and one from the transaction's own text.
		postobj["price"]			= new JsonData(transaction.price.ToString());
		postobj["price_string"]		= new JsonData(transaction.priceStr);
		postobj["amount"]			= new JsonData(transaction.amount);
		string postData = postobj.ToJson();

		MyHttpRequest.send(url, postData, (string responsedData) => {

			JsonData jsonobj 	= parseResponsedData(responsedData);
			int respCode 		= getResponsedCode(jsonobj);

			log("responsed data: " + jsonobj.ToJson());

			if (this.isSuccess(jsonobj)) {

				if(callback!=null) {
					JsonData data = getData(jsonobj);
					callback(true, respCode, data);
				}
			}
			else {
				logWarning("call API failed... response code: " + respCode);

				if(callback!=null) {
					callback(false, respCode);
				}
			}
		}, (string error) => {

			if(callback!=null) {
				callback(false);
			}
		});
	}
}
