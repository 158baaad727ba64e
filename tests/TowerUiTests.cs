/*
 * Drives the game's tower scene through its own UI, as a player would. Most tests boot a fresh
 * game on new storage, then feed taps, drags, key presses and time through EngineHost and check
 * units, panels and texts. The private helpers do the shared steps: find a floor's build button,
 * tap its left or right half, look up a list row by its data object, tap empty space, press Escape
 * and find message boxes by text. WithArt briefly points the engine at a Resources copy with
 * placeholder images, for code that needs art files to exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Datas;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class TowerUiTests
{
	/// <summary>
	/// Read from the scene singleton on every access, not cached, so after World.Restart it returns
	/// the panel of the newly loaded scene.
	/// </summary>
	static BottomPanel Bottom { get { return SceneSingleton<BottomPanel>.Instance; } }

	/// <summary>
	/// First throws when the floor has no build button left. Placing a unit removes the button it
	/// used, so later calls return another button on the same floor.
	/// </summary>
	static Structure BuildButton(int floor)
	{
		return World.Player.GetUnits<Structure>(floor).First(s => s.type == StructureBase.Type.BuildButton);
	}

	// A tap on the build button, left or right of its origin.
	static void TapBuildButton(Structure button, float side)
	{
		// Takes the sprite's local origin in world space. The side offset is in world units, and
		// the tests use -0.5 for the monster list and 0.5 for the structure list.
		Vector3 origin = button.sprite.transform.TransformPoint(Vector3.zero);
		// Converts the point to screen space through the main camera and calls the sprite's
		// mouse-down handler directly, so no raycast is involved.
		button.sprite.OnMouseDownEvent(Camera.main.WorldToScreenPoint(origin + new Vector3(side, 0, 0)));
	}

	/// <summary>
	/// Returns the first enabled row under the list's scroll content whose key equals the given
	/// object, or null. Callers pass the base object from GetMonsterBase, GetStructureBase or
	/// GetUpgradeBase and use the result at once, so a missing row fails the test with an
	/// exception.
	/// </summary>
	static T Row<T>(Component list, object key) where T : ListItem
	{
		foreach (Transform child in list.transform.Find("Mask/ScrollContent"))
		{
			// Assumes every child of ScrollContent carries a T. Disabled rows are skipped by the
			// check below.
			T row = child.GetComponent<T>();
			if (row.enabled && row.key == key) return row;
		}
		return null;
	}

	// A press and release on the tower where nothing is hit (no physics answers the ray).
	static void TapWorld(Vector3 down, Vector3 up)
	{
		Input.mousePosition = down;
		Input.mouseButtonsDown.Add(0);
		// One frame is needed after the press so the game records the down position before the
		// pointer moves.
		EngineHost.Step();
		Input.mousePosition = up;
		Input.mouseButtonsUp.Add(0);
		// The release gets its own frame. The distance between down and up decides what the game
		// does, as the popup test shows.
		EngineHost.Step();
	}

	static void PressEscape()
	{
		// Escape is how Unity reports the Android back key, which the back-key tests rely on.
		Input.keysDown.Add(KeyCode.Escape);
		EngineHost.Step();
	}

	static OsMsgBox MsgBox(string text)
	{
		// Matches the content text exactly and returns null while no such box is open, so callers
		// can poll it with EngineHost.RunUntil.
		return World.MsgBoxes().FirstOrDefault(b => b.contentText.text == text);
	}

	// Runs body with a Resources folder that also holds the given art files (their content is never read).
	static void WithArt(Action body, params string[] art)
	{
		// Each call gets a unique folder under the temp directory, so runs never share art.
		string old = EngineHost.ResourcesPath, dir = Path.Combine(Path.GetTempPath(), "devil-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(dir, "Json"));
		// Only files directly inside Json are copied, which is enough for data loading to keep
		// working from the new folder.
		foreach (string file in Directory.GetFiles(Path.Combine(old, "Json"))) File.Copy(file, Path.Combine(dir, "Json", Path.GetFileName(file)));
		foreach (string file in art)
		{
			// Art paths are given without an extension and may contain a subfolder, for example
			// "Cartoon/cartoon_WallRemodeling1", which creates dir/Cartoon.
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, file)));
			File.WriteAllText(Path.Combine(dir, file + ".png"), "");
		}
		EngineHost.ResourcesPath = dir;
		// The finally block restores the old path even when an assertion inside body throws, so
		// later tests load from the real folder.
		try { body(); }
		finally { EngineHost.ResourcesPath = old; }
	}

	static Text ButtonText(Button button)
	{
		// Expects the button to have a child named "Text" holding a Text component.
		return button.transform.Find("Text").GetComponent<Text>();
	}

	[Fact]
	public void BuildButtonLeftHalfPlacesAMonsterThatThenBuilds()
	{
		World.ToTower();
		Player player = World.Player;
		// Level 1 gives a build limit of 1, since the limit is the rounded-down square root of the
		// level.
		player.AddMonsterLevel("1", 1);
		Structure button = BuildButton(1);
		TapBuildButton(button, -0.5f);
		Assert.True(Bottom.monsterSelectionList.gameObject.activeInHierarchy);
		var row = Row<MonsterSelectionListItem>(Bottom.monsterSelectionList, MonsterBase.GetMonsterBase("1"));
		Assert.Equal("배치가능\n0/1", row.simpleText.text);
		World.Tap(row);
		Monster monster = player.GetUnits<Monster>(1).Single(m => m.type == MonsterBase.Type.Normal);
		// The monster takes the removed button's x, so it stands exactly where the button stood.
		Assert.Equal(("1", button.x), (monster.monsterId, monster.x));
		Assert.DoesNotContain(button, player.units);
		Assert.False(Bottom.frontBoard.gameObject.activeSelf);
		Assert.False(monster.isPlay());
		// Runs half a second past buildDelay so the build timer has surely finished.
		EngineHost.Run(monster.buildDelay + 0.5f);
		Assert.True(monster.isPlay());
		Assert.True(((MonsterSprite)monster.sprite).spriteRenderer.gameObject.activeSelf);
		// The used button is gone, so this finds another build button on floor 1. The same row
		// object is then refreshed to 1/1.
		TapBuildButton(BuildButton(1), -0.5f);
		Assert.Equal("배치완료\n1/1", row.simpleText.text);
		World.Tap(row);
		// The limit of 1 is reached, so tapping the row again adds no second monster.
		Assert.Single(player.GetUnits<Monster>(1), m => m.type == MonsterBase.Type.Normal);
	}

	[Fact]
	public void BuildButtonRightHalfBuildsAStructureOnlyAfterResearch()
	{
		World.ToTower();
		Player player = World.Player;
		Structure button = BuildButton(1);
		TapBuildButton(button, 0.5f);
		Assert.True(Bottom.structureSelectionList.gameObject.activeInHierarchy);
		var fountain = Row<StructureSelectionListItem>(Bottom.structureSelectionList, StructureBase.GetStructureBase("Fountain"));
		Assert.Equal("연구필요", fountain.simpleText.text);
		Assert.Equal(Color.black, fountain.backHeadImage.color);
		// The fountain still needs research, so its tap must build nothing.
		World.Tap(fountain);
		Assert.Empty(player.GetUnits<Structure>(1).Where(s => s.structureId == "Fountain"));
		var restaurant = Row<StructureSelectionListItem>(Bottom.structureSelectionList, StructureBase.GetStructureBase("Restaurant"));
		Assert.Equal("설치가능\n0/1", restaurant.simpleText.text);
		World.Tap(restaurant);
		Structure built = player.GetUnits<Structure>(1).Single(s => s.structureId == "Restaurant");
		Assert.Equal(button.x, built.x);
		Assert.DoesNotContain(button, player.units);
		Assert.False(built.isPlay());
		// Structures follow the same delay rule as monsters: not in play until buildDelay has
		// passed.
		EngineHost.Run(built.buildDelay + 0.5f);
		Assert.True(built.isPlay());
		Assert.Equal(StructureBase.Type.Food, built.type);
	}

	[Fact]
	public void PopupDestroyButtonsRemoveTheUnitAndRestoreTheBuildButton()
	{
		World.ToTower();
		Player player = World.Player;
		TowerCanvas canvas = SceneSingleton<TowerCanvas>.Instance;
		// Built directly at floor 1, x 2, rather than through the build button, so the test
		// controls the position the restored button must take.
		var monster = new Monster("1", 1, 2f, false);
		UnitSprite.InstantiateSprite<MonsterSprite>("Prefabs/Monster", monster);
		monster.sprite.OnMouseDownEvent(Vector3.zero);
		Assert.Equal("철수", canvas.monsterPopupUI.buttonTitle.text);
		Assert.True(canvas.monsterPopupUI.buttonTitle.transform.parent.gameObject.activeSelf);
		canvas.monsterPopupUI.TouchedDestroyButtonEvent();
		Assert.DoesNotContain(monster, player.units);
		// A removed monster must leave no handler on the static level event. Otherwise later level
		// changes would still reach it.
		Assert.DoesNotContain(Player.UpdatedMonsterLevelEvent.GetInvocationList(), handler => handler.Target == monster);
		Assert.Contains(player.GetUnits<Structure>(1), s => s.type == StructureBase.Type.BuildButton && s.x == 2f);
		Assert.False(canvas.monsterPopupUI.gameObject.activeSelf);

		var structure = new Structure("Toilet", 1, 3f);
		StructureSprite.InstantiateSprite(structure);
		structure.sprite.OnMouseDownEvent(Vector3.zero);
		canvas.structurePopupUI.TouchedDestroyButtonEvent();
		Assert.DoesNotContain(structure, player.units);
		Assert.Contains(player.GetUnits<Structure>(1), s => s.type == StructureBase.Type.BuildButton && s.x == 3f);
		// Gold is 0 after the structure is removed.
		Assert.Equal(0, player.gold);
	}

	[Fact]
	public void TappingAUnitShowsItsPopupAndDetailPanel()
	{
		World.ToTower();
		TowerCanvas canvas = SceneSingleton<TowerCanvas>.Instance;
		Devil devil = World.Player.GetUnits<Devil>().Single();
		devil.sprite.OnMouseDownEvent(Vector3.zero);
		Assert.Same(devil, canvas.monsterPopupUI.monster);
		// The devil's popup opens without its action button; only the monster test above shows
		// that button.
		Assert.Equal((true, false), (canvas.monsterPopupUI.gameObject.activeSelf, canvas.monsterPopupUI.buttonTitle.transform.parent.gameObject.activeSelf));
		canvas.monsterPopupUI.TouchedDetailButton();
		Assert.Same(devil, Bottom.characterInfoPanel.creature);
		// A second tap on the same unit closes its popup.
		devil.sprite.OnMouseDownEvent(Vector3.zero);
		Assert.False(canvas.monsterPopupUI.gameObject.activeSelf);

		Structure gate = World.Player.GetUnits<Structure>(0).Single();
		gate.sprite.OnMouseDownEvent(Vector3.zero);
		Assert.Same(gate, canvas.structurePopupUI.structure);
		// A 30-pixel move between press and release keeps the popup open. The 10-pixel tap below
		// closes it, so only a short tap on empty space dismisses it.
		TapWorld(new Vector3(100, 100), new Vector3(100, 130));
		Assert.True(canvas.structurePopupUI.gameObject.activeSelf);
		TapWorld(new Vector3(100, 100), new Vector3(100, 110));
		Assert.False(canvas.structurePopupUI.gameObject.activeSelf);
	}

	[Fact]
	public void AlertsMoveToTheirFloorAndDragsSpringBackWithinTheTower()
	{
		World.ToTower();
		var scroll = SceneSingleton<TowerScroll>.Instance;
		Transform camera = Camera.main.transform;
		SceneSingleton<TopPanel>.Instance.devilAlertButton.TouchedAlertButton();
		// Three seconds is long enough for the camera to finish moving to the alert's floor.
		EngineHost.Run(3);
		// A floor is its blank sprite and top bar, one unit each: the devil's floor 2 stands at y 4.
		Assert.Equal(4, camera.position.y, 2);
		// These are the camera's upper and lower clamp bounds. The second one depends on how tall
		// the bottom panel currently is.
		float max = 6 + 2 * 3 - Camera.main.orthographicSize, min = -0.7f - Bottom.currentBottomHeight + Camera.main.orthographicSize;
		Assert.True(min < max);
		scroll.OnPointerDown(new PointerEventData(EventSystem.current) { position = new Vector2(360, 1280) });
		// Without a clamp, this 1280-pixel drag would move the camera 10 units up from 4.
		scroll.OnDrag(new PointerEventData(EventSystem.current) { position = new Vector2(360, 0) });
		// Past the upper bound the camera moves only half the overshoot. For example, if max were
		// 8, it would sit at 8 + (14 - 8) / 2 = 11.
		Assert.Equal(max + (4 + 10 - max) / 2, camera.position.y, 2);
		scroll.OnPointerUp(new PointerEventData(EventSystem.current) { position = new Vector2(360, 0) });
		// After release the camera springs back to the bound.
		EngineHost.Run(3);
		Assert.Equal(max, camera.position.y, 2);
		scroll.MoveToFloor(3);
		// Both calls come before any frame runs, and the camera still ends at max.
		scroll.MoveToFloor(-1);
		EngineHost.Run(3);
		Assert.Equal(max, camera.position.y, 2);
		scroll.OnPointerDown(new PointerEventData(EventSystem.current) { position = new Vector2(360, 0) });
		// The same drag reversed pushes the camera below the lower bound, and it springs back to
		// min.
		scroll.OnDrag(new PointerEventData(EventSystem.current) { position = new Vector2(360, 1280) });
		scroll.OnPointerUp(new PointerEventData(EventSystem.current) { position = new Vector2(360, 1280) });
		EngineHost.Run(3);
		Assert.Equal(min, camera.position.y, 2);
	}

	[Fact]
	public void MenuButtonsSwitchTabsAndTheQuestBadgeFollowsAchievements()
	{
		World.ToTower();
		BottomPanel bottom = Bottom;
		bottom.TouchedMenuButton(1);
		Assert.True(bottom.tabPanels[1].activeSelf);
		Assert.True(bottom.backBoard.gameObject.activeSelf);
		bottom.TouchedMenuButton(2);
		// Switching tabs hides the previous panel and records the new index.
		Assert.Equal((false, true, 2), (bottom.tabPanels[1].activeSelf, bottom.tabPanels[2].activeSelf, bottom.currentTabIndex));
		bottom.TouchedMenuButton(2);
		// Touching the open tab's button again closes it, hides the back board and resets the
		// index to -1.
		Assert.Equal((false, false, -1), (bottom.tabPanels[2].activeSelf, bottom.backBoard.gameObject.activeSelf, bottom.currentTabIndex));
		Assert.False(bottom.newImage.enabled);
		// A value this large completes the hero-kill achievement, which lights the quest badge.
		World.Player.AddQuestValue(QuestBase.KeyName.HeroDead, 1000000);
		Assert.True(bottom.newImage.enabled);
	}

	[Fact]
	public void MonsterTabRowHiresAndLevelsForGoldOnceHonorAllows()
	{
		World.ToTower();
		Player player = World.Player;
		MonsterList list = World.OpenTab<MonsterList>(1);
		MonsterBase goblin = MonsterBase.GetMonsterBase("1");
		var row = Row<MonsterListItem>(list, goblin);
		double price = goblin.GetLvUpPrice();
		// One gold short of the price keeps the confirm button disabled, and the tap below changes
		// nothing.
		player.AddTreasure(price - 1, Player.Treasure.Gold);
		Assert.False(row.confirmButton.interactable);
		World.Tap(row);
		Assert.Equal(0, goblin.currentLevel);
		player.AddTreasure(1, Player.Treasure.Gold);
		Assert.True(row.confirmButton.interactable);
		Assert.Equal("고용", row.incrementText.text);
		World.Tap(row);
		// Paying exactly the price leaves 0 gold, and the button label changes from hire to
		// level-up.
		Assert.Equal((1L, 0d), (goblin.currentLevel, (double)player.gold));
		Assert.Equal("LEVEL UP", row.incrementText.text);
		Assert.Equal(1, goblin.GetBuildLimitCount());

		var slime = Row<MonsterListItem>(list, MonsterBase.GetMonsterBase("2"));
		// Even plenty of gold leaves the second monster locked, so gold alone does not unlock it.
		player.AddTreasure(1e9, Player.Treasure.Gold);
		Assert.Equal("잠금해제", slime.incrementText.text);
		Assert.False(slime.confirmButton.interactable);

		MonsterBase devil = MonsterBase.GetMonsterBase(MonsterBase.DevilId);
		World.Tap(Row<MonsterListItem>(World.OpenTab<DevilList>(0), devil));
		// Levelling the devil also updates the Devil quest value, and both end at 2.
		Assert.Equal((2L, 2L), (devil.currentLevel, player.GetQuestValue(QuestBase.KeyName.Devil)));
	}

	[Fact]
	public void BuildFloorRowStacksANewFloorBelowTheDevil()
	{
		World.ToTower();
		Player player = World.Player;
		DevilList list = World.OpenTab<DevilList>(0);
		UpgradeBase buildFloor = UpgradeBase.GetUpgradeBase("BuildFloor");
		var row = Row<UpgradeListItem>(list, buildFloor);
		Assert.False(row.confirmButton.interactable);
		// Exactly the price again, so gold returns to 0 after the purchase.
		player.AddTreasure(buildFloor.GetLvUpPrice(), Player.Treasure.Gold);
		World.Tap(row);
		Assert.Equal((0d, 1, 3), ((double)player.gold, buildFloor.currentLevel, player.GetTopFloor()));
		Assert.Equal(Floor.Type.Normal, player.GetFloor(2).type);
		// The new floor 2 gets three build buttons, each at a different x.
		Assert.Equal(3, player.GetUnits<Structure>(2).Where(s => s.type == StructureBase.Type.BuildButton).Select(s => s.x).Distinct().Count());
		// The devil's floor is pushed up to stay on top.
		Assert.Equal(3, player.GetUnits<Devil>().Single().floor);
		Assert.Equal(1, player.stackedFloorCount);
	}

	[Fact]
	public void ResearchRowStartsResearchThatUnlocksStructures()
	{
		World.ToTower();
		Player player = World.Player;
		TapBuildButton(BuildButton(1), 0.5f);
		var fountain = Row<StructureSelectionListItem>(Bottom.structureSelectionList, StructureBase.GetStructureBase("Fountain"));
		Assert.False(fountain.confirmButton.interactable);
		DevilList list = World.OpenTab<DevilList>(0);
		UpgradeBase research = UpgradeBase.GetUpgradeBase("ResearchSpecial");
		var row = Row<ProgressUpgradeListItem>(list, research);
		player.AddTreasure(research.GetLvUpPrice(), Player.Treasure.Gold);
		World.Tap(row);
		Assert.Equal(0d, (double)player.gold);
		// While research runs, its row cannot be bought again.
		Assert.True(research.IsLevelUpInProgress());
		Assert.False(row.confirmButton.interactable);
		Bottom.CloseBackBoard();
		Bottom.CloseFrontBoard();
		// Treats GetCustomValue(-1) as the research time in seconds, plus one second of margin.
		EngineHost.Run((float)research.GetCustomValue(-1) + 1);
		Assert.Equal(1, research.currentLevel);
		// Reopening the structure list refreshes the fountain row obtained earlier, which is still
		// the same object.
		TapBuildButton(BuildButton(1), 0.5f);
		Assert.True(fountain.confirmButton.interactable);
		Assert.Equal("설치가능\n0/1", fountain.simpleText.text);
	}

	[Fact]
	public void HeroBookUnlocksByTopHonorOrPurchaseAndOpensTheHeroInfo()
	{
		World.ToTower();
		Bottom.ShowSettingsPanel();
		Bottom.ShowHerosBookPanel();
		var items = Bottom.herosBookPanel.content.Cast<Transform>().Select(t => t.GetComponent<BookHeroItem>()).ToList();
		// Entries 1 to 3 stay hidden behind their honor requirement, and the last is a purchase.
		Assert.Equal(new[] { "견습 기사", "명성 20\n달성", "명성 50\n달성", "명성 100\n달성", "프리미엄" }, items.Select(i => i.name.text));
		Assert.Equal(Color.black, items[1].heroBodyImage.color);
		items[1].touchedInfoButton();
		// A locked entry's info button must not show a hero.
		Assert.False(Bottom.characterInfoPanel.creature is Hero);
		World.Player.AddHonorExp(1e6);
		Assert.Equal(new[] { "견습 기사", "마법사", "사냥꾼", "성기사", "프리미엄" }, items.Select(i => i.name.text));
		items[1].touchedInfoButton();
		Assert.Equal("2", ((Hero)Bottom.characterInfoPanel.creature).heroId);
		// Buying this upgrade unlocks the premium entry, which shows its name after the book is
		// reopened.
		UpgradeBase.GetUpgradeBase("HeroKarta").LevelUp();
		Bottom.CloseFrontBoard();
		// Closing the front board goes back to the settings panel the book was opened from.
		Assert.Equal((true, false), (Bottom.settingsPanel.gameObject.activeSelf, Bottom.herosBookPanel.gameObject.activeSelf));
		Bottom.ShowHerosBookPanel();
		Assert.Equal("카르타", items[4].name.text);
	}

	[Fact]
	public void StoryPanelDimsLockedEpisodesAndPlaysTheChosenCartoon()
	{
		World.ToTower();
		Bottom.ShowStoryPanel();
		List<Episode> episodes = Bottom.storyPanel.episodes;
		Assert.False(episodes[0].dimTransform.gameObject.activeSelf);
		Assert.True(episodes[1].dimTransform.gameObject.activeSelf);
		Assert.Equal("명성 100\n달성", episodes[1].dimText.text);
		WithArt(() =>
		{
			episodes[1].TouchedViewButton();
			var viewer = UnityEngine.Object.FindObjectOfType<CartoonViewer>();
			// The viewer holds the two supplied images, starts at the first and pauses the game
			// with timeScale 0.
			Assert.Equal((2, 0, 0f), (viewer.cartoonSprites.Count, viewer.currentCartoonIndex, Time.timeScale));
			viewer.NextCartoon();
			// The second call goes past the last image. The viewer is gone one frame later, and
			// time runs again.
			viewer.NextCartoon();
			EngineHost.Step();
			Assert.Null(UnityEngine.Object.FindObjectOfType<CartoonViewer>());
			Assert.Equal(1f, Time.timeScale);
		}, "Cartoon/cartoon_WallRemodeling1", "Cartoon/cartoon_WallRemodeling2");
	}

	[Fact]
	public void FirstHeroLoopShowsTheTutorialWhichHoldsTheGameUntilRead()
	{
		// The tutorial opens during start-up, so its art must exist before ToTower.
		WithArt(() =>
		{
			World.ToTower();
			var viewer = UnityEngine.Object.FindObjectOfType<TutorialViewer>();
			Assert.Equal(0f, Time.timeScale);
			Assert.True(ObscuredPrefs.GetBool("Tutorial"));
			EngineHost.Run(10);
			// Ten seconds pass while the game is paused, and no hero arrives.
			Assert.Empty(World.Player.GetUnits<Hero>());
			viewer.NextCartoon();
			EngineHost.Run(7);
			Assert.Null(UnityEngine.Object.FindObjectOfType<TutorialViewer>());
			Assert.NotEmpty(World.Player.GetUnits<Hero>());
		}, "Tutorial/tutorial1");
	}

	[Fact]
	public void TutorialScenarioPlaysItsLinesAndIsRecordedAsDone()
	{
		World.ToTower();
		var go = new GameObject("Scenario");
		// The object stays inactive until the tag and lines are set, because Unity runs a
		// component's start-up only when its object becomes active.
		go.SetActive(false);
		var scenario = go.AddComponent<TutorialScenario>();
		scenario.tutorialTag = "TutorialFirstBuild";
		scenario.lines = new List<TutorialManager.Line> { new TutorialManager.Line { script = "마왕님, 몬스터를 배치하세요." } };
		go.SetActive(true);
		EngineHost.Run(0.5f);
		TutorialManager manager = TutorialManager.Instance;
		Assert.True(manager.isTutorialMode);
		// The first click shows the line. The second one, below, ends the scenario.
		manager.OnClickMessageBox();
		EngineHost.Step();
		Assert.Equal("마왕님, 몬스터를 배치하세요.", manager.boy.GetComponentInChildren<Text>().text);
		manager.OnClickMessageBox();
		// The ending sets the tag to 1 in PlayerPrefs, deactivates the scenario object and leaves
		// tutorial mode.
		Assert.Equal((1, false, false), (PlayerPrefs.GetInt("TutorialFirstBuild"), go.activeSelf, manager.isTutorialMode));
	}

	[Fact]
	public void SettingsMuteAndAlarmAreKeptAndAppliedAtTheNextStartAndSaveReports()
	{
		World.ToTower();
		int changed = 0;
		Action count = () => changed++;
		GameManager.ChangedSettingsEvent += count;
		try
		{
			Bottom.ShowSettingsPanel();
			SettingsPanel settings = Bottom.settingsPanel;
			settings.musicButton.onClick.Invoke();
			settings.alarmButton.onClick.Invoke();
			Assert.Equal(("배경음 꺼짐", "푸시알림 꺼짐", 2), (ButtonText(settings.musicButton).text, ButtonText(settings.alarmButton).text, changed));
		}
		finally { GameManager.ChangedSettingsEvent -= count; }
		// Relaunches on the same storage, so the saved settings must be applied at start-up.
		World.Restart();
		AudioSource[] sources = PrefabSingleton<ResourceManager>.Instance.gameObject.GetComponents<AudioSource>();
		// After the music button was turned off, the second AudioSource is muted and the first is
		// not.
		Assert.Equal((false, true), (sources[0].mute, sources[1].mute));
		Assert.Equal(0, (int)Singleton<AccountManager>.Instance.account.notificationOn);
		Bottom.ShowSettingsPanel();
		Bottom.settingsPanel.saveButton.onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => MsgBox("저장이 완료되었습니다") != null, 10));
	}

	[Fact]
	public void SettingsSaveWithoutTheServerSaysSo()
	{
		World.ToTower();
		World.Server.Dispose();
		Bottom.ShowSettingsPanel();
		Bottom.settingsPanel.saveButton.onClick.Invoke();
		// Without the server the save ends in the connection-failure box, given up to 30 seconds.
		Assert.True(EngineHost.RunUntil(() => MsgBox("서버에 접속할 수 없습니다. 네트웍 연결을 확인해 주세요.") != null, 30));
	}

	[Fact]
	public void BackKeyClosesTheTopPopupElseAsksToQuitAndQuittingSaves()
	{
		World.ToTower();
		string saveKey = "SaveData" + Singleton<AccountManager>.Instance.account.id;
		const string quit = "게임을 종료하시겠습니까?\n", reward = "다이아몬드 300개가 배달되었습니다.";
		// The daily login reward box must appear before the back-key checks start.
		Assert.True(EngineHost.RunUntil(() => MsgBox(reward) != null, 20), "no login reward");
		bool? answer = null;
		OsMsgBox.ShowOkCancel("?", "", isOk => answer = isOk);
		PressEscape();
		// Escape answers the topmost box with cancel and leaves the reward box beneath it open.
		Assert.Equal((false, true), (answer, MsgBox(reward) != null));
		PressEscape();
		Assert.Equal((null, 300d), (MsgBox(reward), (double)World.Player.diamond));
		Bottom.ShowSettingsPanel();
		PressEscape();
		Assert.False(Bottom.frontBoard.gameObject.activeSelf);
		PressEscape();
		// A single Escape with nothing open brings up the quit prompt, as below, so these two open
		// it and then dismiss it.
		PressEscape();
		Assert.Null(MsgBox(quit));
		// Dismissing the prompt saves nothing, so pauseTime is still 0.
		Assert.Equal(0, DataManager.LoadData<Player>(saveKey).pauseTime);
		PressEscape();
		MsgBox(quit).okButton.onClick.Invoke();
		EngineHost.Step();
		Assert.True(EngineHost.QuitRequested);
		// Confirming the quit saves the player with a pause time.
		Assert.NotEqual(0, DataManager.LoadData<Player>(saveKey).pauseTime);
	}

	[Fact]
	public void BackKeyIsIgnoredWhenTheTopPopupCannotTakeIt()
	{
		EconomyWorld.Tower();
		Bottom.ShowSettingsPanel();
		// An object tagged PopupStack but with no popup component on it blocks the back key.
		var plain = new GameObject("PlainPopup") { tag = "PopupStack" };
		PressEscape();
		Assert.True(Bottom.frontBoard.gameObject.activeSelf);
		Assert.Null(MsgBox("게임을 종료하시겠습니까?\n"));
	}

	[Fact]
	public void MonsterBuildLimitGrowsWithTheSquareRootOfItsLevelAndLocksItsRow()
	{
		World.ToTower();
		MonsterBase goblin = MonsterBase.GetMonsterBase("1");
		// The limit is the rounded-down square root of the level: 3 gives 1, 4 gives 2, 8 gives 2,
		// 9 gives 3.
		Assert.Equal(new[] { 0, 1, 1, 2, 2, 3 }, new long[] { 0, 1, 3, 4, 8, 9 }.Select(level => goblin.GetBuildLimitCount(level)));
		World.Player.AddMonsterLevel("1", 4);
		for (int i = 0; i < 2; i++) UnitSprite.InstantiateSprite<MonsterSprite>("Prefabs/Monster", new Monster("1", 1, i, false));
		TapBuildButton(BuildButton(1), -0.5f);
		var row = Row<MonsterSelectionListItem>(Bottom.monsterSelectionList, goblin);
		// Level 4 allows two monsters, and both are already placed, so the row is full and
		// disabled.
		Assert.Equal(("배치완료\n2/2", false), (row.simpleText.text, row.confirmButton.interactable));
		// A monster that is not unlocked has its row hidden in the selection list.
		Assert.False(Row<MonsterSelectionListItem>(Bottom.monsterSelectionList, MonsterBase.GetMonsterBase("2")).gameObject.activeSelf);
	}

	[Fact]
	public void StructureBuildLimitFollowsTheResearchLevelOfItsType()
	{
		World.ToTower();
		StructureBase restaurant = StructureBase.GetStructureBase("Restaurant"), fountain = StructureBase.GetStructureBase("Fountain");
		// Restaurant points: research levels 0 to 4 give 1, 1, 2, 2, 3. Fountain points: levels 0,
		// 1, 5, 6 give 0, 1, 1, 2.
		Assert.Equal(new[] { 1, 1, 2, 2, 3 }, new[] { 0, 1, 2, 3, 4 }.Select(level => restaurant.GetBuildLimitCount(level)));
		Assert.Equal(new[] { 0, 1, 1, 2 }, new[] { 0, 1, 5, 6 }.Select(level => fountain.GetBuildLimitCount(level)));
		// Food research level 2 gives Restaurant a limit of 2, and the two placed below fill it.
		World.Player.upgradeLevels["ResearchFood"] = 2;
		for (int i = 0; i < 2; i++) StructureSprite.InstantiateSprite(new Structure("Restaurant", 1, i));
		TapBuildButton(BuildButton(1), 0.5f);
		var row = Row<StructureSelectionListItem>(Bottom.structureSelectionList, restaurant);
		Assert.Equal(("설치완료\n2/2", false), (row.simpleText.text, row.confirmButton.interactable));
		Assert.Contains("특수 시설 연구 LV.1부터 배치가능", Row<StructureSelectionListItem>(Bottom.structureSelectionList, fountain).descriptionText.text);
	}

	[Fact]
	public void NewFloorsGoBelowTheDevilFloorAndKeepTheFloorsInOrder()
	{
		World.ToTower();
		Player player = World.Player;
		Devil devil = player.GetUnits<Devil>().Single();
		// Each insert goes just below the devil's floor, and the following floors are renumbered
		// upward.
		Floor first = player.InsertNewFloor(2), second = player.InsertNewFloor(3);
		Assert.Equal((2, 3), (first.floor, second.floor));
		Assert.Equal(new[] { 0, 1, 2, 3, 4 }, player.units.OfType<Floor>().Select(f => f.floor));
		Assert.Equal("Lobby Normal Normal Normal Devil", string.Join(" ", player.units.OfType<Floor>().Select(f => f.type)));
		Assert.Equal((4, 4), (devil.floor, player.GetTopFloor()));
		// Floor 1 keeps its three structures through both inserts.
		Assert.Equal(3, player.GetUnits<Structure>(1).Count);
	}

	[Fact]
	public void ResearchTakesItsDurationShortenedByResearchSpeedUpAndStopsAtMax()
	{
		World.ToTower();
		Player player = World.Player;
		player.upgradeLevels["ResearchSpeedUp"] = 10;
		UpgradeBase research = UpgradeBase.GetUpgradeBase("ResearchFood");
		player.AddTreasure(research.GetLvUpPrice(), Player.Treasure.Gold);
		research.StartLevelUpProgress();
		// With speed-up level 10, the research is still running after 29 seconds and done by 31.
		EngineHost.Run(29);
		Assert.Equal(0, research.currentLevel);
		Assert.True(research.IsLevelUpInProgress());
		EngineHost.Run(2);
		Assert.Equal(1, research.currentLevel);
		Assert.False(research.IsLevelUpInProgress());
		player.upgradeLevels["ResearchRest"] = research.maxLevel;
		var row = Row<ProgressUpgradeListItem>(World.OpenTab<DevilList>(0), UpgradeBase.GetUpgradeBase("ResearchRest"));
		// At max level the row shows MAX and cannot be bought.
		Assert.Equal(("MAX", false), (row.simpleText.text, row.confirmButton.interactable));
	}
}
