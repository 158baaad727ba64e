/*
 * Runs the main tower scene. Start sends the player back to the intro scene when no one is logged
 * in. Otherwise it loads the save, or makes a new game when loading fails. LoadGame then builds
 * sprites for every saved floor and unit, and StartGame starts the hero and treasure-deer spawn
 * loops and sets GameManager.isInPlay. From then on, Player events drive the scene: upgrade level
 * changes spawn pets, decorations, floors or buff time and move the TowerScroll camera, and honor
 * changes grant milestone rewards and report leaderboard scores. FixedUpdate advances research and
 * counts down buff timers only while in play and not paused, and Update turns taps and the back
 * key into popup actions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Datas;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.Analytics;

/// <summary>
/// Reached elsewhere as SceneSingleton&lt;WorldManager&gt;.Instance; CreateNewFloor calls its own
/// GetFloorPositionX through that instance.
/// </summary>
public class WorldManager : SceneSingleton<WorldManager> {

    public FadeInOutPanel fadeInOutPanel;
    /// <summary>
    /// Start overwrites this with floor0's measured size before anything is placed, so a value set
    /// in the Inspector does not last; GetFloorPositionX, ReloadWalls and CreateTreasureDeer all
    /// derive positions from it.
    /// </summary>
    public Vector2 floorSize;
    public Transform towerTransform;
    public DevilSprite devilSprite;
    public StructureSprite towerGateSprite;
    public FloorSprite floor0;
    public FloorSprite floorDevil;
    public SpriteRenderer statueSpriteRenderer;
    public SpriteRenderer pictureFrameSpriteRenderer;
    /// <summary>
    /// Screen position of the last left press; Update compares the release point against it to tell
    /// a tap from a drag.
    /// </summary>
    private Vector3 mouseDownPosition;
    /// <summary>
    /// ReloadWalls stretches both walls to the tower height, and MakeNewHero spawns heroes half a
    /// unit right of the left wall's local x.
    /// </summary>
    public Transform leftWall;
    public Transform rightWall;
    
    /// <summary>
    /// Filled in StartGame with every Progress-type upgrade and never cleared; FixedUpdate advances
    /// each entry every physics step.
    /// </summary>
    private List<Datas.UpgradeBase> progressBases = new List<Datas.UpgradeBase>();
    /// <summary>
    /// Maps an upgrade key to the honor at which that upgrade is given as a reward. Entries with
    /// value 0 (Opening) are skipped both by UpdatedHonorEvent and by the catch-up grant in
    /// StartGame, so they are never given automatically.
    /// </summary>
    public Dictionary<string, ObscuredInt> episodes = new Dictionary<string, ObscuredInt>() {{"Opening", 0}, {"WallRemodeling", 100}, 
        {"DevilPet", 200}, {"Statue", 300}, {"DevilBody", 400}, {"PictureFrame", 500}, {"IcePet", 600}, {"DevilHead", 700}};

    /// <summary>
    /// Layer depths from Effect (-1) to Background (6); ReloadWalls puts the walls at z 5, which
    /// matches TowerWall.
    /// </summary>
    public enum ZDepth
    {        
        Effect = -1,
        UnitUI = 0,
        Floor = 1,
        TopClickable = 2,
        Creature = 3,
        Structure = 4,
        TowerWall = 5,
        Background = 6,
    }

    
    /// <summary>
    /// GameManager is prepared here in Awake so that Start and the later handlers can use
    /// Singleton&lt;GameManager&gt;.Instance; the loading panel is closed at once and the fade-in
    /// has an empty callback.
    /// </summary>
    public void Awake()
    {        
        // 각종 초기화 작업.
        Singleton<GameManager>.PrepareInstance();
        PrefabSingleton<LodingPanel>.Instance.EndImmediately();
        fadeInOutPanel.FadeIn(() => { });
    }

    /// <summary>
    /// GameObject.Find only returns active objects, so this hides a "Bundle" object that is still
    /// active when a level loads and does nothing otherwise.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        GameObject bundle = GameObject.Find("Bundle");
        if (bundle != null)
        {
            bundle.SetActive(false);
        }
    }

    /// <summary>
    /// floorSize must be measured before LoadGame, because floor, wall and spawn positions are
    /// computed from it.
    /// </summary>
    public void Start()
    {
        // 별도의 씬에서 스태틱하게 설정해도 된다.
        
        // 각종 초기화 작업.
        floorSize = floor0.GetWorldSize();

        // Returns before any save is touched, so a scene without a login never builds the world.
        if (Singleton<AccountManager>.Instance.isLogin == false)
        {
            Application.LoadLevel("IntroScene");
            return;
        }

        // 세이브 파일 로딩에 실패한 경우 새로운 게임을 생성
        if (SceneSingleton<Datas.DataManager>.Instance.Load() == false)
        {
            SceneSingleton<Datas.DataManager>.Instance.NewGame();
        }

        // Runs on the loaded save or on the new game made just above.
        LoadGame();
    }

    /// <summary>
    /// Subscriptions mirror OnDisable; OnDisable checks the PurchaseManager instance for null
    /// before unsubscribing, and this method does not.
    /// </summary>
    void OnEnable()
    {
        Player.UpdatedUpgardeLevelEvent += UpdatedUpgardeLevelEvent;
        Player.UpdatedHonorEvent += UpdatedHonorEvent;

        Singleton<PurchaseManager>.Instance.PurchaseCompleted += PurchaseCompleted;
    }    

    void OnDisable()
    {
        Player.UpdatedUpgardeLevelEvent -= UpdatedUpgardeLevelEvent;
        Player.UpdatedHonorEvent -= UpdatedHonorEvent;
        if (Singleton<PurchaseManager>.Instance != null)
            Singleton<PurchaseManager>.Instance.PurchaseCompleted -= PurchaseCompleted;
    }

    // 명예 달성 특별 보상 아이템 지급.
    IEnumerator GiveHonorReward(int targetHonor, string rewardUpgradeKey)
    {        
        // Waits one second before granting. If the upgrade is already at max level, nothing is
        // granted and no message appears.
        yield return new WaitForSeconds(1f);
        
        // The key comes from the episodes map, so every milestone reward is the matching episode
        // upgrade.
        UpgradeBase rewardUpgrade = UpgradeBase.GetUpgradeBase(rewardUpgradeKey);
        if (rewardUpgrade.isMaxLevel() == false)
        {
            // 보상 획득.
            rewardUpgrade.LevelUp();

            OsMsgBox.Show("<size=50>명성 " + targetHonor + "달성!!</size>\n축하합니다\n\n" +
                "<color=#9640AFFF><size=40>[" + rewardUpgrade.name + "]</size></color>\n" +
                "아이템이 보상으로 지급되었습니다.", "알림");
        }
    }

    // 명예가 변경이 될 때마다 특정한 명예점수에 도달했는지 검사해서 해당하면 특별 보상 지급.
    void CheckHonorReward(int targetHonor, string rewardUpgradeKey)
    {        
        // Matches only on exact equality. If honor jumps from 99 to 101, the 100 milestone is not
        // granted here; StartGame grants it on the next load, because honor is then at least 100
        // while the upgrade's level is still 0.
        if (SceneSingleton<DataManager>.Instance.player.honor == targetHonor)
        {
            StartCoroutine(GiveHonorReward(targetHonor, rewardUpgradeKey));
        }
    }

    // 명예 변경.
    private void UpdatedHonorEvent()
    {
        // Checks every nonzero milestone on each honor change; only thresholds equal to the new
        // honor start a reward.
        foreach (var item in episodes)
        {
            if(item.Value != 0)
                CheckHonorReward(item.Value, item.Key);
        }
        // Reports the new honor after every change.
        UpdateLeaderBoardHonor();
    }

    private void UpdateLeaderBoardHonor()
    {
        // 구글 플레이 리더보드 업데이트
        if (Social.localUser.authenticated)
        {
            // Scores are sent only to an authenticated Social user, and the result callback is
            // ignored.
            Social.ReportScore(SceneSingleton<DataManager>.Instance.player.honor, "YOUR_LEADERBOARD_ID_HONOR", (bool success) => { });
        }
    }

    private void UpdateLeaderBoardStackedFloorCount()
    {
        // 구글 플레이 리더보드 업데이트.
        if (Social.localUser.authenticated)
        {
            Social.ReportScore(SceneSingleton<DataManager>.Instance.player.stackedFloorCount, "YOUR_LEADERBOARD_ID_STACKED_FLOOR_COUNT", (bool success) => { });
        }
    }

    // 펫 생성.
    bool CreatePet()
    {
        // Returns true only when a new pet is spawned: DevilPet must be at least level 1 and no
        // pet monster may exist yet. Callers rely on this to move the camera or show the cartoon
        // once, and StartGame calls it to restore a missing pet. The pet starts on the top floor
        // at x 0.
        if (UpgradeBase.GetUpgradeBase("DevilPet").currentLevel > 0)
        {
            Monster pet = SceneSingleton<Datas.DataManager>.Instance.player.FindMonsterWithId(MonsterBase.PetId);
            if (pet == null)
            {
                pet = new Monster(MonsterBase.PetId, SceneSingleton<Datas.DataManager>.Instance.player.GetTopFloor(), 0);
                UnitSprite.InstantiateSprite<PetSprite>("Prefabs/Pet", pet);
                return true;
            }
        }

        return false;
    }

    // 빛 펫 생성.
    bool CreateFlyPet()
    {
        // Same rule as CreatePet, keyed on DevilFlyPet and the fly-pet id.
        if (UpgradeBase.GetUpgradeBase("DevilFlyPet").currentLevel > 0)
        {
            Monster flyPet = SceneSingleton<Datas.DataManager>.Instance.player.FindMonsterWithId(MonsterBase.FlyPetId);
            if (flyPet == null)
            {
                flyPet = new Monster(MonsterBase.FlyPetId, SceneSingleton<Datas.DataManager>.Instance.player.GetTopFloor(), 0);
                UnitSprite.InstantiateSprite<FlyPetSprite>("Prefabs/FlyPet", flyPet);
                return true;
            }
        }

        return false;
    }

    // 빙 펫 생성.
    bool CreateIcePet()
    {
        // Same rule as CreatePet, keyed on IcePet and the ice-pet id.
        if (UpgradeBase.GetUpgradeBase("IcePet").currentLevel > 0)
        {
            Monster icePet = SceneSingleton<Datas.DataManager>.Instance.player.FindMonsterWithId(MonsterBase.IcePetId);
            if (icePet == null)
            {
                icePet = new Monster(MonsterBase.IcePetId, SceneSingleton<Datas.DataManager>.Instance.player.GetTopFloor(), 0);
                UnitSprite.InstantiateSprite<IcePetSprite>("Prefabs/IcePet", icePet);
                return true;
            }
        }

        return false;
    }

    // 복 사슴 생성.
    bool CreateTreasureDeer()
    {
        // There is no upgrade check; each call adds a deer on floor 1 at the left edge
        // (-floorSize.x / 2) with direction 1, and the method always returns true.
        Monster treasureDeer = new Monster(MonsterBase.TreasureDeerId, 1, -floorSize.x / 2f);
        treasureDeer.direction = 1;
        UnitSprite.InstantiateSprite<TreasureDeerSprite>("Prefabs/TreasureDeer", treasureDeer);
        return true;
    }

    //초상화 생성
    bool CreatePictureFrame()
    {
        // Turns the renderer on or off to match the PictureFrame level and picks the sprite for
        // that level. StartGame calls it so the frame's visibility agrees with the loaded save.
        if (UpgradeBase.GetUpgradeBase("PictureFrame").currentLevel > 0)
        {
            pictureFrameSpriteRenderer.gameObject.SetActive(true);
            pictureFrameSpriteRenderer.sprite = PrefabSingleton<ResourceManager>.Instance.GetPictureFrameSprite(UpgradeBase.GetUpgradeBase("PictureFrame").currentLevel);
            return true;
        }
        pictureFrameSpriteRenderer.gameObject.SetActive(false);
        return false;
    }

    //동상 생성
    bool CreateStatue()
    {
        // Same pattern as CreatePictureFrame, for the Statue upgrade and its renderer.
        if (UpgradeBase.GetUpgradeBase("Statue").currentLevel > 0)
        {
            statueSpriteRenderer.gameObject.SetActive(true);
            statueSpriteRenderer.sprite = PrefabSingleton<ResourceManager>.Instance.GetStatueSprite(UpgradeBase.GetUpgradeBase("Statue").currentLevel);
            return true;
        }
        statueSpriteRenderer.gameObject.SetActive(false);
        return false;
    }

    // 업그레이드 수준 변경.
    void UpdatedUpgardeLevelEvent(string keyName, double level)
    {
        // The handler picks one branch by key, then sends analytics for any key based on the
        // upgrade's treasure type. Several branches show a cartoon only when (int)level is 1, so
        // it plays on the first purchase only.
        UpgradeBase upgradeBase = UpgradeBase.GetUpgradeBase(keyName);

        // On the first HeroKarta level the camera moves to floor 0.
        if (keyName == "HeroKarta")
        {
            // 카르타 스킬 최초 획득 이벤트                
            if (upgradeBase.currentLevel == 1)
            {
                // 바닥 영역으로 이동.
                SceneSingleton<TowerScroll>.Instance.MoveToFloor(0);
            }
        }
        else if (keyName == "DevilPet")
        {
            // DevilPet shows its cartoon whenever a new pet is actually spawned, not by a level
            // check.
            if (CreatePet())
            {
                CartoonViewer.Show(keyName, () => { });
                // 펫이 생성되는 층으로 이동.
                SceneSingleton<TowerScroll>.Instance.MoveToFloor(SceneSingleton<DataManager>.Instance.player.GetTopFloor());
            }
        }
        else if (keyName == "DevilFlyPet")
        {
            if (CreateFlyPet())
            {
                // 펫이 생성되는 층으로 이동.
                SceneSingleton<TowerScroll>.Instance.MoveToFloor(SceneSingleton<DataManager>.Instance.player.GetTopFloor());
            }
        }
        else if (keyName == "IcePet")
        {
            if (CreateIcePet())
            {
                if ((int)level == 1)
                    CartoonViewer.Show(keyName, () => { });
                // 펫이 생성되는 층으로 이동.
                SceneSingleton<TowerScroll>.Instance.MoveToFloor(SceneSingleton<DataManager>.Instance.player.GetTopFloor());
            }
        }
        else if (keyName == "Statue")
        {
            // The cartoon is shown before the statue is enabled, and the camera moves to floor 0
            // only if CreateStatue turns it on.
            if ((int)level == 1)
                CartoonViewer.Show(keyName, () => { });
            if (CreateStatue())
            {
                // 동상 보이는 층으로 이동.
                SceneSingleton<TowerScroll>.Instance.MoveToFloor(0);
            }

        }
        else if (keyName == "PictureFrame")
        {
            if ((int)level == 1)
                CartoonViewer.Show(keyName, () => { });
            if (CreatePictureFrame())
            {
                // 초상화 보이는 층으로 이동.
                SceneSingleton<TowerScroll>.Instance.MoveToFloor(SceneSingleton<DataManager>.Instance.player.GetTopFloor());
            }
        }
        else if (keyName == "BuildFloor")
        {
            // stackedFloorCount grows by one per built floor and is what the second leaderboard
            // reports.
            CreateNewFloor();
            SceneSingleton<DataManager>.Instance.player.stackedFloorCount++;                        
            UpdateLeaderBoardStackedFloorCount();
        }
        else if (keyName == "DevilHead" || keyName == "DevilBody")
        {
            if ((int)level == 1)
                CartoonViewer.Show(keyName, () => { });

            // 건물이 생성되는 층으로 이동.
            SceneSingleton<TowerScroll>.Instance.MoveToFloor(SceneSingleton<DataManager>.Instance.player.GetTopFloor());
        }
        else if (keyName == "WallRemodeling")
        {
            // The camera moves to the floor whose number equals the new level; for example, level
            // 3 scrolls to floor 3.
            if ((int)level == 1)
                CartoonViewer.Show(keyName, () => { });
            // 벽 비용에 해당하는 층으로 이동
            SceneSingleton<TowerScroll>.Instance.MoveToFloor((int)level);
        }
        else if (keyName == "PremiumRemodeling")
        {
            // 벽 비용에 해당하는 층으로 이동
            SceneSingleton<TowerScroll>.Instance.MoveToFloor((int)level);
        }
        else if (keyName == "ReputationBuff")
        {
            // 명성 버프.
            SceneSingleton<DataManager>.Instance.player.reputationBuffRemainTime = SceneSingleton<DataManager>.Instance.player.reputationBuffRemainTime + UpgradeBase.GetUpgradeBase(keyName).GetCustomValue() * 60d;
        }
        else if (keyName == "KeyBuff")
        {
            // 열쇠 버프.
            SceneSingleton<DataManager>.Instance.player.keyBuffRemainTime = SceneSingleton<DataManager>.Instance.player.keyBuffRemainTime + UpgradeBase.GetUpgradeBase(keyName).GetCustomValue() * 60d;
        }
        else if (keyName == "HonorBuff")
        {
            //명예 버프.
            SceneSingleton<DataManager>.Instance.player.honorBuffRemainTime = SceneSingleton<DataManager>.Instance.player.honorBuffRemainTime + UpgradeBase.GetUpgradeBase(keyName).GetCustomValue() * 60d;
        }
        else if (keyName == "BuffSet")
        {
            // 버프 세트 버프 (통상적으로 명성, 열쇠, 명예 다 더함)
            SceneSingleton<DataManager>.Instance.player.reputationBuffRemainTime = SceneSingleton<DataManager>.Instance.player.reputationBuffRemainTime + UpgradeBase.GetUpgradeBase(keyName).GetCustomValue() * 60d;
            // BuffSet adds the same number of seconds to all three buff timers.
            SceneSingleton<DataManager>.Instance.player.keyBuffRemainTime = SceneSingleton<DataManager>.Instance.player.keyBuffRemainTime + UpgradeBase.GetUpgradeBase(keyName).GetCustomValue() * 60d;
            SceneSingleton<DataManager>.Instance.player.honorBuffRemainTime = SceneSingleton<DataManager>.Instance.player.honorBuffRemainTime + UpgradeBase.GetUpgradeBase(keyName).GetCustomValue() * 60d;
        }        
        else if (keyName.Length >= 5 && keyName.Substring(0, 5) == "Store")
        {
            // 인앱 구매
            double diamond = upgradeBase.GetValue() * (1 + upgradeBase.GetCustomValue());
            BoughtDiamond(diamond);            
        }
        else if (keyName == "Beginner")
        {
            // The Beginner pack levels KeyBuff and DevilPet, grants 500 diamonds and closes its
            // panel.
            UpgradeBase.GetUpgradeBase("KeyBuff").LevelUp();
            UpgradeBase.GetUpgradeBase("DevilPet").LevelUp(); 
            BoughtDiamond(500);
            SceneSingleton<BottomPanel>.Instance.CloseBeginnerPackPanel();
		}
		else if (keyName == "Premium")
		{
            // The Premium pack levels BuffSet, DevilFlyPet and DevilBody, grants 1000 diamonds and
            // closes its panel.
            UpgradeBase.GetUpgradeBase("BuffSet").LevelUp();
            UpgradeBase.GetUpgradeBase("DevilFlyPet").LevelUp();
            UpgradeBase.GetUpgradeBase("DevilBody").LevelUp();
            BoughtDiamond(1000);
            SceneSingleton<BottomPanel>.Instance.ClosePremiumPackPanel();            
        }

        // Diamond-priced upgrades are logged on every level-up. Key-priced ones are logged only
        // when currentLevel % 5 is 1, that is at levels 1, 6, 11 and so on.
        if (upgradeBase.treasureType == Player.Treasure.Diamond)
        {
            SA_Singleton<AndroidGoogleAnalytics>.instance.SendEvent("UseDiamond", upgradeBase.keyName, upgradeBase.menuType.ToString(), (long)upgradeBase.currentLevel);

            Analytics.CustomEvent("UseDiamond",
            new Dictionary<string, object>()
            { { "key", upgradeBase.keyName },
              { "price", (long)upgradeBase.GetLvUpPrice() },
              { "level", (long)upgradeBase.currentLevel }
            });
        }
        else if (upgradeBase.treasureType == Player.Treasure.TreasureKey && upgradeBase.currentLevel % 5 == 1)
        {
            SA_Singleton<AndroidGoogleAnalytics>.instance.SendEvent("UseKey", upgradeBase.keyName, upgradeBase.menuType.ToString(), (long)upgradeBase.currentLevel);

            Analytics.CustomEvent("UseKey",
            new Dictionary<string, object>()
            { { "key", upgradeBase.keyName },
              { "price", (long)upgradeBase.GetLvUpPrice() },
              { "level", (long)upgradeBase.currentLevel }
            });
        }
    }

    void BoughtDiamond(double diamond)
    {
        // Diamonds, quest progress and the server save happen only inside the message box
        // callback, whatever isOk is. Until the box is dismissed, nothing is credited.
        OsMsgBox.Show("다이아몬드 " + diamond + "개가 배달되었습니다.", "알림", (isOk) =>
        {            
            SceneSingleton<DataManager>.Instance.player.AddTreasure(diamond, Player.Treasure.Diamond);
            SceneSingleton<DataManager>.Instance.player.AddQuestValue(QuestBase.KeyName.Buy, (int)diamond);
            SceneSingleton<DataManager>.Instance.SaveWithServer(false);
        });
    }

    void PurchaseCompleted(GooglePurchaseTemplate googlePurchaseTemplate)
    {        
        // Purchases that arrive while not in play are ignored here and are not consumed.
        if (Singleton<GameManager>.Instance.isInPlay)
        {
            GoogleProductTemplate product = Singleton<PurchaseManager>.Instance.GetProduct(googlePurchaseTemplate.SKU, true);
            // The SKU suffix names the upgrade to level. It is levelled with callEvent false, then
            // logged, and the purchase is consumed last.
            UpgradeBase upgradeBase = UpgradeBase.GetUpgradeBase(Singleton<PurchaseManager>.Instance.GetSKUSuffix(googlePurchaseTemplate.SKU), true);
            upgradeBase.LevelUp(callEvent:false);

            SA_Singleton<AndroidGoogleAnalytics>.instance.SendEvent("Store", "Buy", product.Title);

            SA_Singleton<AndroidGoogleAnalytics>.instance.CreateItem(googlePurchaseTemplate.orderId, googlePurchaseTemplate.packageName, googlePurchaseTemplate.SKU, "Store", product.Price, 1, product.PriceCurrencyCode);

            Analytics.Transaction(googlePurchaseTemplate.packageName, (decimal)product.Price, product.PriceCurrencyCode, null, null);
            
            Singleton<PurchaseManager>.Instance.Consume(googlePurchaseTemplate.SKU);
        }
    }

    /// <summary>
    /// 게임을 초기화면부터 재시작 한다. 
    /// </summary>
    public void RestartGame()
    {        
        // Wipes every ObscuredPrefs key, including the Tutorial flag and the mute settings, before
        // returning to the intro scene.
        ObscuredPrefs.DeleteAll();
        GotoIntro();
    }    

    /// <summary>
    /// 인트로 화면으로 나간다.
    /// </summary>
	public void GotoIntro()
    {
        // Actions are reset on DataManager and on the player before the scene changes.
        SceneSingleton<DataManager>.Instance.ResetActions();
        SceneSingleton<DataManager>.Instance.player.ResetActions();
        Application.LoadLevel("IntroScene");
    }

    /// <summary>
    /// 다시 시작 했을 때 획득할 수 있는 명예의 열쇠 수.
    /// </summary>
    public double RebirthKeyCount(int honor = -1, int multiple = 1)
    {        
        // A negative honor means the player's current honor is used.
        if (honor < 0)
            honor = (int)SceneSingleton<DataManager>.Instance.player.honor;

        UpgradeBase upgradeBase = UpgradeBase.GetUpgradeBase("Rebirth");
        // Only honor above the Rebirth level-up price counts, and the result is clamped at 0. For
        // example, honor 250 with price 100 leaves 150. If GetValue(150) is 12.4 and
        // RebirthKeyBonus is 0.5, the result is floor(18.6) = 18, and 36 with multiple 2. The
        // floor is applied before the multiple.
        int honorResult = honor - (int)upgradeBase.GetLvUpPrice();
        if (honorResult < 0)
            honorResult = 0;

        return System.Math.Floor(upgradeBase.GetValue(honorResult) * (1d + Datas.UpgradeBase.GetUpgradeBase("RebirthKeyBonus").GetValue())) * multiple;
    }

    public void RebirthGame(int multiple = 1)
    {
        // The key count and the analytics values are taken before the rebirth reset.
        double rebirthKeyCount = RebirthKeyCount((int)SceneSingleton<DataManager>.Instance.player.honor, multiple);
                
        SA_Singleton<AndroidGoogleAnalytics>.instance.SendEvent("Game", "Rebirth", "Honor", (long)(int)SceneSingleton<DataManager>.Instance.player.honor);

        Analytics.CustomEvent("Rebirth",
        new Dictionary<string, object>()
        { { "honor", (long)(int)SceneSingleton<DataManager>.Instance.player.honor },
          { "gold", (double)SceneSingleton<DataManager>.Instance.player.gold },
          { "diamond", (long)(double)SceneSingleton<DataManager>.Instance.player.diamond },
          { "key", (long)(double)SceneSingleton<DataManager>.Instance.player.treasureKey },
          { "minutes", (long)SceneSingleton<DataManager>.Instance.player.virtualElapsedTime / 60 },
        });

        // 재시작 했을 때 획득.
        SceneSingleton<DataManager>.Instance.player.AddTreasure(rebirthKeyCount, Player.Treasure.TreasureKey);
        // The keys are added to the player before RebirthAndSave runs; the game then returns to
        // the intro scene.
        SceneSingleton<DataManager>.Instance.RebirthAndSave();        
        GotoIntro();
    }

    /// <summary>
    /// 게임 로딩.
    /// </summary>
    void LoadGame()
    {
        // isInPlay stays false during loading, so FixedUpdate and PurchaseCompleted do nothing
        // until StartGame sets it true.
        Singleton<GameManager>.Instance.isInPlay = false;

        // Floor는 층순서대로 생성한다.
        foreach (var unit in SceneSingleton<DataManager>.Instance.player.units)
            if (unit is Floor)
            {
                // Lobby and Devil floors reuse the scene's existing sprites; every other floor
                // gets a new prefab instance named after its floor number.
                if (((Floor)unit).type == Floor.Type.Lobby)
                    floor0.SetActive((Floor)unit);
                else if (((Floor)unit).type == Floor.Type.Devil)
                    floorDevil.SetActive((Floor)unit);
                else
                {
                    FloorSprite floorSprite = UnitSprite.InstantiateSprite<FloorSprite>("Prefabs/Floor", unit);
                    floorSprite.name = "Floor" + ((Floor)unit).floor;
                }
            }        

        // A second pass places units after all floors exist. Units that are not a Monster, Hero or
        // Structure, such as floors, are skipped.
        foreach (var unit in SceneSingleton<DataManager>.Instance.player.units)
        {
            if (unit is Monster)
            {
                // The Devil reuses the scene's devilSprite; monster types not listed below fall
                // back to the generic Monster prefab.
                if (((Monster)unit).type == MonsterBase.Type.Devil)
                {
                    devilSprite.SetActive((Monster)unit);
                }
                else if (((Monster)unit).type == MonsterBase.Type.Pet)
                {
                    UnitSprite.InstantiateSprite<PetSprite>("Prefabs/Pet", unit);
                }
                else if (((Monster)unit).type == MonsterBase.Type.FlyPet)
                {
                    UnitSprite.InstantiateSprite<FlyPetSprite>("Prefabs/FlyPet", unit);
                }
                else if (((Monster)unit).type == MonsterBase.Type.IcePet)
                {
                    UnitSprite.InstantiateSprite<IcePetSprite>("Prefabs/IcePet", unit);
                }
                else if (((Monster)unit).type == MonsterBase.Type.TreasureDeer)
                {
                    UnitSprite.InstantiateSprite<TreasureDeerSprite>("Prefabs/TreasureDeer", unit);
                }
                else
                {
                    UnitSprite.InstantiateSprite<MonsterSprite>("Prefabs/Monster", unit);
                }
            }
            else if (unit is Hero)
            {
                UnitSprite.InstantiateSprite<HeroSprite>("Prefabs/Hero", unit);
            }
            else if (unit is Structure)
            {
                // TowerGate reuses the scene's gate sprite, and every other structure is
                // instantiated.
                if (((Structure)unit).type == StructureBase.Type.TowerGate)
                {
                    towerGateSprite.SetActive((Structure)unit);
                }
                else
                {
                    StructureSprite.InstantiateSprite((Structure)unit);
                }
            }
        }

        StartGame();
    }

    /// <summary>
    /// 게임 시작.
    /// </summary>
    void StartGame()
    {
        //구입 가능 제품 로딩.
        Singleton<PurchaseManager>.Instance.LoadStore();

        // 벽 만들기
        ReloadWalls();
        
        //만약 이미 펫이 없는 경우에는 추가.
        CreatePet();
        CreateFlyPet();
        CreateIcePet();
        CreateStatue();
        CreatePictureFrame();        

        // topHonor only ever rises to the current honor.
        if (SceneSingleton<DataManager>.Instance.player.honor > SceneSingleton<DataManager>.Instance.player.topHonor)
        {
            SceneSingleton<DataManager>.Instance.player.topHonor = SceneSingleton<DataManager>.Instance.player.honor;
        }

        UpdateLeaderBoardHonor();
        UpdateLeaderBoardStackedFloorCount();

        foreach (var item in episodes)
        {
            // Grants level 1 of any episode whose threshold is at or below the current honor and
            // whose level is still 0. For example, honor 350 grants WallRemodeling, DevilPet and
            // Statue if they are unowned.
            if ((int)SceneSingleton<DataManager>.Instance.player.honor >= item.Value && item.Value != 0)
            {
                //명예도가 가능한 층보다 높으면서 돈이 없는 경우에는 선물로 지급.
                UpgradeBase episodeUpgrade = UpgradeBase.GetUpgradeBase(item.Key);
                if (episodeUpgrade.currentLevel == 0)
                    episodeUpgrade.LevelUp();
            }
        }

        // 주인공 생성 작업 시작.
        StartCoroutine(MakeNewHero());
        // Both spawn loops run until this component stops them or is destroyed.
        StartCoroutine(MakeNewTreasureDeer());

        // 명예 행동 기반으로 레벨업이 가능한 것들을 골라낸다.
        foreach (var item in UpgradeBase.upgradeBases.Values)
            if (item.type == UpgradeBase.Type.Progress)
                progressBases.Add(item);

        // Set only after every step above, so research and purchase handling start with a fully
        // built world.
        Singleton<GameManager>.Instance.isInPlay = true;

        //보상 확인
        if (Singleton<AccountManager>.Instance.account.rewardDiamond != 0)
        {
            Singleton<AccountManager>.Instance.RequestReward("login");
        }

        InitLocalPush();
        Singleton<NotificationManager>.Instance.CheckPushNotification();

        PrefabSingleton<ResourceManager>.Instance.PlayMusic("DevilTower");
        PrefabSingleton<ResourceManager>.Instance.MuteMusic(ObscuredPrefs.GetBool("MuteMusic"));
        PrefabSingleton<ResourceManager>.Instance.MuteSound(ObscuredPrefs.GetBool("MuteSound"));        
    }

    /// <summary>
    /// Slots are spaced floorSize.x / 3.5 apart from the left edge and offset by 1.5. For a floor
    /// 14 wide, slots 0, 1 and 2 sit at x -5.5, -1.5 and 2.5.
    /// </summary>
    public float GetFloorPositionX(int positionIndex)
    {
        return (-floorSize.x / 2) + ((floorSize.x / 3.5f) * positionIndex) + 1.5f;
    }    

    public void CreateNewFloor()
    {
        // The Devil floor is the top one, and the new floor is inserted at its number; each new
        // floor gets build buttons in slots 0 to 2.
        Floor topFloor = SceneSingleton<DataManager>.Instance.player.GetFloor(Floor.Type.Devil);
        Floor newFloor = SceneSingleton<DataManager>.Instance.player.InsertNewFloor(topFloor.floor);

        // 새로운 층 생성.
        FloorSprite floorSprite = UnitSprite.InstantiateSprite<FloorSprite>("Prefabs/Floor", newFloor);
        floorSprite.name = "Floor" + newFloor.floor;

        // 새로운 층에 대해서 건설 버튼 생성.
        StructureSprite.InstantiateSprite(new Structure(StructureBase.Type.BuildButton, newFloor.floor, SceneSingleton<WorldManager>.Instance.GetFloorPositionX(0)));
        StructureSprite.InstantiateSprite(new Structure(StructureBase.Type.BuildButton, newFloor.floor, SceneSingleton<WorldManager>.Instance.GetFloorPositionX(1)));
        StructureSprite.InstantiateSprite(new Structure(StructureBase.Type.BuildButton, newFloor.floor, SceneSingleton<WorldManager>.Instance.GetFloorPositionX(2)));

        // 악마의 층은 최상단에 유지한다. 악마의 층의 정보를 갱신해서 Depth를 같이 갱신시킨다.
        topFloor.sprite.UpdateGameObject();

        //기존 바닥 위치에서 한칸 위로 이동.
        SceneSingleton<TowerScroll>.Instance.MoveToFloor(newFloor.floor);
        
        // The walls are resized after the insert so they reach the new top floor.
        ReloadWalls();
    }

    /// <summary>
    /// 건물의 높이에 맞춰 벽을 새로 그림.
    /// </summary>
    void ReloadWalls()
    {
        // Floor 0 is counted, so floorCount is one more than the top floor's number. With top
        // floor 4 and floor height 3, the walls are centred at y 7.5 with a y scale of 15, and z 5
        // is the TowerWall depth.
        int floorCount = SceneSingleton<DataManager>.Instance.player.GetTopFloor() + 1;        
        
        leftWall.position = new Vector3(leftWall.position.x, floorCount * floorSize.y / 2, 5);
        leftWall.localScale = new Vector3(1, floorCount * floorSize.y, 1);
        rightWall.position = new Vector3(rightWall.position.x, floorCount * floorSize.y / 2, 5);
        rightWall.localScale = new Vector3(1, floorCount * floorSize.y, 1);
    }

    // 복 사슴 생성 작업.
    IEnumerator MakeNewTreasureDeer()
    {
        while (true)
        {
            // This is the integer overload, so the wait is a whole number of seconds from 3 to
            // 299.
            float createInterval = Random.Range(3, 300);
            yield return new WaitForSeconds(createInterval);

            CreateTreasureDeer();
        }
    }

    // 주인공 생성 작업.
    IEnumerator MakeNewHero()
    {
        while (true)
        {
            // The flag is saved before the tutorial opens, so it shows once per prefs reset.
            if (!ObscuredPrefs.GetBool("Tutorial", false))
            {
                ObscuredPrefs.SetBool("Tutorial", true);
                TutorialViewer.Show(() => { });
            }

            // The base interval is 5 seconds divided by gameSpeed and is re-read on every loop,
            // then jittered by ±20%. At gameSpeed 2 the wait falls between 2 and 3 seconds.
            float defaultInterval = 5 * (1f / SceneSingleton<DataManager>.Instance.player.gameSpeed);
            float createInterval = Random.Range(defaultInterval * 0.8f, defaultInterval * 1.2f);
            yield return new WaitForSeconds(createInterval);

            // 새로운 주인공 생성.
            string heroId = HeroBase.GetRandHeroId();
            // When no hero id is available, this cycle spawns nothing and the loop waits again.
            if (heroId != null)
            {
                // 명예도와 레벨 생성 간격에 차이가 있도록 수정
                int level = (int)SceneSingleton<DataManager>.Instance.player.honor;

                // 전설의 용사 생성조건
                bool isLegend = false;
                if (CanHeroLengend())
                {
                    // The legend chance is 1 in 20, or 1 in 10 when honor ends in 99 (for example
                    // 199). Random.Range(0, dice) never returns dice itself.
                    int dice = 20;
                    if (level % 100 == 99) // 가챠 뽑기 전 랜덤 레어
                        dice /= 2;
                    isLegend = (Random.Range(0, dice) == 0) ? true : false;
                }

                Hero newHero = new Hero(heroId, level, isLegend);
                // New heroes start just inside the left wall.
                newHero.x = leftWall.transform.localPosition.x + 0.5f;
                UnitSprite.InstantiateSprite<HeroSprite>("Prefabs/Hero", newHero);                
            }
        }
    }

    public bool CheckExistPopup()
    {
        // FindGameObjectWithTag only sees active objects, so this reports whether any popup stack
        // entry is currently shown.
        if (GameObject.FindGameObjectWithTag("PopupStack") != null)
            return true;
        return false;
    }    

    void FixedUpdate()
    {
        // pauseStatus is set by OnApplicationPause, so nothing advances while the app is in the
        // background.
        if (Singleton<GameManager>.Instance.isInPlay && pauseStatus == false)
        {
            if (SceneSingleton<DataManager>.Instance.player.reputaionActived == 1)
            {
                SceneSingleton<DataManager>.Instance.player.RunActivedReputation(Time.fixedDeltaTime);
            }

            // 늘어난 게임 시간 값을 얻어온다.
            double researchSpeedUp = Datas.UpgradeBase.GetUpgradeBase("ResearchSpeedUp").GetValue();

            // 로딩 후 경과 시간 값을 얻어온다.
            double pauseSeconds = SceneSingleton<DataManager>.Instance.player.GetPauseSeconds();
            // The pause time is reset right after it is read, so the time spent paused is applied
            // in a single step, the first one after resume.
            SceneSingleton<DataManager>.Instance.player.InitPauseTime();
            
            // 현재 진행중인 연구를 진행.
            foreach (var item in progressBases)
            {
                double floatLevel = item.currentFloatLevel;
                
                // 최대 레벨이 아닐 때만 연구값을 증가시킨다.
                if (floatLevel != (long)floatLevel)
                {
                    // 일반 연구의 경우와 수면비 연구의 경우 값이 다르게 반영되어야 한다.                    
                    double addValue = Time.fixedDeltaTime;
                    if (GameManager.isDebug)
                    {
                        // In debug builds each in-progress research is given the largest possible
                        // increment.
                        addValue = double.MaxValue;
                    }
                    else if (item.keyName == "ResearchFood" ||
                        item.keyName == "ResearchToilet" ||
                        item.keyName == "ResearchRest" ||
                        item.keyName == "ResearchSpecial")
                    {
                        // 특별 생활연구는 속도증가 능력이 적용된다.
                        addValue *= 1d + researchSpeedUp;                        
                    }
                    else
                    {
                        // 그 외 연구는 로딩 후 경과시간이 적용된다.
                        addValue += pauseSeconds;
                    }               
                    
                    // 연구값 증가.
                    item.AddLevelUpProgress(addValue);
                }
            }

            //평판 시간
            if (SceneSingleton<DataManager>.Instance.player.reputationTimeRemainTime > 0)
            {
                // Each timer loses one fixed step and is clamped at zero; the three buff timers
                // below follow the same rule.
                SceneSingleton<DataManager>.Instance.player.reputationTimeRemainTime = SceneSingleton<DataManager>.Instance.player.reputationTimeRemainTime - Time.fixedDeltaTime;
                if (SceneSingleton<DataManager>.Instance.player.reputationTimeRemainTime < 0)
                {
                    SceneSingleton<DataManager>.Instance.player.reputationTimeRemainTime = 0;
                }
            }

            //명성 버프
            if (SceneSingleton<DataManager>.Instance.player.reputationBuffRemainTime > 0)
            {
                SceneSingleton<DataManager>.Instance.player.reputationBuffRemainTime = SceneSingleton<DataManager>.Instance.player.reputationBuffRemainTime - Time.fixedDeltaTime;
                if (SceneSingleton<DataManager>.Instance.player.reputationBuffRemainTime < 0)
                {
                    SceneSingleton<DataManager>.Instance.player.reputationBuffRemainTime = 0;
                }
            }

            //열쇠 버프
            if (SceneSingleton<DataManager>.Instance.player.keyBuffRemainTime > 0)
            {
                SceneSingleton<DataManager>.Instance.player.keyBuffRemainTime = SceneSingleton<DataManager>.Instance.player.keyBuffRemainTime - Time.fixedDeltaTime;
                if (SceneSingleton<DataManager>.Instance.player.keyBuffRemainTime < 0)
                {
                    SceneSingleton<DataManager>.Instance.player.keyBuffRemainTime = 0;
                }
            }

            //명예 버프.
            if (SceneSingleton<DataManager>.Instance.player.honorBuffRemainTime > 0)
            {
                SceneSingleton<DataManager>.Instance.player.honorBuffRemainTime = SceneSingleton<DataManager>.Instance.player.honorBuffRemainTime - Time.fixedDeltaTime;
                if (SceneSingleton<DataManager>.Instance.player.honorBuffRemainTime < 0)
                {
                    SceneSingleton<DataManager>.Instance.player.honorBuffRemainTime = 0;
                }
            }
        }        
    }    

    public bool CanHeroLengend()
    {
        // Legends need a top floor of at least 3 and a hero alert list that is not full.
        int topFloor = SceneSingleton<DataManager>.Instance.player.GetTopFloor();
        return topFloor > 2 && !SceneSingleton<TopPanel>.Instance.IsHeroAlertFull();
    }

    void Update()        
    {
        if (Input.GetMouseButtonDown(0))
        {
            // The press point is saved for the tap-distance check on release.
            mouseDownPosition = Input.mousePosition;

            // 최상의 건물에서 클릭하는 버튼에 클릭음 연출을 처리
            GameObject selectedGameObject = EventSystem.current.currentSelectedGameObject;
            // A click sound plays only when the selected UI object has a Button and is not tagged
            // InteractionBlock.
            if (selectedGameObject != null && selectedGameObject.tag != "InteractionBlock")
            {
                Button button = selectedGameObject.GetComponent<Button>();
                if (button != null)
                {
                    PrefabSingleton<ResourceManager>.Instance.PlayTouchSound();
                }
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            // 일정이상 드래그 해서 움직이거나 UI 버튼 위에서 마우스를 누르고 있는 경우를 제외.            

            if (EventSystem.current.currentSelectedGameObject == null)
            {
                // World taps count only when no UI object is selected and the pointer moved less
                // than 20 pixels between press and release.
                float positionDiff = Vector3.Distance(Input.mousePosition, mouseDownPosition);
                if (positionDiff < 20f)
                {
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    RaycastHit2D[] hits = Physics2D.GetRayIntersectionAll(ray, Mathf.Infinity);

                    // Only the first ray hit is used; its UnitSprite gets the tap.
                    int hitIndex = 0;
                    // 건물보다 캐릭터가 아래이지만 쓰러져 있어서  건물 초상화 팝업보다 캐릭터 팝업이 우선.
                    if (hits.Length > 0 && hitIndex >= 0 && hits[hitIndex].collider != null)
                    {                        

                        UnitSprite sprite = hits[hitIndex].transform.GetComponent<UnitSprite>();
                        sprite.OnMouseDownEvent(Input.mousePosition);
                        PrefabSingleton<ResourceManager>.Instance.PlayTouchSound();
                    }
                    else
                    {
                        // A tap on empty space closes all three popups.
                        SceneSingleton<TowerCanvas>.Instance.monsterPopupUI.Hide();
                        SceneSingleton<TowerCanvas>.Instance.structurePopupUI.Hide();
                        SceneSingleton<TowerCanvas>.Instance.heroPopupUI.Hide();
                    }
                }
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {            
            // The last entry of the tagged array is treated as the top popup; if it has no
            // IPressedBackKey handler, the key press is ignored.
            GameObject[] stack = GameObject.FindGameObjectsWithTag("PopupStack");
            if (stack.Length > 0)
            {
                IPressedBackKey inputPressedEscapeKey = stack[stack.Length - 1].GetComponent<IPressedBackKey>();
                if (inputPressedEscapeKey == null)
                {
                    return;
                }
                else
                {
                    inputPressedEscapeKey.OnPressedBackKey();
                }
            }
            else
            {
                // With no popups open, Escape asks for confirmation to quit, but only in
                // TowerScene.
                if(Application.loadedLevelName == "TowerScene")
                {
                    OsMsgBox.ShowOkCancel("게임을 종료하시겠습니까?\n", "게임종료", (isOk) =>
                    {
                        if (isOk)
                        {
                            Singleton<GameManager>.Instance.QuitApplication();
                        }
                    });                                                      
                }                
            }
        }
    }

    void InitLocalPush()
    {
    }
    /// <summary>
    /// Mirrors the last OnApplicationPause value; the parameter below has the same name, hence the
    /// this-qualified assignment.
    /// </summary>
    public bool pauseStatus = false;
    void OnApplicationPause(bool pauseStatus)
    {              
        this.pauseStatus = pauseStatus;

		if (pauseStatus)
		{
			// When pausing during play, the pause time is recorded for FixedUpdate to apply on
			// resume and the game is saved to the server.
			if (Singleton<GameManager>.Instance.isInPlay)
			{
				SceneSingleton<DataManager>.Instance.player.SetPauseTime();
				SceneSingleton<DataManager>.Instance.SaveWithServer(false);
			}
		}
		else
		{
			// On resume, local push setup and notification checks run again.
			InitLocalPush();
			Singleton<NotificationManager>.Instance.CheckPushNotification();
		}
    }
	void OnApplicationQuit()
	{
		// Quitting goes through the pause path, so the pause time is recorded and the game is
		// saved if it is in play.
		OnApplicationPause(true);
	}

    
}
