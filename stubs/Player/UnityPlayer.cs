// Stand-in for the Unity player: loads the game assembly, builds each scene's root objects as placeholders with what
// the scene and prefab files would hold of them, loads scene 0 and runs the frame loop until Application.Quit or the
// number of seconds given on the command line.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class UnityPlayer
{
	// The scenes in build order (GameManager: CompanyScene 0, IntroScene 1, TowerScene 2) and the component of each root.
	public static readonly string[][] Scenes =
	{
		new[] { "CompanyScene", "CompanyScene" },
		new[] { "IntroScene", "IntroScene" },
		new[] { "TowerScene", "TowerCanvas", "DataManager", "WorldManager", "TowerScroll", "TopPanel", "BottomPanel", "TutorialManager" },
	};

	public static void RegisterScenes(Assembly game)
	{
		foreach (var scene in Scenes)
		{
			var roots = scene.Skip(1).Select(name => game.GetType(name) ?? game.GetType("Datas." + name)).ToArray();
			EngineHost.RegisterScene(scene[0], () =>
			{
				EngineHost.CreatePlaceholder("Main Camera").AddComponent<Camera>().orthographic = true;
				EngineHost.CreatePlaceholder("EventSystem").AddComponent<EventSystem>();
				// As in Unity, the whole scene is in place before the first Awake.
				var components = roots.Select(type =>
				{
					var root = EngineHost.CreatePlaceholder(type.Name);
					root.SetActive(false);
					return AddComponent(root, type);
				}).ToList();
				if (scene[0] == "TowerScene")
				{
					BuildTowerScene(components);
				}
				components.ForEach(root => EngineHost.ActivateSceneRoot(root.gameObject));
			});
		}
		EngineHost.RegisterPrefab("Prefabs/UI/OsMsgBox", BuildMsgBox);
		// The tags the collision handlers read, by the component each one then takes (HeroSprite, MonsterSprite, the pets).
		EngineHost.RegisterPrefab("Prefabs/Hero", go => go.tag = "Hero");
		EngineHost.RegisterPrefab("Prefabs/Monster", go => go.tag = "Monster");
		EngineHost.RegisterPrefab("Prefabs/Floor", go => go.tag = "Floor");
		EngineHost.RegisterPrefab("Prefabs/Structure/", go => go.tag = "Structure");
		EngineHost.RegisterPrefab("Lightning", go => go.tag = "Lightning");
		EngineHost.RegisterPrefab("IceSmoke", go => go.tag = "IceSmoke");
	}

	// What the tower scene's file holds and a placeholder can't know.
	static void BuildTowerScene(List<Component> roots)
	{
		BottomPanel bottom = roots.OfType<BottomPanel>().Single();
		// Each tab panel carries its list, by BottomPanel.MenuIndex, and waits closed on the back board.
		var lists = new[] { typeof(DevilList), typeof(MonsterList), typeof(QuestList), typeof(TreasureBoxList), typeof(ItemList), typeof(StoreList) };
		for (int i = 0; i < lists.Length; i++)
		{
			Close(bottom.tabPanels[i].transform, bottom.backBoard);
			AddComponent(bottom.tabPanels[i], lists[i]);
		}
		// The Item tab: a menu button and a scroll content per ItemList.MenuIndex, each content inside its own scroll view.
		ItemList items = bottom.tabPanels[(int)BottomPanel.MenuIndex.Item].GetComponent<ItemList>();
		items.menuButtons = items.menuButtons.Take(2).ToList();
		items.scrollContents = Enum.GetNames(typeof(ItemList.MenuIndex)).Select(name => items.transform.Find(name + "ScrollView/Content")).ToList();
		// The selection lists, settings and hero book wait closed on the front board, the pop-ups on the front-over board.
		foreach (Component panel in new Component[] { bottom.structureSelectionList, bottom.monsterSelectionList, bottom.settingsPanel, bottom.herosBookPanel })
		{
			Close(panel.transform, bottom.frontBoard);
		}
		foreach (Component panel in new Component[] { bottom.characterInfoPanel, bottom.rebirthInfoPanel, bottom.couponPanel, bottom.storyPanel, bottom.attendancePanel, bottom.beginnerPackPanel, bottom.premiumPackPanel })
		{
			Close(panel.transform, bottom.frontOverBoard);
		}
		// The three boards start closed; the back key presses each one's close button.
		CloseButton(bottom.backBoard, bottom.CloseBackBoard);
		CloseButton(bottom.frontBoard, bottom.CloseFrontBoard);
		CloseButton(bottom.frontOverBoard, bottom.CloseFrontOverBoard);
		// Ten attendance days.
		AttendancePanel attendance = bottom.attendancePanel;
		attendance.days = Enumerable.Range(0, 10).Select(i => attendance.transform.Find("days" + i).GetComponent<Day>()).ToList();
		// The buff panel sits under the top panel.
		roots.OfType<TopPanel>().Single().transform.Find("BuffPanel").GetComponent<BuffPanel>();
		// The monster popup's title is the Text of its remove button.
		MonsterPopupUI popup = roots.OfType<TowerCanvas>().Single().monsterPopupUI;
		popup.buttonTitle = popup.transform.Find("Back/Button/Text").GetComponent<Text>();
		// The tower's own devil, floors and gate carry the tags of their prefabs (the gate by its name, HeroSprite); the devil's smoke collider is PoisonSmoke.
		WorldManager world = roots.OfType<WorldManager>().Single();
		world.devilSprite.tag = "Monster";
		world.floor0.tag = world.floorDevil.tag = "Floor";
		world.towerGateSprite.tag = "Structure";
		world.towerGateSprite.name = "TowerGate";
		world.devilSprite.poisonSmoke.boxCollider2D.tag = "PoisonSmoke";
	}

	static Component AddComponent(GameObject go, Type type)
	{
		return (Component)typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(type).Invoke(go, null);
	}

	static void Close(Transform panel, Transform board)
	{
		panel.SetParent(board, false);
		panel.gameObject.SetActive(false);
	}

	static void CloseButton(RectTransform board, UnityAction close)
	{
		GameObject button = board.Find("CloseButton").gameObject;
		button.tag = "PopupStack";
		button.GetComponent<Button>().onClick.AddListener(close);
		button.AddComponent<BackButton>();
		board.gameObject.SetActive(false);
	}

	// The message box prefab: on the PopupStack tag, its button transforms are the buttons' own.
	static void BuildMsgBox(GameObject box)
	{
		box.tag = "PopupStack";
		OsMsgBox msgBox = box.GetComponent<OsMsgBox>();
		msgBox.okButtonTransform = (RectTransform)msgBox.okButton.transform;
		msgBox.cancelButtonTransfrom = (RectTransform)msgBox.cancelButton.transform;
	}

	public static int Main(string[] args)
	{
		double seconds = args.Length > 0 ? double.Parse(args[0], CultureInfo.InvariantCulture) : double.PositiveInfinity;
		RegisterScenes(Assembly.Load("Game"));
		EngineHost.LoadScene(Scenes[0][0]);
		var clock = Stopwatch.StartNew();
		while (!EngineHost.QuitRequested && clock.Elapsed.TotalSeconds < seconds)
		{
			var frameStart = clock.Elapsed.TotalSeconds;
			EngineHost.Step();
			var frameLength = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
			var rest = frameStart + frameLength - clock.Elapsed.TotalSeconds;
			if (rest > 0)
			{
				Thread.Sleep(TimeSpan.FromSeconds(rest));
			}
		}
		return 0;
	}
}
