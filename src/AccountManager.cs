/*
 * Signs the player in and loads the game's base data. BeginLogin gathers device details into the
 * shared account and tries Google Play sign-in; if that fails, a dialog offers to play as a guest
 * or to retry sign-in. LoginWithObsServer then posts the account to the server's login endpoint.
 * On success, or from a cached copy, it fills server fields into the account and calls
 * UpdateGameData. UpdateGameData installs the Datas tables, sets isLogin and raises
 * LoginSuccessEvent. Each asynchronous step is wrapped in its own StartProcess/EndProcess pair on
 * the loading panel.
 */
using Datas;
using GooglePlayGames;
using System;
using System.Collections.Generic;
using UnityEngine;


public class AccountManager : Singleton<AccountManager>
{
	/// <summary>
	/// Subscribers receive the account once the game data is installed, and again each time
	/// BeginLogin is called after login has completed.
	/// </summary>
	public static Action<Account> LoginSuccessEvent = delegate { };
	public Account account { get; private set; }
	public bool isLogin { get; private set; }

	NetworkData gameBaseDatas;

	void Awake()
	{
		account = new Account();
	}

	public void Logout()
	{
		account = new Account();
		PlayGamesPlatform.Instance.SignOut();
		isLogin = false;
	}

	public void BeginLogin()
	{
		// isLogin becomes true only at the end of UpdateGameData, so this short path never skips
		// loading the game data.
		if (isLogin == true)
		{
			LoginSuccessEvent (account);
		}
		else
		{
			PrefabSingleton<LodingPanel>.Instance.StartProcess();
			account.deviceId = SystemInfo.deviceUniqueIdentifier;
			account.deviceModel = SystemInfo.deviceModel;
			account.notificationId = Singleton<NotificationManager>.Instance.notificationId;
			account.notificationOn = PlayerPrefs.GetInt("AlarmOn", 1);
			
			// The callback runs when authentication finishes, so the EndProcess below matches the
			// StartProcess above, even though the guest dialog is still open.
			Social.localUser.Authenticate (success => {
				if (success) {
					try
					{
						account.socialId = Social.localUser.id;
						account.name = Social.localUser.userName;
						try
						{
							// If the local user is not a PlayGamesLocalUser, the cast yields null
							// and reading Email throws, so the email is set to "UnKnown".
							account.email = (Social.localUser as GooglePlayGames.PlayGamesLocalUser).Email;
						}
						catch (Exception)
						{
							account.email = "UnKnown";
						}
						Debug.Log("google Login Success! ID:" + account.socialId + " NAME:" + account.name + "\nEmail:" + account.email);
						LoginWithObsServer();
					}
					catch (Exception)
					{
						GuestLogin();
					}
				}
				else
				{
					GuestLogin();
				}
				PrefabSingleton<LodingPanel>.Instance.EndProcess();
			});
		}
	}

	// 로그아웃 후 로그인 재시도
	public void ReLogin()
	{
		// Logout replaces the account with a new one, so BeginLogin collects the device fields
		// again from scratch.
		Logout();
		BeginLogin();
	}

	// 그냥 게스트로 진행
	void GuestLogin()
	{
		string ment = "로그인 없이 게임을 진행 하시겠어요?\n구글로그인을 안하실 경우 게임 데이터가 손실될 수 있습니다.";
		string yes = "진행";
		string no = "구글 로그인";

		// Confirming goes on to the server login without a social id; the other button restarts
		// Google sign-in.
		OsMsgBox.Show(ment, "오류", isOk => {
			if (isOk)
			{
				LoginWithObsServer();
			}
			else
			{
				ReLogin();
			}
		}, yes, no);
	}

	void LoginWithObsServer(bool useCachedData = false)
	{
		Debug.Log("AndroidAppInfoLoader ver: " + Singleton<GameManager>.Instance.buildInfo.versionName);

		account.versionCode = Singleton<GameManager>.Instance.buildInfo.versionCode;
		account.versionName = Singleton<GameManager>.Instance.buildInfo.versionName;
		account.lastUpdateTime = new DateTime (Singleton<GameManager>.Instance.buildInfo.lastUpdateTime);
		// Both fields get 1 for a paid build and 0 otherwise.
		account.isPaid = account.isFirstPaid = Singleton<GameManager>.Instance.buildInfo.isPaid ? 1 : 0;

		PrefabSingleton<LodingPanel>.Instance.StartProcess();
		// Pending requests are cancelled first, so a stale response cannot arrive during login.
		Singleton<OsHttpManager>.Instance.CancelAll();
		Singleton<OsHttpManager>.Instance.Request(GameManager.GetServerUrl() + "login.json", new Dictionary<string, object>() { { "account", account } }, networkData => {
			// Codes 101 and 300 to 302 ask for Google sign-in again, and codes 1 to 99 end here;
			// each closes the loading panel first. Any other nonzero code falls through to the
			// cached login below.
			if (networkData.errorCode == 101)
			{
				PrefabSingleton<LodingPanel>.Instance.EndProcess();
				OsMsgBox.Show("플레이 하셨던 계정이 있습니다. 사용하셨던 구글아이디로 로그인 해주세요.", "알림", isOk =>
				{
					ReLogin();
				}, "로그인", null);
				return;
			}
			else if (networkData.errorCode >= 300 && networkData.errorCode <= 302) // 계정 인증 실패
			{
				PrefabSingleton<LodingPanel>.Instance.EndProcess();
				OsMsgBox.Show("구글 로그인 정보가 만료되어 재 로그인이 필요합니다.", "알림", isOk =>
				{
					ReLogin();
				}, "로그인", null);
				return;
			}
			else if(0 < networkData.errorCode && networkData.errorCode < 100)
			{
				PrefabSingleton<LodingPanel>.Instance.EndProcess();
				return;
			}

			if (networkData.errorCode == (int)NetworkData.ErrorCode.Success)
			{
				DataManager.SaveData("loginData", networkData);
			}
			else
			{
				// For example, an error code of 500 reuses the last successful login response
				// saved under "loginData".
				networkData = DataManager.LoadData<NetworkData>("loginData");
			}

			if (networkData != null)
			{
				account.id = (long)(int)networkData.items["accountId"];
				account.debug = (int)networkData.items["debug"];
				account.rewardDiamond = (int)networkData.items["rewardDiamond"];
   				account.saveData = (string)networkData.items["saveData"];
				account.gameDataVersion = (string)networkData.items["gameDataVersion"];
			}
			else
			{
				// With no cached response, the game-data request below is sent with version "0".
				account.id = 0;
				account.gameDataVersion = "0";
				account.versionName = "0";
			}

			UpdateGameData();
			PrefabSingleton<LodingPanel>.Instance.EndProcess();
		}, false, OsHttpManager.CachePolicy.None);
	}

	void UpdateGameData()
	{
		PrefabSingleton<LodingPanel>.Instance.StartProcess();
		// The data version is sent in both the query string and the body, and the response is
		// cached permanently.
		Singleton<OsHttpManager>.Instance.Request(GameManager.GetServerUrl() + "get_game_datas.json?ver=" + account.gameDataVersion, new Dictionary<string, object>() { { "gameDataVersion", account.gameDataVersion }, { "versionName", account.versionName } }, networkData => {
			if (networkData == null || networkData.errorCode != (int)NetworkData.ErrorCode.Success)
			{
				// If the server fails, the bundled "gameBaseDatas" JSON file is used instead.
				networkData = DataManager.LoadJsonFile<NetworkData>("gameBaseDatas");
			}

			gameBaseDatas = networkData;
			// Each entry is cast to its array type and handed to its table before the login is
			// reported.
			Datas.BuffBase.SetBuffBases((BuffBase[])gameBaseDatas.items["buffBases"]);
			Datas.MonsterBase.SetMonsterBases((MonsterBase[])gameBaseDatas.items["monsterBases"]);
			Datas.HeroBase.SetHeroBases((HeroBase[])gameBaseDatas.items["heroBases"]);
			Datas.UpgradeBase.SetUpgradeBases((UpgradeBase[])gameBaseDatas.items["upgradeBases"]);
			Datas.StructureBase.SetStructureBases((StructureBase[])gameBaseDatas.items["structureBases"]);
			Datas.QuestBase.SetQuestBases((QuestBase[])gameBaseDatas.items["questBases"]);
			Datas.Script.SetScripts((Datas.Script[])gameBaseDatas.items["scripts"]);

			isLogin = true;
			LoginSuccessEvent(account);
			PrefabSingleton<LodingPanel>.Instance.EndProcess();
		}, false, OsHttpManager.CachePolicy.Permanent);
	}

	public void RequestReward(string type)
	{
		// Requests made outside of play are ignored, with no loading panel shown.
		if (GameManager.Instance.isInPlay == false)
		{
			return;
		}

		PrefabSingleton<LodingPanel>.Instance.StartProcess();
		Singleton<OsHttpManager>.Instance.Request(GameManager.GetServerUrl() + "get_reward.json", new Dictionary<string, object>() { { "accountId", account.id }, { "type", type } }, networkData => {
			if (networkData.errorCode == (int)NetworkData.ErrorCode.Success)
			{
				// On success the local pending reward is cleared whether or not the response
				// carries an amount.
				AccountManager.Instance.account.rewardDiamond = 0;
				if (networkData.items.ContainsKey("rewardDiamond"))
				{
					int diamond = (int)networkData.items["rewardDiamond"];
					if (diamond != 0)
					{
						// A positive amount is added only after the player closes the dialog. A
						// negative amount is deducted at once with no dialog, and zero does
						// nothing.
						if (diamond > 0)
						{
							OsMsgBox.Show("다이아몬드 " + diamond + "개가 배달되었습니다.", "알림", isOk => {
								Datas.DataManager.Instance.player.AddTreasure(diamond, Datas.Player.Treasure.Diamond);
							}, "확인", null);
						}
						else if (diamond < 0)
						{
							Datas.DataManager.Instance.player.AddTreasure(diamond, Datas.Player.Treasure.Diamond);
						}

						// The analytics event carries the signed amount, for example -50 for a
						// deduction.
						SA_Singleton<AndroidGoogleAnalytics>.instance.SendEvent("Reward", type, "Diamond", diamond);
					}
				}
			}
			PrefabSingleton<LodingPanel>.Instance.EndProcess();
		}, false, OsHttpManager.CachePolicy.None);
	}
}
