// Stand-in for the game's own server: an HttpListener on 127.0.0.1 answering the seven JSON endpoints OsHttpManager posts to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

static class Program
{
	// NetworkData.ErrorCode and the game's coupon and purchase codes.
	const int Success = 0, BadRequest = 100, UserDataNotFoundFailed = 101, DailyRewardDuplicateFailed = 102, Expired = 103;

	class Account
	{
		public long id;
		public string socialId = "", deviceId = "", name = "", email = "", token, saveData = "", attendanceDate = "", lastLogin;
		public int totalLogin, rewardPaid;
		public List<string> usedCoupons = new List<string>();
	}

	class Order { public string sku, time; public long accountId; }

	class State
	{
		public long lastAccountId;
		public Dictionary<long, Account> accounts = new Dictionary<long, Account>();
		public Dictionary<string, Order> orders = new Dictionary<string, Order>();
	}

	class Coupon { public string code; public int diamond; public DateTime expiry; }

	// serverData.json: the coupon list, the diamonds granted to each account id in all (paid out by get_reward),
	// and the ids of the accounts that log in with debug on.
	class ServerData
	{
		public List<Coupon> coupons = new List<Coupon>();
		public Dictionary<long, int> rewards = new Dictionary<long, int>();
		public List<long> debugAccounts = new List<long>();
	}

	static State state;
	static ServerData serverData;
	static string statePath, gameDataPath;

	static int Main(string[] args)
	{
		int port = 8642;
		string dir = AppDomain.CurrentDomain.BaseDirectory, dataPath = Path.Combine(dir, "serverData.json");
		statePath = Environment.GetEnvironmentVariable("GAME_SERVER_STATE");
		for (int i = 0; i < args.Length; i += 2)
		{
			string value = i + 1 < args.Length ? args[i + 1] : null;
			switch (value == null ? null : args[i])
			{
				case "--port": port = int.Parse(value); break;
				case "--state": statePath = value; break;
				case "--data": dataPath = value; break;
				case "--game-data": gameDataPath = value; break;
				default:
					Console.Error.WriteLine("usage: GameServer.exe [--port 8642] [--state serverState.json] [--data serverData.json] [--game-data gameBaseDatas.json]");
					return 2;
			}
		}
		if (string.IsNullOrEmpty(statePath))
			statePath = Path.Combine(dir, "serverState.json");
		gameDataPath = gameDataPath ?? FindGameData(dir);
		serverData = JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(dataPath));
		state = File.Exists(statePath) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(statePath)) : new State();

		var listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/devil/json/");
		listener.Start();
		Console.CancelKeyPress += (s, e) => { e.Cancel = true; listener.Stop(); };
		Console.WriteLine("GameServer listening on http://127.0.0.1:" + port + "/devil/json/ (state " + statePath + ", game data " + gameDataPath + ")");
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try { context = listener.GetContext(); }
			catch (Exception) { break; }
			Handle(context);
		}
		Console.WriteLine("GameServer stopped");
		return 0;
	}

	// The repository's src/Resources/Json above the exe, else the copy GameServer.csproj puts beside it.
	static string FindGameData(string dir)
	{
		for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
		{
			string path = Path.Combine(d.FullName, "src", "Resources", "Json", "gameBaseDatas.json");
			if (File.Exists(path))
				return path;
		}
		return Path.Combine(dir, "gameBaseDatas.json");
	}

	static void Handle(HttpListenerContext context)
	{
		HttpListenerRequest request = context.Request;
		string endpoint = request.Url.AbsolutePath.Substring(request.Url.AbsolutePath.LastIndexOf('/') + 1);
		string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
		string token = request.Headers["token"];
		Account caller = token == null ? null : state.accounts.Values.FirstOrDefault(a => a.token == token);
		var items = new JObject();
		string reply = null;
		int code, status = 200;
		try
		{
			JObject query = body.Trim().Length == 0 ? new JObject() : JObject.Parse(body);
			Account account = FindAccount(query);
			switch (endpoint)
			{
				case "login.json": code = Login((JObject)query["account"] ?? new JObject(), items, out caller); break;
				case "get_game_datas.json":
					code = File.Exists(gameDataPath) ? Success : BadRequest;
					reply = code == Success ? File.ReadAllText(gameDataPath) : null;
					break;
				case "save_player.json": code = SavePlayer(account, (string)query["saveData"]); break;
				case "get_reward.json": code = GetReward(account, items); break;
				case "get_coupon.json": code = GetCoupon(account, (string)query["code"] ?? "", items); break;
				case "get_attendance.json": code = GetAttendance(account, items); break;
				case "buy_diamond.json": code = BuyDiamond(query, caller, items); break;
				default: code = status = 404; break;
			}
		}
		catch (Exception ex) when (ex is JsonException || ex is InvalidCastException || ex is FormatException || ex is ArgumentException)
		{
			code = BadRequest;
			items = new JObject { ["reason"] = ex.Message };
		}
		string message = Message(code);
		if (reply == null)
			reply = new JObject { ["errorCode"] = code, ["errorMessage"] = message, ["items"] = items }.ToString(Formatting.None);

		HttpListenerResponse response = context.Response;
		response.StatusCode = status;
		if (caller != null)
			response.AddHeader("TOKEN", caller.token);
		byte[] bytes = Encoding.UTF8.GetBytes(reply);
		response.ContentType = "application/json; charset=utf-8";
		response.ContentLength64 = bytes.Length;
		try
		{
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}
		catch (Exception ex) when (ex is HttpListenerException || ex is IOException) { }
		Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + endpoint + " account=" + (caller != null ? caller.id.ToString() : "-") + " -> " + code + " " + message);
		if (code == Success && endpoint != "get_game_datas.json")
			SaveState();
	}

	static string Message(int code)
	{
		switch (code)
		{
			case Success: return "ok";
			case BadRequest: return "bad request";
			case UserDataNotFoundFailed: return "not found";
			case DailyRewardDuplicateFailed: return "already done";
			case Expired: return "expired";
			default: return "unknown endpoint";
		}
	}

	static Account FindAccount(JObject query)
	{
		Account account;
		long id = query["accountId"] == null ? 0 : (long)query["accountId"];
		return state.accounts.TryGetValue(id, out account) ? account : null;
	}

	// Finds the account by social id, else by device id (a guest account a later Google sign-in adopts), else makes one.
	static int Login(JObject sent, JObject items, out Account account)
	{
		string socialId = (string)sent["socialId"] ?? "", deviceId = (string)sent["deviceId"] ?? "";
		account = socialId == "" ? null : state.accounts.Values.FirstOrDefault(a => a.socialId == socialId);
		if (account == null && deviceId != "")
			account = state.accounts.Values.FirstOrDefault(a => a.deviceId == deviceId && (socialId == "" || a.socialId == ""));
		if (account == null)
		{
			account = new Account { id = ++state.lastAccountId };
			state.accounts[account.id] = account;
		}
		if (account.socialId == "")
			account.socialId = socialId;
		account.deviceId = deviceId;
		account.name = (string)sent["name"] ?? "";
		account.email = (string)sent["email"] ?? "";
		account.totalLogin++;
		account.lastLogin = DateTime.Now.ToString("s");
		account.token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N").Substring(0, 8);

		items["accountId"] = account.id;
		items["debug"] = serverData.debugAccounts.Contains(account.id) ? 1 : 0;
		items["rewardDiamond"] = PendingReward(account);
		items["saveData"] = account.saveData;
		items["gameDataVersion"] = GameDataVersion();
		return Success;
	}

	static int PendingReward(Account account)
	{
		int granted;
		serverData.rewards.TryGetValue(account.id, out granted);
		return granted - account.rewardPaid;
	}

	// A hash of the game data file, so the game's cached get_game_datas reply changes with the file.
	static string GameDataVersion()
	{
		if (!File.Exists(gameDataPath))
			return "0";
		using (var sha = SHA1.Create())
			return BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(gameDataPath)), 0, 4).Replace("-", "").ToLowerInvariant();
	}

	static int SavePlayer(Account account, string saveData)
	{
		if (account == null)
			return UserDataNotFoundFailed;
		if (saveData == null)
			return BadRequest;
		account.saveData = saveData;
		return Success;
	}

	static int GetReward(Account account, JObject items)
	{
		if (account == null)
			return UserDataNotFoundFailed;
		int reward = PendingReward(account);
		account.rewardPaid += reward;
		items["rewardDiamond"] = reward;
		return Success;
	}

	static int GetCoupon(Account account, string code, JObject items)
	{
		Coupon coupon = serverData.coupons.FirstOrDefault(c => string.Equals(c.code, code.Trim(), StringComparison.OrdinalIgnoreCase));
		if (coupon == null || account == null)
			return UserDataNotFoundFailed;
		if (account.usedCoupons.Contains(coupon.code))
			return DailyRewardDuplicateFailed;
		if (DateTime.Today > coupon.expiry.Date)
			return Expired;
		account.usedCoupons.Add(coupon.code);
		items["diamond"] = coupon.diamond;
		return Success;
	}

	static int GetAttendance(Account account, JObject items)
	{
		if (account == null)
			return UserDataNotFoundFailed;
		string today = DateTime.Now.ToString("yyyyMMdd");
		if (account.attendanceDate == today)
			return DailyRewardDuplicateFailed;
		account.attendanceDate = today;
		items["attendanceDate"] = today;
		return Success;
	}

	// The SKU's last part names a real-money upgrade of the game data (PurchaseManager.GetSKUSuffix); each order id is paid once.
	static int BuyDiamond(JObject query, Account caller, JObject items)
	{
		string sku = (string)query["SKU"] ?? "", orderId = (string)query["orderId"] ?? "";
		string suffix = sku.Substring(sku.LastIndexOf('.') + 1);
		if (!File.Exists(gameDataPath))
			return UserDataNotFoundFailed;
		var upgrades = JObject.Parse(File.ReadAllText(gameDataPath))["items"]["upgradeBases"];
		if (!upgrades.Any(u => (string)u["treasureType"] == "Money" && string.Equals((string)u["keyName"], suffix, StringComparison.OrdinalIgnoreCase)))
			return UserDataNotFoundFailed;
		if (state.orders.ContainsKey(orderId))
			return DailyRewardDuplicateFailed;
		state.orders[orderId] = new Order { sku = sku, time = (string)query["time"], accountId = caller != null ? caller.id : 0 };
		items["orderId"] = orderId;
		return Success;
	}

	static void SaveState()
	{
		string temp = statePath + ".tmp";
		File.WriteAllText(temp, JsonConvert.SerializeObject(state, Formatting.Indented));
		if (File.Exists(statePath))
			File.Replace(temp, statePath, null);
		else
			File.Move(temp, statePath);
	}
}
