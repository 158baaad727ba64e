/*
 * Drives the game's economy end to end inside the hosted engine. Each test gets a running tower
 * from EconomyWorld.Tower, then spends diamonds, gold, keys and honor through list rows, message
 * boxes, panels and the store. It asserts balances, upgrade and quest levels and what the UI
 * shows. Rows are found by the key name of the UpgradeBase or QuestBase they show, and boxes by a
 * piece of their text, so a changed key name or message text breaks the lookup rather than the
 * rule under test. Many purchases take two steps: the tap opens a confirmation box, and the change
 * lands only after EconomyWorld.Ok clicks OK and runs one frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Datas;
using IgaworksUnityAOS;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Treasure = Datas.Player.Treasure;

public class EconomyTests
{
	/// <summary>
	/// The store tests complete payments for this prefix followed by a lower-case product name,
	/// such as storediamond2 for the StoreDiamond2 row.
	/// </summary>
	const string Sku = "com.example.tower.";

	[Fact]
	public void BuyingItemsWithDiamondsCreatesTheFlyPetAndPaysGold()
	{
		Player p = EconomyWorld.Tower();
		// Tab 4 holds the item list, and TouchedMenu(1) switches it to its second page, so the
		// first scroll content is hidden and the second one is shown.
		ItemList items = World.OpenTab<ItemList>(4);
		items.TouchedMenu(1);
		Assert.Equal((true, false, true), (items.gameObject.activeInHierarchy, items.scrollContents[0].parent.gameObject.activeSelf, items.scrollContents[1].parent.gameObject.activeSelf));
		// 310 diamonds cover the pet's 300 with 10 left over, and those 10 then pay exactly for
		// the gold purchase, leaving 0.
		p.diamond = 310;
		World.Tap(EconomyWorld.Row(items, "DevilFlyPet"));
		EconomyWorld.Ok("\"마왕의 박쥐\"를 구매하시겠습니까?");
		Assert.Equal(10, (double)p.diamond);
		Assert.Equal(1, UpgradeBase.GetUpgradeBase("DevilFlyPet").currentLevel);
		Assert.NotNull(p.FindMonsterWithId(MonsterBase.FlyPetId));

		double gold = p.gold;
		World.Tap(EconomyWorld.Row(items, "BuyGold"));
		EconomyWorld.Ok("\"골드 구매\"를 구매하시겠습니까?");
		// Confirming the gold purchase does not pay by itself: the 1100 gold arrives only when the
		// second box, the delivery box, is accepted.
		Assert.Equal(gold, (double)p.gold);
		EconomyWorld.Ok("1.1 A골드가 지급되었습니다");
		Assert.Equal(gold + 1100, (double)p.gold);
		Assert.Equal(0, (double)p.diamond);

		// After the tab is closed and reopened, the item list comes back on the page it was left
		// on, the second one.
		SceneSingleton<BottomPanel>.Instance.CloseBackBoard();
		World.OpenTab<ItemList>(4);
		Assert.Equal((true, true), (items.gameObject.activeInHierarchy, items.scrollContents[1].parent.gameObject.activeInHierarchy));
	}

	[Fact]
	public void TreasureBoxUpgradeSpendsKeysAndRaisesTheGateFee()
	{
		Player p = EconomyWorld.Tower();
		TreasureBoxList list = World.OpenTab<TreasureBoxList>(3);
		Structure gate = p.GetUnits<Structure>().First(s => s.type == StructureBase.Type.TowerGate);
		double fee = gate.usagePrice;
		// With 10 keys and a price of 6.5, one tap levels GateGoldUp at once with no confirmation
		// box, leaving 3.5 keys, and the gate fee grows by a factor of 1.1.
		p.AddTreasure(10, Treasure.TreasureKey);
		UpgradeListItem row = EconomyWorld.Row(list, "GateGoldUp");
		World.Tap(row);
		Assert.Equal(1, UpgradeBase.GetUpgradeBase("GateGoldUp").currentLevel);
		Assert.Equal(10 - 6.5, (double)p.treasureKey, 6);
		Assert.Equal(fee * 1.1, gate.usagePrice, 6);
		Assert.False(row.confirmButton.interactable);
	}

	[Fact]
	public void RebirthPaysKeysAndStartsANewRunThatKeepsKeysDiamondsAndKeyUpgrades()
	{
		Player p = EconomyWorld.Tower();
		// Honor 150 is the input for the key reward the info panel shows, 13 keys here, and gold
		// 5000 is set so the reset to 0 can be seen.
		p.honor = 150;
		p.topHonor = 150;
		p.gold = 5000;
		// KillGoldUp is expected to survive rebirth and Statue to be reset, so each gets one level
		// first.
		UpgradeBase.GetUpgradeBase("KillGoldUp").LevelUp();
		UpgradeBase.GetUpgradeBase("Statue").LevelUp();
		double keys = p.treasureKey, diamonds = p.diamond;
		BottomPanel bottom = SceneSingleton<BottomPanel>.Instance;
		bottom.ShowRebirthInfoPanel();
		Assert.Equal("획득량 : 13개", bottom.rebirthInfoPanel.currentKeyCountInfo.text);
		// Confirming goes through IntroScene and back to TowerScene, RunUntil allows 60 game
		// seconds for that, and the extra Step lets the new game start play.
		bottom.rebirthInfoPanel.TouchedConfirmButton();
		Assert.Equal("IntroScene", Application.loadedLevelName);
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "TowerScene", 60));
		EngineHost.Step();
		Assert.True(Singleton<GameManager>.Instance.isInPlay);

		// Rebirth builds a new Player, so the reference is replaced before checking what carried
		// over: keys plus 13, the same diamonds, topHonor and KillGoldUp kept, honor back to 1 and
		// gold at 0.
		p = World.Player;
		Assert.Equal(keys + 13, (double)p.treasureKey);
		Assert.Equal(diamonds, (double)p.diamond);
		Assert.Equal(1, (int)p.honor);
		Assert.Equal(150, (int)p.topHonor);
		Assert.Equal(0, (double)p.gold);
		Assert.Equal(1, p.stackedRebirthCount);
		Assert.Equal(1, UpgradeBase.GetUpgradeBase("KillGoldUp").currentLevel);
		Assert.Equal(0, UpgradeBase.GetUpgradeBase("Statue").currentLevel);
		Assert.Equal("마왕의 2번째 성", SceneSingleton<TopPanel>.Instance.rebuildText.text);

		// 99 diamonds are too few for the double-confirm rebirth, so a shortage box opens and the
		// rebirth count and keys stay as they were.
		p.diamond = 99;
		SceneSingleton<BottomPanel>.Instance.ShowRebirthInfoPanel();
		SceneSingleton<BottomPanel>.Instance.rebirthInfoPanel.TouchedDoubleConfirmButton();
		Assert.NotNull(EconomyWorld.Box("다이아몬드가 부족합니다"));
		Assert.Equal(1, p.stackedRebirthCount);
		Assert.Equal(keys + 13, (double)p.treasureKey);
	}

	[Fact]
	public void QuestDoneShowsAToastAndTheRowTapPaysTheReward()
	{
		Player p = EconomyWorld.Tower();
		QuestList list = World.OpenTab<QuestList>(2);
		QuestListItem row = EconomyWorld.Row<QuestListItem>(list, "TreasureKey");
		Assert.False(row.confirmButton.interactable);
		// 5 keys complete the first level of the TreasureKey quest, which shows a toast and
		// unlocks the row. Tapping the row then pays 5 diamonds, moves the quest to level 2 and
		// locks the row again.
		p.AddTreasure(5, Treasure.TreasureKey);
		Assert.Equal("\"열쇠 모으기\" 퀘스트 완료!", SceneSingleton<TopPanel>.Instance.toastBanner.titleText.text);
		Assert.True(row.confirmButton.interactable);
		double diamonds = p.diamond;
		World.Tap(row);
		Assert.Equal(diamonds + 5, (double)p.diamond);
		Assert.Equal(2, p.GetQuestLevel(QuestBase.KeyName.TreasureKey));
		Assert.False(row.confirmButton.interactable);
	}

	[Fact]
	public void Honor100ShowsTheToastAndGivesTheWallRemodelingGift()
	{
		Player p = EconomyWorld.Tower();
		// Setting honor to 99 and adding exactly the exp for the next level lands on 100. The
		// WallRemodeling gift arrives only after 1.2 game seconds, together with a box that names
		// it.
		p.honor = 99;
		p.nextHonorExp = Player.GetNextHonorExp(99);
		p.AddHonorExp(p.nextHonorExp);
		Assert.Equal(100, (int)p.honor);
		Assert.Equal("명성 100 달성!", SceneSingleton<TopPanel>.Instance.toastBanner.titleText.text);
		Assert.Equal(0, UpgradeBase.GetUpgradeBase("WallRemodeling").currentLevel);
		EngineHost.Run(1.2f);
		Assert.Equal(1, UpgradeBase.GetUpgradeBase("WallRemodeling").currentLevel);
		Assert.Contains("[벽 개조]", EconomyWorld.Box("명성 100달성!!").contentText.text);
	}

	[Fact]
	public void StorePurchaseIsRefusedUnpaidAndDeliversDiamondsOncePaid()
	{
		Player p = EconomyWorld.Tower();
		StoreList store = World.OpenTab<StoreList>(5);
		double diamonds = p.diamond;
		// The tap only starts a purchase, so with no payment completed, nothing has been delivered
		// a game second later.
		World.Tap(EconomyWorld.Row(store, "StoreDiamond2"));
		EngineHost.Run(1);
		Assert.Equal(diamonds, (double)p.diamond);
		Assert.Equal(0, UpgradeBase.GetUpgradeBase("StoreDiamond2").currentLevel);

		// Completing the payment delivers 550 diamonds once the box is accepted, leaves the
		// purchase inventory empty and adds 550 to the Buy quest.
		AndroidInAppPurchaseManager.Instance.CompletePurchase(Sku + "storediamond2");
		Assert.True(EngineHost.RunUntil(() => EconomyWorld.Box("다이아몬드 550개가 배달되었습니다.") != null, 20));
		Assert.Empty(AndroidInAppPurchaseManager.Instance.Inventory.Purchases);
		EconomyWorld.Ok("다이아몬드 550개가 배달되었습니다.");
		Assert.Equal(diamonds + 550, (double)p.diamond);
		Assert.Equal(550, p.GetQuestValue(QuestBase.KeyName.Buy));
	}

	[Fact]
	public void BeginnerPackOfferedAtHonor80DeliversBuffPetAndDiamondsOncePaid()
	{
		Player p = EconomyWorld.Tower();
		BottomPanel bottom = SceneSingleton<BottomPanel>.Instance;
		Assert.False(bottom.beginnerPackPanel.gameObject.activeSelf);
		// Crossing from honor 79 to 80 makes the beginner pack panel appear.
		p.honor = 79;
		p.nextHonorExp = Player.GetNextHonorExp(79);
		p.AddHonorExp(p.nextHonorExp);
		Assert.True(bottom.beginnerPackPanel.gameObject.activeInHierarchy);
		bottom.beginnerPackPanel.TouchedBuyButton();
		EngineHost.Run(1);
		Assert.Equal(0, UpgradeBase.GetUpgradeBase("Beginner").currentLevel);

		double diamonds = p.diamond;
		// Once paid, the pack gives 1800 seconds of key buff, a pet and 500 diamonds, raises
		// Beginner to level 1 and hides its panel.
		AndroidInAppPurchaseManager.Instance.CompletePurchase(Sku + "beginner");
		Assert.True(EngineHost.RunUntil(() => EconomyWorld.Box("다이아몬드 500개가 배달되었습니다.") != null, 20));
		Assert.Equal(1, UpgradeBase.GetUpgradeBase("Beginner").currentLevel);
		Assert.Equal(30 * 60, p.keyBuffRemainTime, 0);
		Assert.NotNull(p.FindMonsterWithId(MonsterBase.PetId));
		Assert.False(bottom.beginnerPackPanel.gameObject.activeSelf);
		EconomyWorld.Ok("다이아몬드 500개가 배달되었습니다.");
		Assert.Equal(diamonds + 500, (double)p.diamond);
	}

	[Fact]
	public void VideoRewardWithoutAnAdSaysTheVideoIsNotReadyAndGivesNothing()
	{
		Player p = EconomyWorld.Tower();
		StoreList store = World.OpenTab<StoreList>(5);
		double diamonds = p.diamond;
		// With no ad to show, the reward row only opens a not-ready box and pays nothing.
		// ProgressUpgradeListItem is named because Row matches the exact row type.
		World.Tap(EconomyWorld.Row<ProgressUpgradeListItem>(store, "RewardDiamond"));
		Assert.NotNull(EconomyWorld.Box("동영상 준비 중입니다. 잠시 후 다시 시도해 주세요"));
		Assert.Equal(diamonds, (double)p.diamond);
	}

	[Fact]
	public void OfferwallRowOpensTheOfferwallAndItsClosingDeliversNothingNew()
	{
		Player p = EconomyWorld.Tower();
		StoreList store = World.OpenTab<StoreList>(5);
		// The log list is registered before the tap so that it catches the plugin's line saying
		// the offerwall is not available.
		List<string> log = EconomyWorld.Log();
		double diamonds = p.diamond;
		World.Tap(EconomyWorld.Row(store, "OfferWall"));
		Assert.Contains("[Igaworks] openOfferwall: not available", log);
		Assert.Equal(0, UpgradeBase.GetUpgradeBase("OfferWall").currentLevel);
		// Closing the offerwall page raises OfferWall to level 1, and after the server round trip
		// and one frame no delivery box appears and diamonds are unchanged.
		IgaworksUnityPluginAOS.OnClosedOfferwallPage();
		Assert.Equal(1, UpgradeBase.GetUpgradeBase("OfferWall").currentLevel);
		World.AwaitServer();
		EngineHost.Step();
		Assert.Null(EconomyWorld.Box("배달"));
		Assert.Equal(diamonds, (double)p.diamond);
	}

	[Fact]
	public void ItemRowsLockWhatCannotBeBoughtAndOfferTheStoreWhenDiamondsAreShort()
	{
		Player p = EconomyWorld.Tower();
		ItemList items = World.OpenTab<ItemList>(4);
		items.TouchedMenu(1);
		// PremiumRemodeling stays locked until WallRemodeling has a level, and TouchedMenu is
		// called again to rebuild the rows so the new state shows.
		Assert.False(EconomyWorld.Row(items, "PremiumRemodeling").confirmButton.interactable);
		UpgradeBase.GetUpgradeBase("WallRemodeling").LevelUp();
		items.TouchedMenu(1);
		Assert.True(EconomyWorld.Row(items, "PremiumRemodeling").confirmButton.interactable);

		items.TouchedMenu(0);
		// 150 diamonds buy the DevilSet exactly and raise both DevilHead and DevilBody to 1. Once
		// DevilHead is 100 levels higher, the set row is locked.
		p.diamond = 150;
		World.Tap(EconomyWorld.Row(items, "DevilSet"));
		EconomyWorld.Ok("\"마왕 세트\"를 구매하시겠습니까?");
		Assert.Equal(0, (double)p.diamond);
		Assert.Equal(1, UpgradeBase.GetUpgradeBase("DevilHead").currentLevel);
		Assert.Equal(1, UpgradeBase.GetUpgradeBase("DevilBody").currentLevel);
		UpgradeBase.GetUpgradeBase("DevilHead").LevelUp(100);
		items.TouchedMenu(0);
		Assert.False(EconomyWorld.Row(items, "DevilSet").confirmButton.interactable);

		items.TouchedMenu(1);
		// HeroKarta costs more than the 0 diamonds left, and accepting the shortage box switches
		// the bottom panel to tab 5, the store.
		World.Tap(EconomyWorld.Row(items, "HeroKarta"));
		EconomyWorld.Ok("보유한 다이아몬드가 부족합니다.");
		Assert.Equal(0, UpgradeBase.GetUpgradeBase("HeroKarta").currentLevel);
		Assert.Equal(5, SceneSingleton<BottomPanel>.Instance.currentTabIndex);
	}

	[Fact]
	public void TreasureGoesToItsOwnStoreAndHonorExpRaisesLevelsButLossesNeverLowerThem()
	{
		Player p = EconomyWorld.Tower();
		int honorEvents = 0;
		Action counter = () => honorEvents++;
		Player.UpdatedHonorEvent += counter;
		double gold = p.gold, keys = p.treasureKey, diamonds = p.diamond;
		// Keys net +3 − 2 = +1 while gold and diamonds stay the same, and the TreasureKey quest
		// counts only the +3.
		p.AddTreasure(5, Treasure.Money);
		p.AddTreasure(3, Treasure.TreasureKey);
		p.AddTreasure(-2, Treasure.TreasureKey);
		Assert.Equal(new[] { gold, keys + 1, diamonds }, new[] { (double)p.gold, (double)p.treasureKey, (double)p.diamond });
		Assert.Equal(3, p.GetQuestValue(QuestBase.KeyName.TreasureKey));

		// 22.8 exp takes honor from 1 to 3: 10 for the first level, 10.8 for the second and 2 left
		// over, with one honor event for each level gained.
		p.AddHonorExp(10 + 10.8 + 2);
		Assert.Equal(3, (int)p.honor);
		Assert.Equal(2, (double)p.honorExp, 6);
		Assert.Equal(Player.GetNextHonorExp(3), (double)p.nextHonorExp);
		Assert.Equal(2, honorEvents);
		Assert.Equal(3, (int)p.topHonor);
		Assert.Equal(3, p.GetQuestValue(QuestBase.KeyName.Honor));
		// A large loss empties the exp but never lowers honor or topHonor.
		p.AddHonorExp(-1000);
		Assert.Equal(3, (int)p.honor);
		Assert.Equal(0, (double)p.honorExp);

		// With the honor buff and reputation time both running, +1 honor treasure gives 4 exp (0
		// to 4), while −1 takes away only 1 (4 to 3).
		p.honorBuffRemainTime = 60;
		p.RunReputationTime(60);
		p.AddTreasure(1, Treasure.Honor);
		Assert.Equal(4, (double)p.honorExp, 6);
		p.AddTreasure(-1, Treasure.Honor);
		Assert.Equal(3, (double)p.honorExp, 6);
		Player.UpdatedHonorEvent -= counter;
	}

	[Fact]
	public void QuestIsAnnouncedOnceAndPaysOnlyTheLevelsItHasReached()
	{
		Player p = EconomyWorld.Tower();
		int achieved = 0;
		Action<QuestBase> counter = q => achieved++;
		Player.UpdatedQuestAchievedEvent += counter;
		QuestBase quest = QuestBase.GetQuestBase("HeroDead");
		double gold = p.gold;
		// LevelUp(1) raises the quest to 1 here without paying any gold.
		quest.LevelUp(1);
		Assert.Equal(gold, (double)p.gold);
		Assert.Equal(1, quest.currentLevel);

		// Two additions totalling 11 raise the achieved event only once.
		p.AddQuestValue(QuestBase.KeyName.HeroDead, 10);
		p.AddQuestValue(QuestBase.KeyName.HeroDead, 1);
		Assert.Equal(1, achieved);
		// LevelUp(3) stops at level 2 and pays 100 gold for it, and the next goal, 15, is not met
		// by the 11 counted so far.
		quest.LevelUp(3);
		Assert.Equal(gold + 100, (double)p.gold);
		Assert.Equal(2, quest.currentLevel);
		Assert.Equal(15, quest.GetGoal());
		Assert.False(quest.isAchieved());
		Player.UpdatedQuestAchievedEvent -= counter;
	}

	[Fact]
	public void UpgradePricesGrowPerLevelAndLevelUpPaysInItsOwnTreasureUnlessFree()
	{
		Player p = EconomyWorld.Tower();
		UpgradeBase wall = UpgradeBase.GetUpgradeBase("WallRemodeling"), kill = UpgradeBase.GetUpgradeBase("KillGoldUp");
		UpgradeBase karta = UpgradeBase.GetUpgradeBase("HeroKarta"), rebirth = UpgradeBase.GetUpgradeBase("Rebirth");
		// WallRemodeling costs 750 and then 1100 for level 2, so a paid two-level buy from 2000
		// gold leaves 150, and a free level afterwards changes nothing.
		Assert.Equal(750, wall.GetLvUpPrice());
		Assert.Equal(1100, wall.GetLvUpPrice(2));
		Assert.Equal(3.9, kill.GetLvUpPrice(), 6);
		p.gold = 2000;
		wall.LevelUp(2, false);
		Assert.Equal(150, (double)p.gold);
		Assert.Equal(2, wall.currentLevel);
		Assert.Equal(2, wall.GetValue());
		wall.LevelUp(1, true);
		Assert.Equal(150, (double)p.gold);
		Assert.Equal(3, wall.currentLevel);

		// Each upgrade is paid in its own treasure: KillGoldUp takes 3.9 of 10 keys and leaves
		// 6.1, HeroKarta takes 450 diamonds, and the Rebirth level leaves honor at 150.
		p.treasureKey = 10;
		kill.LevelUp(1, false);
		Assert.Equal(6.1, (double)p.treasureKey, 6);
		p.diamond = 450;
		karta.LevelUp(1, false);
		Assert.Equal(0, (double)p.diamond);
		p.honor = 150;
		rebirth.LevelUp(1, false);
		Assert.Equal(150, (int)p.honor);
		Assert.Equal(1, rebirth.currentLevel);
	}

	[Fact]
	public void LevelUpStopsAtMaxAndRaisesTheLevelEventEvenWithoutCallEvent()
	{
		Player p = EconomyWorld.Tower();
		var levels = new List<string>();
		Action<string, double> record = (key, level) => levels.Add(key + level);
		Player.UpdatedUpgardeLevelEvent += record;
		UpgradeBase statue = UpgradeBase.GetUpgradeBase("Statue"), floor = UpgradeBase.GetUpgradeBase("BuildFloor");
		p.gold = 1000000;
		// Statue stops at level 5. Neither the ten-level call nor the paid call at max spends
		// gold, and the ten levels raise one event, Statue5, not one per level.
		statue.LevelUp(10);
		statue.LevelUp(1, false);
		Assert.Equal(5, statue.currentLevel);
		Assert.True(statue.isMaxLevel());
		Assert.Equal(1000000, (double)p.gold);

		// With callEvent false the level event still fires as BuildFloor1 and the top floor grows
		// from 2 to 3, but the BuildFloor quest counts only the later call made with events.
		floor.LevelUp(callEvent: false);
		Assert.Equal(new[] { "Statue5", "BuildFloor1" }, levels);
		Assert.Equal(3, p.GetTopFloor());
		Assert.Equal(0, p.GetQuestValue(QuestBase.KeyName.BuildFloor));
		floor.LevelUp();
		Assert.Equal(1, p.GetQuestValue(QuestBase.KeyName.BuildFloor));
		Player.UpdatedUpgardeLevelEvent -= record;
	}

	[Fact]
	public void ResearchIsPaidOnceAndRaisesTheLevelWhenItsTimeIsFull()
	{
		Player p = EconomyWorld.Tower();
		UpgradeBase research = UpgradeBase.GetUpgradeBase("ResearchFood");
		p.gold = 1000;
		// A second start while one is running charges nothing: 1000 − 400 = 600 gold. Then 30 of
		// progress gives level 0.5, the next 30 completes level 1 and counts the Research quest,
		// and progress past that is ignored.
		research.StartLevelUpProgress();
		research.StartLevelUpProgress();
		Assert.Equal(600, (double)p.gold);
		Assert.True(research.IsLevelUpInProgress());
		Assert.Equal(0, research.currentLevel);
		research.AddLevelUpProgress(30);
		Assert.Equal(0.5, research.currentFloatLevel, 3);
		research.AddLevelUpProgress(30);
		Assert.Equal(1, research.currentFloatLevel);
		Assert.False(research.IsLevelUpInProgress());
		Assert.Equal(1, p.GetQuestValue(QuestBase.KeyName.Research));
		research.AddLevelUpProgress(1000);
		Assert.Equal(1, research.currentFloatLevel);
	}

	[Fact]
	public void RefusedPurchasesDeliverNothing()
	{
		Player p = EconomyWorld.Tower();
		double diamonds = p.diamond;
		// Purchase opens no loading panel here, and a payment for an unknown product brings up the
		// no-such-product box.
		Singleton<PurchaseManager>.Instance.Purchase(Sku + "storediamond1");
		Assert.False(PrefabSingleton<LodingPanel>.Instance.gameObject.activeSelf);
		AndroidInAppPurchaseManager.Instance.CompletePurchase(Sku + "nothing");
		Assert.True(EngineHost.RunUntil(() => EconomyWorld.Box("존재하지 않는 상품입니다.") != null, 20));

		GooglePurchaseTemplate paid = AndroidInAppPurchaseManager.Instance.CompletePurchase(Sku + "storediamond1");
		Assert.True(EngineHost.RunUntil(() => EconomyWorld.Box("다이아몬드 100개가 배달되었습니다.") != null, 20));
		EconomyWorld.Ok("다이아몬드 100개가 배달되었습니다.");
		// Replaying the already delivered payment is answered with the already-processed box, so
		// diamonds grow by 100 only once.
		AndroidInAppPurchaseManager.ActionProductPurchased(new BillingResult(0, "Success", paid));
		Assert.True(EngineHost.RunUntil(() => EconomyWorld.Box("이미 처리된 결제 정보입니다.") != null, 20));
		Assert.Equal(diamonds + 100, (double)p.diamond);
		Assert.Equal(1, UpgradeBase.GetUpgradeBase("StoreDiamond1").currentLevel);
	}

	[Fact]
	public void RefusedLicenceOnAPaidBuildIsOnlyReportedAndThePaidGamePlaysOn()
	{
		// A private copy of the Json resources, with every false isPaid turned true, lets the paid
		// build's licence check run without touching the shared files.
		string resources = Path.Combine(Path.GetTempPath(), "devil-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(resources, "Json"));
		foreach (string file in Directory.GetFiles(Path.Combine(EngineHost.ResourcesPath, "Json")))
			File.WriteAllText(Path.Combine(resources, "Json", Path.GetFileName(file)), File.ReadAllText(file).Replace("\"isPaid\": false", "\"isPaid\": true"));
		TextWriter console = Console.Out;
		var output = new StringWriter();
		try
		{
			EngineHost.ResourcesPath = resources;
			// Console output is captured only while the tower starts, to read the analytics line
			// for the refused licence, and the finally block restores the console and the
			// resources path even when an assert fails.
			Console.SetOut(output);
			Player p = EconomyWorld.Tower();
			Console.SetOut(console);
			Assert.Contains("[GoogleAnalytics] SendEvent Hack / Paid / RESULT_NOT_LICENSED", output.ToString());
			Assert.Equal(1, (int)Singleton<AccountManager>.Instance.account.isPaid);

			ItemList items = World.OpenTab<ItemList>(4);
			// On a paid build the reward-reputation row grants 300 seconds of reputation time at
			// once.
			World.Tap(EconomyWorld.Row<ProgressUpgradeListItem>(items, "RewardReputation"));
			Assert.Equal(300, p.reputationTimeRemainTime);
			Assert.Equal(1, p.reputaionActived);
		}
		finally
		{
			Console.SetOut(console);
			EngineHost.ResourcesPath = null;
		}
	}
}

/// <summary>
/// Shared lookups for the economy tests: the running tower, rows by key name and message boxes by
/// text.
/// </summary>
static class EconomyWorld
{
	// The tower in play, with the login reward box of a fresh server account accepted.
	public static Player Tower()
	{
		World.ToTower();
		// Waits up to 20 game seconds for the login reward box, matched by its common ending, then
		// accepts it so that later balance checks start after the reward.
		Assert.True(EngineHost.RunUntil(() => Box("개가 배달되었습니다.") != null, 20), "no login reward");
		Ok("개가 배달되었습니다.");
		return World.Player;
	}

	public static List<string> Log()
	{
		var lines = new List<string>();
		// The callback is never removed, so the list keeps growing with every line the game logs
		// for the rest of the run.
		Application.RegisterLogCallback((text, stack, type) => lines.Add(text));
		return lines;
	}

	public static UpgradeListItem Row(Component list, string keyName) { return Row<UpgradeListItem>(list, keyName); }

	public static T Row<T>(Component list, string keyName) where T : ListItem
	{
		// Matches the exact type, so an UpgradeListItem lookup skips subclasses such as
		// ProgressUpgradeListItem. The key is compared as UpgradeBase.keyName or as the QuestBase
		// key name in string form, and First throws if no enabled row matches.
		return list.GetComponentsInChildren<T>().First(r => r.enabled && r.GetType() == typeof(T)
			&& ((r.key as UpgradeBase)?.keyName ?? (r.key as QuestBase)?.keyName.ToString()) == keyName);
	}

	public static OsMsgBox Box(string text)
	{
		// Returns the first open box whose content contains the text, or null.
		return World.MsgBoxes().FirstOrDefault(b => b.contentText.text.Contains(text));
	}

	public static void Ok(string text)
	{
		OsMsgBox box = Box(text);
		Assert.True(box != null, "no box: " + text);
		box.okButton.onClick.Invoke();
		// One frame runs after the click so that whatever the OK handler starts takes effect
		// before the next assert.
		EngineHost.Step();
	}
}
