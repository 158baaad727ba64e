/*
 * Sets up the app once at launch and stays across scene loads. It parents the resource,
 * notification, account and purchase managers under itself, so they persist along with it. Awake
 * reads the bundled build info, fixes the frame rate, starts analytics, Igaworks and Play Games,
 * and hooks the login, speed-hack and log callbacks. OnGamePause runs at start and on every pause
 * or resume: it ends or starts the Igaworks session, and on resume it checks whether the hack-tool
 * package is installed. Every detection goes through DetectedHack, which records it in play and
 * quits three seconds later.
 */
using Datas;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using IgaworksUnityAOS;
using System;
using UnityEngine;

public class GameManager : Singleton<GameManager>
{
    private static readonly string ServerUrl = "http://203.0.113.10/devil/json/";
    private static readonly string ServerBetaUrl = "http://203.0.113.10/devil/json/";
    public static readonly string ApiVer = "1";

    /// <summary>
    /// Becomes true for a debug build or when a logged-in account has debug 1. Nothing here sets it
    /// back to false. GetServerUrl reads it.
    /// </summary>
    public static bool isDebug { get; private set; }
    /// <summary>
    /// Gates DataManager's auto-save, the hack count and push-message handling.
    /// </summary>
    public bool isInPlay = false;

    public static Action ChangedSettingsEvent = () => { };

    public BuildInfo buildInfo;

    private static readonly string gameHackerPackageName = "org.sbtools.gamehack";

    public static string GetServerUrl()
    {
        // An address set in buildInfo.json wins over the ones written here.
        if(!string.IsNullOrEmpty(Instance.buildInfo.serverUrl))
        {
            return Instance.buildInfo.serverUrl;
        }
        if(isDebug)
        {
            return ServerBetaUrl;
        }
        return ServerUrl;
    }

    public void Awake()
    {
        DontDestroyOnLoad(this);

        // Must run before anything reads buildInfo, such as GetServerUrl and PurchaseManager's
        // paid-build check.
        buildInfo = DataManager.LoadJsonFile<BuildInfo>("buildInfo");

        Debug.Log("buildInfo " + buildInfo.packageName + " " + buildInfo.versionName + " " + buildInfo.versionCode + " " + buildInfo.isPaid);

        QualitySettings.vSyncCount = 0;
        // vSync is turned off first because Unity ignores targetFrameRate while vSync is on.
        Application.targetFrameRate = 20;

        if (Debug.isDebugBuild)
        {
            isDebug = true;
        }

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        AndroidGoogleAnalytics.instance.StartTracking();
        AndroidGoogleAnalytics.instance.transform.SetParent(this.transform);
        AndroidGoogleAnalytics.instance.EnableAdvertisingIdCollection(true);

        PrefabSingleton<ResourceManager>.Instance.transform.SetParent(this.transform);
        Singleton<NotificationManager>.Instance.transform.SetParent(this.transform);

        Singleton<AccountManager>.Instance.transform.SetParent(this.transform);
        // Reports each login as paid or free and tags the Igaworks user with the account id. A
        // debug account turns isDebug on for the rest of the run.
        AccountManager.LoginSuccessEvent += account =>
        {
            if(account.debug == 1)
            {
                isDebug = true;
            }
            if (Singleton<GameManager>.Instance.buildInfo.isPaid)
            {
                AndroidGoogleAnalytics.Instance.SendEvent("Start", "Paid", "AccountId", account.id);
            }
            else
            {
                AndroidGoogleAnalytics.Instance.SendEvent("Start", "Free", "AccountId", account.id);
            }
            IgaworksUnityPluginAOS.Common.setUserId(account.id.ToString());
        };

        Singleton<PurchaseManager>.Instance.transform.SetParent(this.transform);

        IgaworksUnityPluginAOS.InitPlugin();
        IgaworksUnityPluginAOS.Common.startApplication();

        Singleton<VideoAdsMediation>.PrepareInstance();

        CodeStage.AntiCheat.Detectors.SpeedHackDetector.StartDetection(OnSpeedHackDetected);

        // Sends every log message to HandleException, which forwards only exceptions to analytics.
        Application.RegisterLogCallback(HandleException);

        InitGooglePlay();
    }

    void HandleException(string condition, string stackTrace, LogType type)
    {
        if (type != LogType.Exception) return;

        AndroidGoogleAnalytics.Instance.SendEvent("Exception", condition, stackTrace.ToString());
    }

    void OnLevelWasLoaded(int level)
    {
        // Scene indices 0, 1 and 2 map to named screen views. Any other index sends nothing.
        if (level == 0)
        {
            AndroidGoogleAnalytics.instance.SendView("CompanyScene");
        }
        else if(level == 1)
        {
            AndroidGoogleAnalytics.instance.SendView("IntroScene");
        }
        else if(level == 2)
        {
            AndroidGoogleAnalytics.instance.SendView("TowerScene");
        }
    }

    void InitGooglePlay()
    {
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.DebugLogEnabled = true;

        // Activate the Google Play Games platform
        PlayGamesPlatform.Activate();
    }

    void OnClosedOfferwallPage()
    {
    }

    void Start()
    {
        // Runs the resume path once at launch, so the first session and the hack-tool check start
        // the same way they do on every resume.
        OnGamePause(false);
    }
    
    void OnSpeedHackDetected()
    {
        DetectedHack("비정상적인 플레이나 프로그램이 감지되었습니다");

        AndroidGoogleAnalytics.instance.SendEvent("Hack", "SpeedChanged", "GameManager");
    }

    void OnWallHackDetected()
    {
        DetectedHack("비정상적인 플레이나 프로그램이 감지되었습니다");

        AndroidGoogleAnalytics.instance.SendEvent("Hack", "WallHack", "GameManager");
    }

    public void ResetGame()
    {
        Singleton<OsHttpManager>.Instance.CancelAll();
        Singleton<AccountManager>.Instance.Logout();
        Application.LoadLevel("CompanyScene");
    }

    public void DetectedHack(string notice = "비정상적인 플레이나 프로그램이 감지되었습니다")
    {
        // Counted at once, since the app quits in three seconds whether or not OK is pressed.
        if (isInPlay)
        {
            DataManager.Instance.player.detectedHack++;
        }
        Invoke("QuitApplication", 3);

        OsMsgBox.Show(notice, "오류", isOk => {
            QuitApplication();
        }, "확인", null);
    }

    public void QuitApplication()
    {
        // Ends the Igaworks session before quitting.
        OnGamePause(true);
        Application.Quit();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        OnGamePause(pauseStatus);
    }

    void OnGamePause(bool pauseStatus)
    {
        if (pauseStatus == true)
        {
            Debug.Log("endSession");
            IgaworksUnityPluginAOS.Common.endSession();
        }
        else
        {
            // The handler removes itself once the reply for this package arrives.
            AndroidNativeUtility.OnPackageCheckResult += OnHackToolPackageCheckResult;
            AndroidNativeUtility.instance.CheckIsPackageInstalled(gameHackerPackageName);

            Debug.Log("startSession");
            IgaworksUnityPluginAOS.Common.startSession();
        }
    }

    void OnHackToolPackageCheckResult(AN_PackageCheckResult res)
    {
        // Replies for other packages are ignored and leave the handler attached. A succeeded check
        // for this package counts as a detection.
        if (res.packageName == gameHackerPackageName)
        {
            AndroidNativeUtility.OnPackageCheckResult -= OnHackToolPackageCheckResult;
            if (res.IsSucceeded)
            {
                DetectedHack("비정상적인 플레이나 프로그램이 감지되었습니다");
            }
        }
    }
}
