/*
 * Builds the item shop list at startup by walking every UpgradeBase whose menu type is Item and
 * creating a row for each recognized key name, under the scroll content of the Normal or Premium
 * tab. Each row gets two callbacks through Init: one that redraws its text, sprite and button from
 * the data object stored as the row's key, and one run when its confirm button is touched. Rows
 * are kept by key name so related rows, such as the devil set and its parts, can refresh one
 * another. TouchedMenu shows one tab and refreshes every row, and OnEnable reapplies the last
 * selected tab.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using System;

public class ItemList : MonoBehaviour {

	/// <summary>
	/// Paired by index with scrollContents; TouchedMenu loops over scrollContents.Count and indexes
	/// this list too, so it needs at least as many entries.
	/// </summary>
	public List<Button> 		menuButtons 	= new List<Button>(); //0: Basic 1: Premium 
	/// <summary>
	/// Indexed by casting a MenuIndex to int, so the order here must match the enum order.
	/// </summary>
	public List<Transform> 	scrollContents 	= new List<Transform>(); //0: Basic 1: Premium 
	/// <summary>
	/// Keyed by UpgradeBase.keyName; assigning the same key again replaces the earlier row, and the
	/// devil rows look each other up here by fixed names.
	/// </summary>
	private Dictionary<string, ListItem>	items			= new Dictionary<string, ListItem>();
	public enum MenuIndex {
		Normal,
		Premium
	}
	/// <summary>
	/// Starts at the enum default, Normal, so the first OnEnable shows the Normal tab.
	/// </summary>
	private MenuIndex selectedMenuIndex;

	/// <summary>
	/// Runs before the first OnEnable, so every row exists before TouchedMenu first refreshes the
	/// dictionary.
	/// </summary>
	void Awake() {
		foreach(Datas.UpgradeBase upgradeBase in Datas.UpgradeBase.upgradeBases.Values) {
			if(upgradeBase.menuType == Datas.UpgradeBase.MenuType.Item) {
				// This row sits under scrollContents[0], the Normal tab, and is not built through
				// AddUpgradeListItem.
				if(upgradeBase.keyName == "RewardGold") {
					ProgressUpgradeListItem progressUpgradeListItem = ListItem.Instance<ProgressUpgradeListItem>(scrollContents[0]);
					progressUpgradeListItem.Init(upgradeBase, (listItem) => {
							Datas.UpgradeBase data = (Datas.UpgradeBase)listItem.key;
							((ProgressUpgradeListItem)listItem).SetProgressDescription(data.name, data.description.Replace("[v]", data.GetValue((int)SceneSingleton<Datas.DataManager>.Instance.player.honor).ToExtensionCurrencyString()), string.Empty);
							listItem.SetSimpleButtonLayout("광고보기");
						}, (listItem) => {
							Datas.UpgradeBase myUpgradeBase = (Datas.UpgradeBase)listItem.key;
							VideoAdsMediation.Instance.Play((isCompleted) => {
								if(isCompleted) {
									// The amount is recomputed from the current honor when the ad
									// finishes, not taken from the text shown earlier.
									double gold = myUpgradeBase.GetValue((int)SceneSingleton<Datas.DataManager>.Instance.player.honor);
									// The gold is added inside the message box callback, whatever
									// isOk value it receives.
									OsMsgBox.Show(gold.ToExtensionCurrencyString()+"골드가 지급되었습니다", string.Empty,
											(isOk) => SceneSingleton<Datas.DataManager>.Instance.player.AddTreasure(gold.ToExtensionCurrency(), Datas.Player.Treasure.Gold),
											"확인", null);

									// The analytics value is the gold amount cast to long,
									// dropping any fraction.
									SA_Singleton<AndroidGoogleAnalytics>.instance.SendEvent("Reward", "Video", "Gold", (long)gold);
								} else {
									OsMsgBox.Show("동영상 준비 중입니다. 잠시 후 다시 시도해 주세요","알림",null,"확인",null);
								}
							});
						});
					items[upgradeBase.keyName] = progressUpgradeListItem;
				} else if(upgradeBase.keyName == "RewardReputation") {
					ProgressUpgradeListItem progressUpgradeListItem = ListItem.Instance<ProgressUpgradeListItem>(scrollContents[0]);
					// 프리미엄 유저의 경우 레이아웃이 다름
					if(Singleton<GameManager>.Instance.buildInfo.isPaid) {
						// This edits the shared UpgradeBase description in place, so every later
						// reader of this data object sees the shortened text.
						upgradeBase.description = upgradeBase.description.Replace("광고보고 ", string.Empty);
						progressUpgradeListItem.Init(upgradeBase, (listItem) => {
								Datas.UpgradeBase data = (Datas.UpgradeBase)listItem.key;
								((ProgressUpgradeListItem)listItem).SetProgressDescription(data.name, data.GetDescription(-1), string.Empty);
							}, (listItem) => {
								Datas.UpgradeBase data = (Datas.UpgradeBase)listItem.key;
								// The value is scaled by 60 before use; for example a value of 5
								// passes 300 to RunReputationTime.
								SceneSingleton<Datas.DataManager>.Instance.player.RunReputationTime(data.GetValue(-1)*60);
								SA_Singleton<AndroidGoogleAnalytics>.instance.SendEvent("Reward", "Premium", "ReputationTime");
							});
						// Paid builds use a separate sprite looked up with the "_Paid" suffix and
						// level -1.
						progressUpgradeListItem.backHeadImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetUpgradeSprite(upgradeBase.keyName+"_Paid", -1);
						progressUpgradeListItem.SetSimpleButtonLayout("사용하기");
					} else {
						progressUpgradeListItem.Init(upgradeBase, (listItem) => {
								Datas.UpgradeBase data = (Datas.UpgradeBase)listItem.key;
								((ProgressUpgradeListItem)listItem).SetProgressDescription(data.name, data.GetDescription(-1), string.Empty);
						}, (listItem) => {
								Datas.UpgradeBase myUpgradeBase = (Datas.UpgradeBase)listItem.key;
								// The same paid check is repeated at touch time, so the reward
								// skips the ad whenever the build reports paid.
								if(Singleton<GameManager>.Instance.buildInfo.isPaid) {
										SceneSingleton<Datas.DataManager>.Instance.player.RunReputationTime(myUpgradeBase.GetValue(-1)*60);
										SA_Singleton<AndroidGoogleAnalytics>.instance.SendEvent("Reward", "Premium", "ReputationTime");
								} else {
									VideoAdsMediation.Instance.Play((isCompleted) => {
											if(isCompleted) {
												SceneSingleton<Datas.DataManager>.Instance.player.RunReputationTime(myUpgradeBase.GetValue(-1)*60);
												SA_Singleton<AndroidGoogleAnalytics>.instance.SendEvent("Reward", "Video", "ReputationTime");
											} else {
												OsMsgBox.Show("동영상 준비 중입니다. 잠시 후 다시 시도해 주세요","알림",null,"확인",null);
											}
									});
								}
							});
						progressUpgradeListItem.SetSimpleButtonLayout("광고보기");
					}
					items[upgradeBase.keyName] = progressUpgradeListItem;
				} else if(upgradeBase.keyName == "BuyGold") {
					// The two-argument overload only creates and registers the row, so this branch
					// calls Init itself with its own layout and confirm logic.
					UpgradeListItem upgradeListItem 	= AddUpgradeListItem(upgradeBase, MenuIndex.Premium);
					upgradeListItem.Init(upgradeBase, (listItem) => {
							Datas.UpgradeBase data = (Datas.UpgradeBase)listItem.key;
							listItem.SetYellowDescription(data.name, data.description, data.GetValue((int)SceneSingleton<Datas.DataManager>.Instance.player.honor).ToExtensionCurrencyString()+"골드 획득");
							listItem.SetPriceButtonLayout("즉시 구매", data.GetLvUpPrice(-1), Datas.Player.Treasure.Gold);
					}, (listItem) => {
							Datas.UpgradeBase data = (Datas.UpgradeBase)listItem.key;
							double gold = data.GetValue((int)SceneSingleton<Datas.DataManager>.Instance.player.honor);
							OsMsgBox.Show(gold.ToExtensionCurrencyString()+"골드가 지급되었습니다", string.Empty,
								(isOk) => SceneSingleton<Datas.DataManager>.Instance.player.AddTreasure(gold.ToExtensionCurrency(), Datas.Player.Treasure.Gold),
								"확인", null);
					});
				} else if(upgradeBase.keyName == "ReputationBuff" || upgradeBase.keyName == "KeyBuff" || upgradeBase.keyName == "HonorBuff" || upgradeBase.keyName == "BuffSet") {
					// These buffs pass isLevel false, so their name carries no level and the
					// button title stays the default.
					AddUpgradeListItem(upgradeBase, MenuIndex.Premium, (listItem) => {
					}, false);
				} else if(upgradeBase.keyName == "WallRemodeling") {
					AddUpgradeListItem(upgradeBase, MenuIndex.Normal, (listItem) => {
					}, true, "층");
				} else if(upgradeBase.keyName == "DevilPet") {
					AddUpgradeListItem(upgradeBase, MenuIndex.Normal, (listItem) => {
					}, true, "개");
				} else if(upgradeBase.keyName == "Statue") {
					// A null confirm handler is handed straight to Init for this row and the next.
					AddUpgradeListItem(upgradeBase, MenuIndex.Normal, null, true);
				} else if(upgradeBase.keyName == "PictureFrame") {
					AddUpgradeListItem(upgradeBase, MenuIndex.Normal, null, true);
				} else if(upgradeBase.keyName == "IcePet") {
					AddUpgradeListItem(upgradeBase, MenuIndex.Normal, (listItem) => {
					}, true, "초");
				} else if(upgradeBase.keyName == "DevilHead") {
					AddUpgradeListItem(upgradeBase, MenuIndex.Normal, (listItem) => {
							// Touching the head refreshes the set row's button; the lookup throws
							// if no DevilSet row was created.
							items["DevilSet"].UpdateConfirmButtonState();
					}, true);
				} else if(upgradeBase.keyName == "DevilBody") {
					UpgradeListItem upgradeListItem 	= AddUpgradeListItem(upgradeBase, MenuIndex.Normal);
					upgradeListItem.Init(upgradeBase, (listItem) => {
							Datas.UpgradeBase data = (Datas.UpgradeBase)listItem.key;
							string title = "즉시 구매";
							string name = data.name;
							name += " Lv."+data.currentLevel;
							// Level 0 keeps the default purchase title; from level 1 the title
							// shows the next bonuses instead.
							if(data.currentLevel > 0) {
								title = "독구름 +"+data.GetNextValueBonus(1)+"회"+"\n"+"HP +"+data.GetNextCustomValueBonusPercent(1)+"%";
							}
							listItem.SetYellowDescription(name, data.GetDescription(data.currentLevel == 0 ? 1 : data.currentLevel), data.GetSubDescription(data.currentLevel == 0 ? 1 : data.currentLevel));
							int lv = data.currentLevel+1;
							if(data.isMaxLevel()) {
								lv = data.maxLevel;
							}
							listItem.backHeadImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetUpgradeSprite(data.keyName, lv);
							listItem.SetPriceButtonLayout(title, data.GetLvUpPrice(-1), Datas.Player.Treasure.Gold);
					}, (listItem) => {
							items["DevilSet"].UpdateConfirmButtonState();
					});
					// Registered so the set row can reach this part through the dictionary.
					items[upgradeBase.keyName] = upgradeListItem;
				} else if(upgradeBase.keyName == "DevilSet") {
					UpgradeListItem upgradeListItem 	= AddUpgradeListItem(upgradeBase, MenuIndex.Normal, (listItem) => {
							((UpgradeListItem)items["DevilHead"]).DirectConfirm(true);
							((UpgradeListItem)items["DevilBody"]).DirectConfirm(true);
					}, false
					);
					// Disables the set's confirm button once either part is at max level; it never
					// turns the button back on itself.
					upgradeListItem.UpdateConfirmButtonStateEvent = (listItem) => {
							if(Datas.UpgradeBase.GetUpgradeBase("DevilHead",false).isMaxLevel() || Datas.UpgradeBase.GetUpgradeBase("DevilBody",false).isMaxLevel()) {
								listItem.SetConfirmButtonInteractable(false);
							}
					};
				} else if(upgradeBase.keyName == "PremiumRemodeling") {
					UpgradeListItem upgradeListItem 	= AddUpgradeListItem(upgradeBase, MenuIndex.Premium, (myListItem) => {
					}, true, "층");
						upgradeListItem.UpdateConfirmButtonStateEvent = (myListItem) => {
							Datas.UpgradeBase data = (Datas.UpgradeBase)myListItem.key;
							// Premium remodeling cannot pass the normal one; for example
							// WallRemodeling at 3 and this at 3 disables the button, while 4 and 3
							// leaves it unchanged.
							if(Datas.UpgradeBase.GetUpgradeBase("WallRemodeling",false).currentLevel <= data.currentLevel) {
								myListItem.SetConfirmButtonInteractable(false);
							}
						};
				} else if(upgradeBase.keyName == "HeroKarta") {
					UpgradeListItem upgradeListItem 	= AddUpgradeListItem(upgradeBase, MenuIndex.Premium, (listItem) => {
					}, true);
					upgradeListItem.SetActiveDetailButton(true);
					upgradeListItem.TouchedDetailButtonEvent = (listItem) => {
							// A temporary hero is built from HeroKartaId and the player's honor
							// only to fill the info panel.
							Datas.Hero hero = new Datas.Hero(Datas.HeroBase.HeroKartaId, (int)SceneSingleton<Datas.DataManager>.Instance.player.honor, false);
							SceneSingleton<BottomPanel>.Instance.ShowCharacterInfoPanel(hero);
					};
				} else if(upgradeBase.keyName == "DevilFlyPet") {
					UpgradeListItem upgradeListItem 	= AddUpgradeListItem(upgradeBase, MenuIndex.Premium);
					upgradeListItem.Init(upgradeBase, (listItem) => {
							Datas.UpgradeBase data = (Datas.UpgradeBase)listItem.key;
							string title = "즉시 구매";
							string name = data.name;
							name += " Lv."+data.currentLevel;
							if(data.currentLevel > 0) {
								title = "열쇠 +"+data.GetNextValueBonus(1)+"개"+"\n"+"골드 +"+data.GetNextCustomValueBonusPercent(1)+"%";
							}
							listItem.SetTwoYellowDescription(name, data.GetDescription(data.currentLevel == 0 ? 1 : data.currentLevel), data.GetSubDescription(data.currentLevel == 0 ? 1 : data.currentLevel));
							int lv = data.currentLevel+1;
							if(data.isMaxLevel()) {
								lv = data.maxLevel;
							}
							listItem.backHeadImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetUpgradeSprite(data.keyName, lv);
							listItem.SetPriceButtonLayout(title, data.GetLvUpPrice(-1), Datas.Player.Treasure.Gold);
					}, (listItem) => {
					});
					upgradeListItem.SetActiveDetailButton(true);
					upgradeListItem.TouchedDetailButtonEvent = (listItem) => {
							// Like the hero row, a throwaway Monster built from FlyPetId feeds the
							// info panel.
							Datas.Monster monster = new Datas.Monster(Datas.MonsterBase.FlyPetId, 0, 0f, true);
							SceneSingleton<BottomPanel>.Instance.ShowCharacterInfoPanel(monster);
					};
					items[upgradeBase.keyName] = upgradeListItem;
				}
			}
		}
	}

	/// <summary>
	/// Only creates the row under the chosen tab and registers it; the caller must still call Init.
	/// </summary>
	UpgradeListItem AddUpgradeListItem(Datas.UpgradeBase upgradeBase, MenuIndex menuIndex) {
		UpgradeListItem upgradeListItem 	= ListItem.Instance<UpgradeListItem>(scrollContents[(int)menuIndex]);
		items[upgradeBase.keyName] 	= upgradeListItem;
		return upgradeListItem;
	}

	/// <summary>
	/// Shared setup for most level rows: builds the standard redraw callback and passes the given
	/// confirm handler through to Init.
	/// </summary>
	UpgradeListItem AddUpgradeListItem(Datas.UpgradeBase upgradeBase, MenuIndex menuIndex, Action<ListItem> TouchedConfirmButtonEvent, bool isLevel, string buttonTitleSuffix = null) {
		UpgradeListItem upgradeListItem 	= AddUpgradeListItem(upgradeBase, menuIndex);
		upgradeListItem.Init(upgradeBase, (listItem) => {
				Datas.UpgradeBase data = (Datas.UpgradeBase)listItem.key;
				string name = data.name;
				string title = "즉시 구매";
				if(isLevel) {
					name += " Lv."+data.currentLevel;
				}
				if(isLevel && data.currentLevel > 0) {
					// Without a suffix the bonus is shown as a rounded percentage, so 0.153
					// becomes "+15%"; with a suffix it is printed raw, so 2 and the floor suffix
					// give "+2" plus that suffix.
					if(buttonTitleSuffix == null) {
						title = "+" + (Math.Round(data.GetNextValueBonus(1)*100,0))+"%";
					} else {
						title = "+" + data.GetNextValueBonus(1)+buttonTitleSuffix;
					}
				}
				// At level 0 the description previews level 1, so an unbought item still shows
				// what buying gives.
				listItem.SetYellowDescription(name, data.GetDescription(data.currentLevel == 0 ? 1 : data.currentLevel), data.GetSubDescription(data.currentLevel == 0 ? 1 : data.currentLevel));
				// The sprite shows the next level, capped at max; for example level 3 of 10 uses
				// sprite 4, and level 10 stays at 10.
				int lv = data.currentLevel+1;
				if(data.isMaxLevel()) {
					lv = data.maxLevel;
				}
				listItem.backHeadImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetUpgradeSprite(data.keyName, lv);
				listItem.SetPriceButtonLayout(title, data.GetLvUpPrice(-1), Datas.Player.Treasure.Gold);
		}, TouchedConfirmButtonEvent);

		items[upgradeBase.keyName] 	= upgradeListItem;
		return upgradeListItem;
	}


	public void TouchedMenu(MenuIndex index) {
		selectedMenuIndex = index;
		// The parent of each content transform is what gets shown or hidden, and the unselected
		// tab buttons are tinted clear.
		for(int i=0; i<scrollContents.Count; i++) {
			if(index == (MenuIndex)i) {
				scrollContents[i].parent.gameObject.SetActive(true);
				menuButtons[i].image.color = Color.white;

			} else {
				scrollContents[i].parent.gameObject.SetActive(false);
				menuButtons[i].image.color = Color.clear;
			}
		}
		// Every row is refreshed, including rows on the hidden tab, so prices and button states
		// match the current data after any tab switch.
		foreach(ListItem listItem in items.Values) {
			listItem.UpdateItemData();
			listItem.UpdateConfirmButtonState();
		}
	}

	/// <summary>
	/// Int overload for UI events; the value is cast without a range check, so it should be 0 or 1.
	/// </summary>
	public void TouchedMenu(int index) {
		TouchedMenu((MenuIndex)index);
	}
	void OnEnable() {
		// Reapplying the saved tab on each enable refreshes every row with whatever changed while
		// the list was hidden.
		TouchedMenu(selectedMenuIndex);
	}
	void OnDisable() {
	}
}
