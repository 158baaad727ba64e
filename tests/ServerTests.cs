// Start-up, saves and the server: jobs 1-3, 30-32, 36, 39-42, and the rules of loading, OsHttpManager, coupons and attendance.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using CodeStage.AntiCheat.ObscuredTypes;
using Datas;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Each test boots the game through World and advances the hosted engine frame by frame. Any step
/// that waits on a server reply or a box goes through RunUntil, Box or Settle rather than asserting
/// at once.
/// </summary>
public class ServerTests
{
	// Game seconds to wait for a reply; frames sleep only briefly while a request is in flight.
	const float Wait = 120;

	static Account Account { get { return Singleton<AccountManager>.Instance.account; } }
	static BottomPanel Bottom { get { return SceneSingleton<BottomPanel>.Instance; } }
	/// <summary>
	/// Local date in the same yyyyMMdd form that the attendance date is compared with.
	/// </summary>
	static string Today { get { return DateTime.Now.ToString("yyyyMMdd"); } }

	[Fact]
	public void StartUpLogsInAndLoadsTheTowerScene()
	{
		World.ToTower();
		// The first account on the server gets id 1, and the game data reply is cached under its
		// url with the request body, the data version and version name, appended.
		Assert.Equal(1L, (long)Account.id);
		Assert.NotEqual("", (string)Account.socialId);
		Assert.NotNull(UpgradeBase.GetUpgradeBase("BuildFloor"));
		Assert.False(GameManager.isDebug || SceneSingleton<TopPanel>.Instance.transform.Find("DebugPanel").gameObject.activeSelf);
		Assert.Contains("accountId", ObscuredPrefs.GetString("loginData"));
		string dataUrl = GameManager.GetServerUrl() + "get_game_datas.json?ver=" + Account.gameDataVersion;
		Assert.Contains("upgradeBases", ObscuredPrefs.GetString(dataUrl + "{\"gameDataVersion\":\"" + Account.gameDataVersion + "\",\"versionName\":\"1.0.0\"}"));
	}

	[Fact]
	public void FailedSignInOffersGuestPlay()
	{
		World.Boot();
		// localUser has an internal setter, so reflection swaps in a user whose sign-in fails.
		// Cancelling the guest-play box brings it back, and OK starts the tower as a guest with an
		// empty social id but server id 1.
		typeof(Social).GetProperty("localUser").SetValue(null, new NoSignIn());
		Press(Box("로그인 없이 게임을 진행 하시겠어요?"), false);
		Press(Box("로그인 없이 게임을 진행 하시겠어요?"));
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "TowerScene" && Singleton<GameManager>.Instance.isInPlay, Wait));
		Assert.Equal("", (string)Account.socialId);
		Assert.Equal(1L, (long)Account.id);
	}

	[Fact]
	public void FirstStartMakesANewGameAndDrawsIt()
	{
		World.ToTower();
		Player player = World.Player;
		// A new game has top floor 2 and three floors drawn at three different heights, and it is
		// saved under SaveKey plus account id 1.
		Assert.Equal(2, player.GetTopFloor());
		Assert.NotNull(player.GetUnits<Devil>().Single().sprite);
		Assert.All(player.GetUnits<Floor>(), floor => Assert.NotNull(floor.sprite));
		Assert.Equal(3, player.GetUnits<Floor>().Select(floor => floor.sprite.transform.position.y).Distinct().Count());
		Assert.Contains("Datas.Devil", ObscuredPrefs.GetString(DataManager.SaveKey + 1));
	}

	[Fact]
	public void SaveKeepsLocalAndServerCopies()
	{
		World.ToTower();
		Settle();
		World.Player.gold = 4321;
		// The save button writes the local copy at once, while the server copy is checked only
		// after the queue drains, as the text 4321.0 in the server's state file.
		SceneSingleton<TopPanel>.Instance.TouchedSaveButton();
		Assert.Contains("4321", ObscuredPrefs.GetString(DataManager.SaveKey + 1));
		Settle();
		Assert.True(ServerHolds("4321.0"));
	}

	[Fact]
	public void LoginRewardIsDeliveredOnOk()
	{
		World.ToTower();
		Assert.NotEqual(0, (int)Account.rewardDiamond);
		List<string> texts = Settle();
		Assert.Contains("다이아몬드 300개가 배달되었습니다.", texts);
		Assert.Equal(0, (int)Account.rewardDiamond);
		Assert.Equal(300, (double)World.Player.diamond);
		// With play stopped, asking for the login reward queues no request.
		Singleton<GameManager>.Instance.isInPlay = false;
		Singleton<AccountManager>.Instance.RequestReward("login");
		Assert.Empty(Singleton<OsHttpManager>.Instance.requestQueue);
	}

	[Fact]
	public void CouponDeliversDiamonds()
	{
		World.ToTower();
		Settle();
		double diamonds = World.Player.diamond;
		Assert.Equal("다이아몬드 100개가 배달되었습니다.", Coupon("WELCOME"));
		Assert.Equal(diamonds + 100, (double)World.Player.diamond);
		Assert.Equal("", Bottom.couponPanel.inputText.text);
	}

	[Fact]
	public void AttendancePaysTheDayRewardWhenOpened()
	{
		World.ToTower();
		Settle();
		Player player = World.Player;
		double diamonds = player.diamond;
		Assert.Equal((0, ""), (player.attendanceCount, player.attendanceDate));
		Bottom.ShowAttendancePanel();
		Press(Box("1일차 보상이 지급되었습니다"));
		Assert.Equal((1, Today), (player.attendanceCount, player.attendanceDate));
		Assert.Equal(diamonds + 10, (double)player.diamond);

		// Day 10 is reached by setting 9 claimed days and an old date. The test server answers
		// with today's date, and day 10 pays 500 diamonds on top of day 1's 10.
		player.attendanceCount = 9;
		player.attendanceDate = "20000101";
		using (Fake((context, body) => Reply(0, "", "{\"attendanceDate\":\"" + Today + "\"}")))
		{
			OpenAttendance();
			Press(Box("10일차 보상이 지급되었습니다"));
		}
		Assert.Equal(diamonds + 10 + 500, (double)player.diamond);
	}

	[Fact]
	public void PushNoticeShowsOnResumeAndOpensItsUrl()
	{
		World.ToTower();
		Settle();
		GoogleCloudMessageService gcm = GoogleCloudMessageService.instance;
		Assert.Equal(gcm.registrationId, (string)Account.notificationId);
		List<string> urls = Logs("Application.OpenURL: ");
		// On resume the game reads the last push message: a notice type shows its alert in a box,
		// and OK opens its url and clears the message.
		gcm.lastMessage = "{type=notice, alert=점검 안내, url=http://notice}";
		EngineHost.Pause(false);
		Press(Box("점검 안내"));
		Assert.Equal(new[] { "http://notice" }, urls);
		Assert.Equal("", gcm.lastMessage);
	}

	[Fact]
	public void PauseSavesAndResumeAddsTimeAwayToNonLifeResearch()
	{
		World.ToTower();
		Settle();
		Player player = World.Player;
		player.gold = 1000;
		UpgradeBase cooldown = UpgradeBase.GetUpgradeBase("RewardGold"), research = UpgradeBase.GetUpgradeBase("ResearchFood");
		cooldown.StartLevelUpProgress();
		research.StartLevelUpProgress();
		// Pausing stores pauseTime and saves it, and while paused a game second does not advance
		// the RewardGold cooldown.
		EngineHost.Pause(true);
		long paused = player.pauseTime;
		Assert.NotEqual(0, paused);
		Assert.Contains("\"pauseTime\": " + paused, ObscuredPrefs.GetString(DataManager.SaveKey + 1));
		double level = cooldown.currentFloatLevel;
		EngineHost.Run(1);
		Assert.Equal(level, cooldown.currentFloatLevel);
		// Moving pauseTime an hour earlier makes resume add an hour away: the cooldown completes
		// to 1 while ResearchFood stays in progress, and pauseTime goes back to 0.
		player.pauseTime -= TimeSpan.FromHours(1).Ticks;
		EngineHost.Pause(false);
		EngineHost.Step();
		Assert.Equal(1, cooldown.currentFloatLevel);
		Assert.True(research.IsLevelUpInProgress());
		Assert.Equal(0, player.pauseTime);
		Settle();
		Assert.True(ServerHolds(paused.ToString()));
	}

	[Fact]
	public void ServerNoticeHoldsTheQueueUntilClosed()
	{
		World.ToTower();
		Settle();
		List<string> urls = Logs("Application.OpenURL: ");
		var bodies = new List<string>();
		// The first reply carries notice code 2, so the second save is held: after a game second
		// only one body has reached the server. The held save is sent only after the box is closed
		// with OK, which also opens the reply's url.
		using (Fake((context, body) => { bodies.Add(body); return bodies.Count == 1 ? Reply(2, "notice2") : Reply(0); }))
		{
			SceneSingleton<TopPanel>.Instance.TouchedSaveButton();
			SceneSingleton<TopPanel>.Instance.TouchedSaveButton();
			OsMsgBox box = Box("notice2");
			Assert.Equal("닫기", box.cancelText.text);
			EngineHost.Run(1);
			Assert.Single(bodies);
			Press(box);
			Assert.Equal(new[] { "http://u" }, urls);
			Assert.True(EngineHost.RunUntil(() => bodies.Count == 2, Wait));
		}
	}

	[Fact]
	public void HackToolFoundForcesQuit()
	{
		World.ToTower();
		Settle();
		GameManager gameManager = Singleton<GameManager>.Instance;
		// The private result handler is reached by reflection. An unknown package shows nothing,
		// while a listed one shows the box and requests quit between 2.9 and 3.1 game seconds, and
		// OK marks the player with detectedHack 1.
		MethodInfo checkResult = typeof(GameManager).GetMethod("OnHackToolPackageCheckResult", BindingFlags.Instance | BindingFlags.NonPublic);
		checkResult.Invoke(gameManager, new object[] { new AN_PackageCheckResult("com.other.tool", true) });
		Assert.Null(Object.FindObjectOfType<OsMsgBox>());
		checkResult.Invoke(gameManager, new object[] { new AN_PackageCheckResult("org.sbtools.gamehack", true) });
		OsMsgBox box = Box("비정상적인 플레이나 프로그램이 감지되었습니다");
		EngineHost.Run(2.9f);
		Assert.False(EngineHost.QuitRequested);
		EngineHost.Run(0.2f);
		Assert.True(EngineHost.QuitRequested);
		box.okButton.onClick.Invoke();
		Assert.Equal(1, World.Player.detectedHack);
	}

	[Fact]
	public void ServerDebugFlagShowsTheDebugPanelWhoseButtonsGrantAndRestart()
	{
		// debugAccounts lists account 1, the id this start gets, which turns on debug mode and its
		// panel. The money button sets keys to 1,000,000 and diamonds to at least that, and New
		// restarts through IntroScene into a fresh game with honor 1 and no diamonds.
		World.ToTower(serverData: "{ \"debugAccounts\": [1] }");
		Settle();
		Assert.True(GameManager.isDebug);
		TopPanel top = SceneSingleton<TopPanel>.Instance;
		Assert.True(top.transform.Find("DebugPanel").gameObject.activeSelf);
		Player player = World.Player;
		top.TouchedShowMeTheMoney();
		Assert.Equal(1000000, (double)player.treasureKey);
		Assert.True(player.diamond >= 1000000);
		top.TouchedHonorUp();
		Assert.Equal(2, (int)player.honor);
		top.TouchedNewButton();
		Assert.Equal("IntroScene", Application.loadedLevelName);
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "TowerScene", Wait));
		EngineHost.Step();
		Assert.Equal(1, (int)World.Player.honor);
		Assert.Equal(0, (double)World.Player.diamond);
	}

	[Fact]
	public void LoadPicksTheNewerOrAdminSaveAndTheMakersSaveWhenNoneExists()
	{
		World.ToTower();
		Settle();
		// Save(gold, elapsed, admin) marks each copy by its gold. The copy with more
		// realElapsedTime wins: the server's 222 at 100 beats the local 111 at 50, and the local
		// 111 at 100 wins next. An admin server copy wins even with less time.
		Assert.Equal(222, Reload(Save(111, 50), Save(222, 100)));
		Assert.Equal(111, Reload(Save(111, 100), Save(222, 50)));
		Assert.Equal(222, Reload(Save(111, 100), Save(222, 50, 1)));
		// The server save is cleared once used, and with no local or server save for the account,
		// the save under key 0 is loaded.
		Assert.Null((string)Account.saveData);
		ObscuredPrefs.SetString(DataManager.SaveKey + 0, Save(333, 1));
		Assert.Equal(333, Reload("", null));
	}

	[Fact]
	public void LoadRepairsABrokenSave()
	{
		World.ToTower();
		Settle();
		Player player = World.Player;
		long floorId = player.GetFloor(0).id;
		// A hero that targets a floor id makes the save broken, so loading removes heroes and
		// shows the repair box. A devil that targets a floor brings the serious-error box and a
		// target of 0.
		var hero = new Hero("1", 1, false) { targetStructureId = floorId };
		player.units.Add(hero);
		Assert.Equal(555, Reload(Save(555, 1), null));
		Press(Box("세이브 데이터에 오류가 발견되어 오류를 복구하였습니다"));
		Settle();
		Assert.Empty(World.Player.GetUnits<Hero>());
		World.Player.GetUnits<Devil>().Single().targetStructureId = World.Player.GetFloor(0).id;
		Assert.Equal(666, Reload(Save(666, 1), null));
		Press(Box("세이브 심각한 오류가 발견되어 오류를 복구하였습니다"));
		Assert.Equal(0, World.Player.GetUnits<Devil>().Single().targetStructureId);
	}

	[Fact]
	public void LoadKeepsALegendShrunkenHerosStatsAndWounds()
	{
		World.ToTower();
		Settle();
		// A legend hero made mini and wounded to 1 hp keeps its hp, maxima, attack, gold and mini
		// count across a save and load.
		var hero = new Hero("1", 1, true);
		hero.MakeMini();
		hero.hp = 1;
		World.Player.units.Add(hero);
		Func<Hero, double[]> stats = h => new double[] { h.hp, h.hpMax, h.mpMax, h.attack, h.gold, h.miniCount };
		double[] saved = stats(hero);
		Reload(Save(1, 1), null);
		Assert.Equal(saved, stats(World.Player.GetUnits<Hero>().Single()));
	}

	[Fact]
	public void OsHttpManagerActsOnServerNoticeCodes()
	{
		World.ToTower();
		Settle();
		List<string> urls = Logs("Application.OpenURL: ");
		var got = new List<NetworkData>();
		// The test server reads code on each request, so changing it between sends changes the
		// next reply.
		int code = 1;
		using (Fake((context, body) => Reply(code, "notice" + code)))
		{
			// Code 1 reaches the callback at once with no box. Code 3 shows a box without a cancel
			// button and holds the reply until OK. Code 150 passes with no box but opens the url,
			// as code 3 did.
			Send("a", got);
			Assert.True(EngineHost.RunUntil(() => got.Count == 1, Wait));
			Assert.Equal(1, got[0].errorCode);
			Assert.Null(Object.FindObjectOfType<OsMsgBox>());
			code = 3;
			Send("b", got);
			OsMsgBox box = Box("notice3");
			Assert.False(box.cancelButtonTransfrom.gameObject.activeSelf);
			Assert.Single(got);
			Press(box);
			Assert.Equal(3, got[1].errorCode);
			code = 150;
			Send("c", got);
			Assert.True(EngineHost.RunUntil(() => got.Count == 3, Wait));
			Assert.Null(Object.FindObjectOfType<OsMsgBox>());
			Assert.Equal(new[] { "http://u", "http://u" }, urls);
			// Code 4 returns to CompanyScene and logs out. The game's own requests after that get
			// code 5, whose box is pressed twice before IntroScene loads, and request d never
			// reaches the callback.
			code = 4;
			Send("d", got);
			Press(Box("notice4"));
			Assert.Equal("CompanyScene", Application.loadedLevelName);
			Assert.False(Singleton<AccountManager>.Instance.isLogin);
			code = 5;
			Press(Box("notice5"));
			Press(Box("notice5"));
			EngineHost.Run(5);
			Assert.Equal("IntroScene", Application.loadedLevelName);
			Assert.Equal(3, got.Count);
			Assert.Equal(5, urls.Count);
		}
	}

	[Fact]
	public void OsHttpManagerRetriesNetworkAndServerErrors()
	{
		World.ToTower();
		Settle();
		// Nothing listens on this free port yet, so the first request fails with a network error
		// box that offers retry and restart.
		int port = World.FreePort();
		Singleton<GameManager>.Instance.buildInfo.serverUrl = "http://127.0.0.1:" + port + "/devil/json/";
		var got = new List<NetworkData>();
		Send("a", got, true);
		OsMsgBox box = Box("네트웍 오류가 발생하였습니다.");
		Assert.Equal("재시도", box.okText.text);
		Assert.Equal("게임 재시작", box.cancelText.text);
		string answer = "not json";
		// The test server then takes the same port: the retry gets invalid JSON and a server-error
		// box, and the next retry gets a good reply with code 0.
		using (Fake((context, body) => answer, port))
		{
			Press(box);
			box = Box("서버 오류가 발생하였습니다");
			answer = Reply(0);
			Press(box);
			Assert.True(EngineHost.RunUntil(() => got.Count == 1, Wait));
			Assert.Equal(0, got[0].errorCode);
			answer = "not json";
			// Without retry, invalid JSON reaches the callback as -1001 and code 1500 comes
			// through with no box. With isDebug set by reflection the same code shows a debug box,
			// is still delivered, and OK goes to CompanyScene.
			Send("b", got);
			Assert.True(EngineHost.RunUntil(() => got.Count == 2, Wait));
			Assert.Equal(-1001, got[1].errorCode);
			answer = Reply(1500, "odd");
			Send("c", got, true);
			Assert.True(EngineHost.RunUntil(() => got.Count == 3, Wait));
			Assert.Equal(1500, got[2].errorCode);
			Assert.Null(Object.FindObjectOfType<OsMsgBox>());
			typeof(GameManager).GetProperty("isDebug").SetValue(null, true);
			Send("d", got, true);
			box = Box("odd(1500)");
			Assert.Equal("오류(DebugBuild)", box.titleText.text);
			Assert.Equal(4, got.Count);
			Press(box);
			Assert.Equal("CompanyScene", Application.loadedLevelName);
		}
	}

	[Fact]
	public void OsHttpManagerCachesGoodRepliesAndSendsTheNewToken()
	{
		World.ToTower();
		Settle();
		const string token = "0123456789abcdef0123456789abcdef-fake";
		var hits = new List<string>();
		using (Fake((context, body) =>
		{
			hits.Add(body + " " + context.Request.Headers["token"] + " " + context.Request.Headers["apiVer"] + " " + (context.Request.Headers["subToken"] != null));
			context.Response.AddHeader("TOKEN", token);
			return body.Contains("bad") ? Reply(150) : Reply(0, "", "{\"n\":7}");
		}))
		{
			var got = new List<NetworkData>();
			// The second perm and temp sends are answered from the cache, while bad (code 150) is
			// not cached and hits twice: four hits for six sends.
			foreach (string name in new[] { "perm", "perm", "bad", "bad", "temp", "temp" })
				Send(name, got, false, name == "temp" ? OsHttpManager.CachePolicy.Impermanent : OsHttpManager.CachePolicy.Permanent);
			Assert.True(EngineHost.RunUntil(() => got.Count == 6, Wait));
			Assert.Equal(new[] { 0, 0, 150, 150, 0, 0 }, got.Select(d => d.errorCode));
			Assert.Equal(7, got[1].items["n"]);
			Assert.Equal(4, hits.Count);
			// The returned token is asserted absent from the fourth hit and present, with apiVer 1
			// and a subToken, on the request sent afterwards.
			Assert.DoesNotContain(token, hits[3]);
			Send("next", got);
			Assert.True(EngineHost.RunUntil(() => got.Count == 7, Wait));
			Assert.EndsWith(token + " 1 True", hits[4]);
		}
		string url = GameManager.GetServerUrl();
		// Only the Permanent reply is stored in ObscuredPrefs, under url + name + JSON body, and
		// the Impermanent one leaves nothing there.
		Assert.Contains("\"n\":7", ObscuredPrefs.GetString(url + "perm{\"n\":\"perm\"}"));
		Assert.Equal("", ObscuredPrefs.GetString(url + "temp{\"n\":\"temp\"}"));
	}

	[Fact]
	public void CouponRefusesUnknownUsedExpiredAndShortCodes()
	{
		World.ToTower();
		Settle();
		Assert.Equal("다이아몬드 300개가 배달되었습니다.", Coupon("DEVILTOWER"));
		// A one-letter code is refused on the device with no request queued.
		TypeCoupon("D");
		Bottom.couponPanel.TouchedSendButton();
		Assert.Empty(Singleton<OsHttpManager>.Instance.requestQueue);
		Assert.Equal("두글자 이상 입력해주세요", Answer());
		Assert.Equal("존재하지 않는 쿠폰입니다", Coupon("NOPE"));
		Assert.Equal("이미 사용하신 쿠폰입니다", Coupon("DEVILTOWER"));
		Assert.Equal("쿠폰 사용기한이 만료되었습니다", Coupon("OPENBETA"));
		// Sixteen letters typed and one Del leave fourteen, so the field holds fifteen at most.
		TypeCoupon("QWERTYUIOPASDFGH");
		Key("Del").onClick.Invoke();
		Assert.Equal("QWERTYUIOPASDF", Bottom.couponPanel.inputText.text);
	}

	[Fact]
	public void AttendanceIsClaimedOncePerDay()
	{
		World.ToTower();
		Settle();
		Player player = World.Player;
		OpenAttendance();
		Settle();
		int count = player.attendanceCount;
		// An old local date still meets the server's record for today, so the already-claimed box
		// appears and the count stays.
		player.attendanceDate = "20000101";
		OpenAttendance();
		Press(Box("이미 오늘의 보상이 지급되었습니다."));
		Assert.Equal(count, player.attendanceCount);
		// With today's date the panel sends nothing and shows no box.
		player.attendanceDate = Today;
		OpenAttendance();
		Assert.Empty(Singleton<OsHttpManager>.Instance.requestQueue);
		EngineHost.Run(1);
		Assert.Null(Object.FindObjectOfType<OsMsgBox>());
	}

	[Fact]
	public void LoginFallsBackToTheCachedLoginButAsksForGoogleSignInOnCode101()
	{
		World.ToTower();
		Settle();
		// With the server gone, ResetGame logs in from the cached login and keeps id 1. A reply of
		// 101 instead asks for Google sign-in: its box comes back after OK, and the game stays
		// logged out with the loading panel hidden.
		World.Server.Dispose();
		Singleton<GameManager>.Instance.ResetGame();
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "TowerScene" && Singleton<AccountManager>.Instance.isLogin, Wait));
		Assert.Equal(1L, (long)Account.id);
		using (Fake((context, body) => Reply(101)))
		{
			Singleton<GameManager>.Instance.ResetGame();
			Press(Box("플레이 하셨던 계정이 있습니다. 사용하셨던 구글아이디로 로그인 해주세요."));
			Box("플레이 하셨던 계정이 있습니다.");
			Assert.False(Singleton<AccountManager>.Instance.isLogin);
			Assert.False(PrefabSingleton<LodingPanel>.Instance.gameObject.activeSelf);
		}
	}

	[Fact]
	public void WithoutServerTheGameStartsAsGuestAndRefusesServerServices()
	{
		// false starts with no server: account id 0, game data still present, coupon and
		// attendance refused with their boxes, and saves only under key 0.
		World.ToTower(false);
		Settle();
		Assert.Equal(0L, (long)Account.id);
		Assert.NotNull(UpgradeBase.GetUpgradeBase("BuildFloor"));
		Assert.Equal("서버에서 유저정보를 찾을 수 없습니다. 네트웍이 연결된 상태에서 게임을 재 실행해 주세요.", Coupon("WELCOME"));
		World.Player.attendanceDate = "";
		OpenAttendance();
		Press(Box("서버에 접속할 수 없습니다. 네트웍 연결을 확인해 주세요."));
		Assert.Equal(0, World.Player.attendanceCount);
		World.Player.gold = 777;
		SceneSingleton<TopPanel>.Instance.TouchedSaveButton();
		Settle();
		Assert.Contains("777", ObscuredPrefs.GetString(DataManager.SaveKey + 0));
	}

	// ---- helpers ----

	sealed class NoSignIn : ILocalUser
	{
		/// <summary>
		/// Reports failure at once, on the calling thread.
		/// </summary>
		public void Authenticate(Action<bool> callback) { callback(false); }
		public bool authenticated { get { return false; } }
		public string id { get { return ""; } }
		public string userName { get { return ""; } }
	}

	static OsMsgBox Box(string text, float max = Wait)
	{
		OsMsgBox box = null;
		// FindObjectOfType returns a single box, so a different box in front keeps this waiting
		// until max game seconds pass. An empty text matches any box, and the failure message
		// names the box shown.
		Assert.True(EngineHost.RunUntil(() => (box = Object.FindObjectOfType<OsMsgBox>()) != null && box.contentText.text.Contains(text), max),
			"no box with: " + text + (box != null ? " (shown: " + box.contentText.text + ")" : ""));
		return box;
	}

	static void Press(OsMsgBox box, bool ok = true)
	{
		(ok ? box.okButton : box.cancelButton).onClick.Invoke();
		// One frame after the click lets the handler's follow-up run.
		EngineHost.Step();
	}

	// Lets queued requests finish, then presses OK on every box left open; returns their texts.
	static List<string> Settle()
	{
		// Waits for the request queue to empty, then presses at most 10 boxes, so a box that keeps
		// reopening cannot loop forever.
		EngineHost.RunUntil(() => Singleton<OsHttpManager>.Instance.requestQueue.Count == 0, Wait);
		var texts = new List<string>();
		for (OsMsgBox box; texts.Count < 10 && (box = Object.FindObjectOfType<OsMsgBox>()) != null; Press(box))
			texts.Add(box.contentText.text);
		return texts;
	}

	// The lines the game logs from now on that start with the prefix, without it.
	static List<string> Logs(string prefix)
	{
		var lines = new List<string>();
		// The callback stays registered for the rest of the run.
		Application.RegisterLogCallback((condition, stack, type) =>
		{
			if (condition.StartsWith(prefix)) lines.Add(condition.Substring(prefix.Length));
		});
		return lines;
	}

	static void Send(string name, List<NetworkData> got, bool retry = false, OsHttpManager.CachePolicy cache = OsHttpManager.CachePolicy.None)
	{
		// The body is {"n": name} and each reply is appended to got, and the cache keys checked in
		// the caching test are built from this url and body.
		Singleton<OsHttpManager>.Instance.Request(GameManager.GetServerUrl() + name, new Dictionary<string, object> { { "n", name } }, got.Add, retry, cache);
	}

	static string Reply(int code, string message = "", string items = "{\"url\":\"http://u\"}")
	{
		// The default items carry the url that the url assertions look for.
		return "{\"errorCode\":" + code + ",\"errorMessage\":\"" + message + "\",\"items\":" + items + "}";
	}

	// A fake game server on 127.0.0.1 (a free port unless given) that the game is pointed at.
	static HttpListener Fake(Func<HttpListenerContext, string, string> reply, int port = 0)
	{
		// The listener thread ends when GetContext throws after the listener stops, as at the end
		// of a using block. Each reply is written in UTF-8 and its response closed.
		if (port == 0) port = World.FreePort();
		var listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Singleton<GameManager>.Instance.buildInfo.serverUrl = "http://127.0.0.1:" + port + "/devil/json/";
		new Thread(() =>
		{
			while (true)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
				byte[] bytes = Encoding.UTF8.GetBytes(reply(context, body));
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}) { IsBackground = true }.Start();
		return listener;
	}

	static bool ServerHolds(string text)
	{
		// Polls the server's state file up to 200 times at 50 ms, about 10 real seconds, and an
		// IOException, as while the file is being written, just means another try.
		for (int i = 0; i < 200; i++, Thread.Sleep(50))
			try { if (File.ReadAllText(World.Server.StatePath).Contains(text)) return true; }
			catch (IOException) { }
		return false;
	}

	static string Save(double gold, double elapsed, int admin = 0)
	{
		Player player = World.Player;
		player.gold = gold;
		player.realElapsedTime = elapsed;
		player.isAdmin = admin;
		return DataManager.ConvertDataToJson(player);
	}

	// Puts the given local and server saves in place and rebuilds the tower scene; returns the gold of the save loaded.
	static double Reload(string local, string server)
	{
		// The local copy goes under SaveKey plus the current account id, and loading the scene
		// with one Step makes the game choose between the two copies.
		ObscuredPrefs.SetString(DataManager.SaveKey + Account.id, local);
		Account.saveData = server;
		Application.LoadLevel("TowerScene");
		EngineHost.Step();
		return World.Player.gold;
	}

	static Button Key(string label)
	{
		// Keys are found by the label of their child Text, and First throws if no key has that
		// label.
		return Bottom.couponPanel.keyboardLines.SelectMany(line => line.Cast<Transform>()).Select(t => t.GetComponent<Button>())
			.First(b => b.transform.Find("Text").GetComponent<Text>().text == label);
	}

	// Opens the coupon panel afresh and types the code on its keyboard.
	static void TypeCoupon(string code)
	{
		Bottom.CloseFrontOverBoard();
		Bottom.ShowCouponPanel();
		foreach (char c in code)
			Key(c.ToString()).onClick.Invoke();
	}

	// Closes the next box; returns its text.
	static string Answer()
	{
		OsMsgBox box = Box("");
		string text = box.contentText.text;
		Press(box);
		return text;
	}

	static string Coupon(string code)
	{
		TypeCoupon(code);
		Bottom.couponPanel.TouchedSendButton();
		// Returns the text of the box that answers the send.
		return Answer();
	}

	static void OpenAttendance()
	{
		Bottom.CloseFrontOverBoard();
		Bottom.ShowAttendancePanel();
	}
}
