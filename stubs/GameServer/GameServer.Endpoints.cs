// Stands in for the game's server; it is not the real one. The endpoints S1-S23 that src/ConnManager.cs calls, each doing
// its work on what it was sent; the response fields are those the game's callers read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
	// GameManager.generateAccessToken: md5(token + "_TOKEN_SALT_PLACEHOLDER_" + timestamp).
	const string ACCESS_TOKEN_SALT = "_TOKEN_SALT_PLACEHOLDER_";
	// IAPManager.FULL_VERSION_PRODUCT_ID.
	const string FULL_VERSION_PRODUCT_ID = "com.example.shop.full_version";
	// Const.ARENA_RANKING_DATA_PER_PAGE, Const.ARENA_HISTORY_DATA_PER_PAGE.
	const int RANKING_PER_PAGE = 10, HISTORY_PER_PAGE = 10;
	// Challenge.Rule.Ranking; ArenaReward.Type.Gem, ArenaReward.Status.CLAIMED.
	const int RULE_RANKING = 1, REWARD_GEM = 1, REWARD_CLAIMED = 1;
	// A new party's score, and what a victory adds and a defeat takes.
	const int START_SCORE = 1000, SCORE_STEP = 10;

	Dictionary<string, Route> CreateRoutes()
	{
		Dictionary<string, Route> r = new Dictionary<string, Route>();
		Action<string, string, Func<Req, Reply>> add = (method, path, handler) => {
			r[path] = new Route { method = method, tail = path.EndsWith("/") && method == "GET", handler = handler };
		};
		add("GET", "/service_info/", ServiceInfo);				// S1
		add("GET", "/api/redeem_code/", RedeemCode);				// S2
		add("GET", "/player/exist/", UserExist);					// S3
		add("POST", "/player/register", Register);				// S4
		add("POST", "/player/login", Login);						// S5
		add("POST", "/player/logout", Logout);					// S6
		add("POST", "/player/save", SaveRecord);					// S7
		add("POST", "/player/load", LoadRecord);					// S8
		add("POST", "/player/records", RecordList);				// S9
		add("POST", "/arena/register", RegisterParty);			// S10
		add("GET", "/arena/view_challenge", ViewChallenge);		// S11
		add("POST", "/arena/load_challenge", LoadChallenge);		// S12
		add("POST", "/arena/get_opponents", Opponents);			// S13
		add("POST", "/arena/abandon_challenge", AbandonChallenge);	// S14
		add("POST", "/arena/begin_fight", BeginFight);			// S15
		add("POST", "/arena/create_record", CreateBattleRecord);	// S16
		add("GET", "/arena/get_ranking_list", RankingList);		// S17
		add("GET", "/arena/get_record_list", BattleList);			// S18
		add("GET", "/arena/get_reward_list", RewardList);			// S19
		add("POST", "/arena/claim_reward", ClaimReward);			// S20
		add("GET", "/transaction/retrieve_pwtrans", Transactions);	// S21
		add("GET", "/transaction/is_pwtrans_full_version", HasFullVersion);	// S22
		add("POST", "/transaction/", CreateTransaction);			// S23
		return r;
	}

	static string Md5(string s)
	{
		return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();
	}

	// RegisterDialog.checkUserId: 4 to 20 letters or digits.
	static bool ValidUid(string uid)
	{
		return uid != null && uid.Length >= 4 && uid.Length <= 20 && uid.All(c => c < 128 && char.IsLetterOrDigit(c));
	}

	// The calls after login send uid, access_token and timestamp; the access token is recomputed from the stored token.
	int Authorize(Req r, out Player p)
	{
		p = null;
		string uid = r.Str("uid"), accessToken = r.Str("access_token"), timestamp = r.Str("timestamp");
		if (string.IsNullOrEmpty(uid) || string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(timestamp)) {
			return PARAMETER_WRONG;
		}
		if (!state.players.TryGetValue(uid, out p)) {
			return USER_NOT_EXISTED;
		}
		return accessToken == Md5(p.token + ACCESS_TOKEN_SALT + timestamp) ? OK : VERIFY_ACCESS_TOKEN_FAILED;
	}

	int NextKey()
	{
		return state.nextKey++;
	}

	// S1: the service's switches (ServerInfo.bPlayInterstitialAd, bPlayRewardedVideoAd); the envelope's time is the clock.
	Reply ServiceInfo(Req r)
	{
		return Ok(new JsonObject { ["platform"] = r.tail, ["play_interstitial_ad"] = PlayInterstitialAd, ["play_rewarded_video_ad"] = PlayRewardedVideoAd });
	}

	// S2: a code the server knows, redeemed once (the request carries no player); data: the code and its gems.
	Reply RedeemCode(Req r)
	{
		int amount;
		if (!state.redeemCodes.TryGetValue(r.tail, out amount)) {
			return Fail(NO_DATA);
		}
		if (state.redeemedCodes.Contains(r.tail)) {
			return Fail(REQUEST_DENY);
		}
		state.redeemedCodes.Add(r.tail);
		return Ok(new JsonObject { ["code"] = r.tail, ["amount"] = amount }, true);
	}

	// S3: code 0 when the ID is taken (RegisterDialog.checkUserIdExistance), 301 when it is not a valid ID.
	Reply UserExist(Req r)
	{
		if (!ValidUid(r.tail)) {
			return Fail(INVALID_UID);
		}
		return Fail(state.players.ContainsKey(r.tail) ? OK : USER_NOT_EXISTED);
	}

	// What RegisterDialog and LoginDialog read: the email (none here: the players' web page sets it, not the game).
	JsonObject PlayerData(Player p)
	{
		return new JsonObject { ["uid"] = p.uid, ["email"] = null, ["nickname"] = p.nickname };
	}

	// S4: a new player with the token the game derived from ID and password, bound to the device; 98 when the ID is taken.
	Reply Register(Req r)
	{
		string uid = r.Str("uid"), token = r.Str("token"), deviceId = r.Str("device_id");
		if (string.IsNullOrEmpty(uid) || string.IsNullOrEmpty(token) || string.IsNullOrEmpty(r.Str("timestamp"))) {
			return Fail(PARAMETER_WRONG);
		}
		if (!ValidUid(uid)) {
			return Fail(INVALID_UID);
		}
		if (string.IsNullOrEmpty(deviceId)) {
			return Fail(INVALID_DEVICE_ID);
		}
		if (state.players.ContainsKey(uid)) {
			return Fail(REGISTER_DENY);
		}
		Player p = new Player { uid = uid, token = token, deviceId = deviceId, createdTime = Now() };
		state.players[uid] = p;
		return Ok(PlayerData(p), true);
	}

	// S5: 300 unknown ID, 99 wrong password (access token), 302 a device other than the one the account is bound to.
	Reply Login(Req r)
	{
		Player p;
		int code = Authorize(r, out p);
		if (code != OK) {
			return Fail(code == VERIFY_ACCESS_TOKEN_FAILED ? LOGIN_DENY : code);
		}
		string deviceId = r.Str("device_id");
		if (string.IsNullOrEmpty(deviceId) || deviceId != p.deviceId) {
			return Fail(INVALID_DEVICE_ID);
		}
		p.lastLoginTime = Now();
		return Ok(PlayerData(p), true);
	}

	// S6
	Reply Logout(Req r)
	{
		Player p;
		int code = Authorize(r, out p);
		return code == OK ? Ok() : Fail(code);
	}

	// S7: data is the game's GameData JSON as a string; kept as one more record of the player.
	Reply SaveRecord(Req r)
	{
		Player p;
		int code = Authorize(r, out p);
		if (code != OK) {
			return Fail(code);
		}
		string data = r.Str("data");
		try {
			if (!(JsonNode.Parse(data ?? "") is JsonObject)) {
				return Fail(JSON_DATA_WRONG);
			}
		}
		catch (System.Text.Json.JsonException) {
			return Fail(JSON_DATA_WRONG);
		}
		state.records.Add(new Record { pkey = NextKey(), uid = p.uid, createdTime = Now(), data = data });
		return Ok(null, true);
	}

	// S8: the player's record pkey, its GameData as a JSON object (GameData.parseJsonData).
	Reply LoadRecord(Req r)
	{
		Player p;
		int code = Authorize(r, out p);
		if (code != OK) {
			return Fail(code);
		}
		int pkey = r.Int("pkey");
		Record rec = state.records.FirstOrDefault(x => x.pkey == pkey && x.uid == p.uid);
		return rec == null ? Fail(NO_DATA) : Ok(JsonNode.Parse(rec.data));
	}

	// S9: the player's records, newest first (DataMenuDialog shows the first one's time), as GameRecord reads them.
	Reply RecordList(Req r)
	{
		Player p;
		int code = Authorize(r, out p);
		if (code != OK) {
			return Fail(code);
		}
		JsonArray list = new JsonArray();
		foreach (Record rec in state.records.Where(x => x.uid == p.uid).OrderByDescending(x => x.pkey)) {
			list.Add(new JsonObject { ["pkey"] = rec.pkey, ["created_time"] = rec.createdTime, ["uid"] = rec.uid });
		}
		return Ok(list);
	}

	// A challenge as ArenaScene.parseChallenge reads it.
	JsonObject PartyData(Party c)
	{
		Player p = state.players[c.uid];
		return new JsonObject {
			["pkey"] = c.pkey, ["uid"] = c.uid, ["nickname"] = p.nickname, ["country_code"] = p.countryCode,
			["rule"] = c.rule, ["category"] = c.category, ["score"] = c.score, ["win"] = c.win, ["lose"] = c.lose,
			["party_data"] = c.partyData.DeepClone()
		};
	}

	Party ActiveParty(string uid)
	{
		return state.parties.FirstOrDefault(x => x.uid == uid && x.active);
	}

	// S10: the player's party for a rule and category (Challenge.getTeammateCount monsters); 5001 while one is registered.
	Reply RegisterParty(Req r)
	{
		Player p;
		int code = Authorize(r, out p);
		if (code != OK) {
			return Fail(code);
		}
		int rule = r.Int("rule"), category = r.Int("category");
		JsonArray party = r.body["party_data"] as JsonArray;
		if (rule < 1 || rule > 2 || category < 1 || category > 3 || party == null || party.Count != (2 << (category - 1))) {
			return Fail(PARAMETER_WRONG);
		}
		if (ActiveParty(p.uid) != null) {
			return Fail(ARENA_DATA_HAS_EXISTED);
		}
		Party c = new Party { pkey = NextKey(), uid = p.uid, rule = rule, category = category, score = START_SCORE, active = true,
			appVersion = r.Str("app_version"), createdTime = Now(), partyData = (JsonArray)party.DeepClone() };
		state.parties.Add(c);
		return Ok(PartyData(c), true);
	}

	// S11: any party by its pkey (the ranking's party view).
	Reply ViewChallenge(Req r)
	{
		int pkey = r.Int("pkey");
		Party c = state.parties.FirstOrDefault(x => x.pkey == pkey);
		return c == null ? Fail(NO_DATA) : Ok(PartyData(c));
	}

	// S12: the player's registered party; 3 when there is none (ArenaScene then offers the rules).
	Reply LoadChallenge(Req r)
	{
		Player p;
		int code = Authorize(r, out p);
		if (code != OK) {
			return Fail(code);
		}
		Party c = ActiveParty(p.uid);
		return c == null ? Fail(NO_DATA) : Ok(PartyData(c));
	}

	// S13: other players' parties of the same rule and category (only the target's with ?target=), nearest score first.
	Reply Opponents(Req r)
	{
		Player p;
		int code = Authorize(r, out p);
		if (code != OK) {
			return Fail(code);
		}
		int rule = r.Int("rule"), category = r.Int("category");
		string target = r.query["target"];
		Party own = ActiveParty(p.uid);
		int score = own != null ? own.score : START_SCORE;
		JsonArray list = new JsonArray();
		foreach (Party c in state.parties.Where(x => x.active && x.uid != p.uid && x.rule == rule && x.category == category
				&& (target == null || x.uid == target)).OrderBy(x => Math.Abs(x.score - score))) {
			list.Add(PartyData(c));
		}
		return Ok(list);
	}

	Reply WithOwnParty(Req r, Func<Player, Party, Reply> action)
	{
		Player p;
		int code = Authorize(r, out p);
		if (code != OK) {
			return Fail(code);
		}
		int pkey = r.Int("pkey");
		Party c = state.parties.FirstOrDefault(x => x.pkey == pkey && x.uid == p.uid && x.active);
		return c == null ? Fail(NO_DATA) : action(p, c);
	}

	// S14: the party leaves the arena; the player may register another.
	Reply AbandonChallenge(Req r)
	{
		return WithOwnParty(r, (p, c) => {
			c.active = false;
			return Ok(null, true);
		});
	}

	// S15: a fight of the player's registered party begins.
	Reply BeginFight(Req r)
	{
		return WithOwnParty(r, (p, c) => Ok());
	}

	// S16: the fight's result: the party's win or loss and score, and a battle record for both players' histories.
	Reply CreateBattleRecord(Req r)
	{
		return WithOwnParty(r, (p, c) => {
			string opponentUid = r.Str("opponent_uid");
			if (string.IsNullOrEmpty(opponentUid)) {
				return Fail(PARAMETER_WRONG);
			}
			int victory = r.Int("victory") == 1 ? 1 : 0;
			if (victory == 1) {
				c.win++;
				c.score += SCORE_STEP;
			}
			else {
				c.lose++;
				c.score = Math.Max(0, c.score - SCORE_STEP);
			}
			state.battles.Add(new Battle { pkey = NextKey(), partyKey = c.pkey, uid = p.uid, nickname = p.nickname,
				opponentUid = opponentUid, opponentNickname = r.Str("opponent_nickname") ?? "", battleTime = r.Int("battle_time"),
				victory = victory, appVersion = r.Str("app_version"), createdTime = Now() });
			return Ok(null, true);
		});
	}

	// Registered parties of a rule and category, best first.
	List<Party> Ranked(int rule, int category)
	{
		return state.parties.Where(x => x.active && x.rule == rule && x.category == category)
			.OrderByDescending(x => x.score).ThenByDescending(x => x.win).ThenBy(x => x.pkey).ToList();
	}

	// S17: a page of ten ranks; with search=1 the page that holds the player; 3 when the page is empty.
	Reply RankingList(Req r)
	{
		List<Party> ranked = Ranked(r.Int("rule", RULE_RANKING), r.Int("category"));
		int page = r.Int("page");
		if (r.Int("search") == 1) {
			int index = ranked.FindIndex(x => x.uid == r.query["uid"]);
			if (index < 0) {
				return Fail(NO_DATA);
			}
			page = index / RANKING_PER_PAGE;
		}
		JsonArray list = new JsonArray();
		for (int i = page * RANKING_PER_PAGE; i >= 0 && i < ranked.Count && i < (page + 1) * RANKING_PER_PAGE; i++) {
			Party c = ranked[i];
			Player p = state.players[c.uid];
			list.Add(new JsonObject { ["ranking"] = i + 1, ["pkey"] = c.pkey, ["uid"] = c.uid, ["nickname"] = p.nickname,
				["country_code"] = p.countryCode, ["score"] = c.score, ["win"] = c.win, ["lose"] = c.lose });
		}
		return list.Count == 0 ? Fail(NO_DATA) : Ok(list);
	}

	// S18: the player's battles, newest first, ten a page: type 0 those the player fought, type 1 those fought against the player.
	Reply BattleList(Req r)
	{
		string uid = r.query["uid"];
		bool passive = r.Int("type") == 1;
		JsonArray list = new JsonArray();
		foreach (Battle b in state.battles.Where(x => passive ? x.opponentUid == uid : x.uid == uid).OrderByDescending(x => x.pkey)
				.Skip(Math.Max(0, r.Int("page")) * HISTORY_PER_PAGE).Take(HISTORY_PER_PAGE)) {
			list.Add(new JsonObject { ["uid"] = b.uid, ["nickname"] = b.nickname, ["opponent_uid"] = b.opponentUid,
				["opponent_nickname"] = b.opponentNickname, ["battle_time"] = b.battleTime, ["victory"] = b.victory,
				["created_time"] = b.createdTime });
		}
		return Ok(list);
	}

	JsonObject RewardData(Reward w)
	{
		return new JsonObject { ["pkey"] = w.pkey, ["uid"] = w.uid, ["rule"] = w.rule, ["category"] = w.category,
			["ranking"] = w.ranking, ["type"] = w.type, ["amount"] = w.amount, ["status"] = w.status,
			["created_time"] = w.createdTime, ["updated_time"] = w.updatedTime };
	}

	// S19: the player's rewards, newest first.
	Reply RewardList(Req r)
	{
		string uid = r.query["uid"];
		return Ok(new JsonArray(state.rewards.Where(x => x.uid == uid).OrderByDescending(x => x.pkey).Select(x => (JsonNode)RewardData(x)).ToArray()));
	}

	// S20: a reward of the player's, claimed once; 5 when it was claimed already.
	Reply ClaimReward(Req r)
	{
		Player p;
		int code = Authorize(r, out p);
		if (code != OK) {
			return Fail(code);
		}
		int pkey = r.Int("pkey");
		Reward w = state.rewards.FirstOrDefault(x => x.pkey == pkey && x.uid == p.uid);
		if (w == null) {
			return Fail(NO_DATA);
		}
		if (w.status == REWARD_CLAIMED) {
			return Fail(REQUEST_DENY);
		}
		w.status = REWARD_CLAIMED;
		w.updatedTime = Now();
		return Ok(RewardData(w), true);
	}

	// The end of a ranking season: the top ten of each category's ranking get gems, 15 for the first, 10 for the second
	// and third, 5 for the rest (the chests ArenaRewardDialog draws change at 5, 10 and 15). Returns how many were given.
	public int CloseSeason()
	{
		lock (gate) {
			int given = 0;
			for (int category = 1; category <= 3; category++) {
				List<Party> ranked = Ranked(RULE_RANKING, category);
				for (int i = 0; i < ranked.Count && i < 10; i++) {
					state.rewards.Add(new Reward { pkey = NextKey(), uid = ranked[i].uid, rule = RULE_RANKING, category = category,
						ranking = i + 1, type = REWARD_GEM, amount = i == 0 ? 15 : i < 3 ? 10 : 5, createdTime = Now(), updatedTime = Now() });
					given++;
				}
			}
			Save();
			return given;
		}
	}

	// S21: the player's recorded purchases; 3 when there are none.
	Reply Transactions(Req r)
	{
		string uid = r.query["uid"];
		JsonArray list = new JsonArray();
		foreach (Transaction t in state.transactions.Where(x => x.uid == uid)) {
			list.Add(new JsonObject { ["pkey"] = t.pkey, ["uid"] = t.uid, ["platform"] = t.platform, ["guid"] = t.guid,
				["product_id"] = t.productId, ["product_name"] = t.productName, ["currency"] = t.currency, ["price"] = t.price,
				["price_string"] = t.priceString, ["amount"] = t.amount, ["created_time"] = t.createdTime });
		}
		return list.Count == 0 ? Fail(NO_DATA) : Ok(list);
	}

	// S22: code 0 when the player has bought the full version, else 3.
	Reply HasFullVersion(Req r)
	{
		string uid = r.query["uid"];
		return Fail(state.transactions.Any(x => x.uid == uid && x.productId == FULL_VERSION_PRODUCT_ID) ? OK : NO_DATA);
	}

	// S23: a purchase the game reports, kept once per guid (IAPTransaction: each purchase has a new guid).
	Reply CreateTransaction(Req r)
	{
		Player p;
		int code = Authorize(r, out p);
		if (code != OK) {
			return Fail(code);
		}
		string guid = r.Str("guid");
		if (string.IsNullOrEmpty(guid) || string.IsNullOrEmpty(r.Str("product_id"))) {
			return Fail(PARAMETER_WRONG);
		}
		if (state.transactions.Any(x => x.guid == guid)) {
			return Fail(REQUEST_DENY);
		}
		state.transactions.Add(new Transaction { pkey = NextKey(), uid = p.uid, platform = r.Str("platform"), guid = guid,
			productId = r.Str("product_id"), productName = r.Str("product_name"), currency = r.Str("currency"), price = r.Str("price"),
			priceString = r.Str("price_string"), amount = r.Int("amount"), createdTime = Now() });
		return Ok(null, true);
	}
}
