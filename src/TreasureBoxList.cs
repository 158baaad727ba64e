/*
 * Builds the treasure-box menu from each upgrade whose menu type is TreasureBox and keeps every
 * row in a dictionary by key name. Most rows get a shared describe callback from
 * AddUpgradeListItem. Some keys also get a confirm callback that pushes the change elsewhere:
 * structure-related upgrades refresh every structure, and the rebirth bonus refreshes the Rebirth
 * row. The Rebirth row is built separately, and its confirm opens the rebirth info panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class TreasureBoxList : MonoBehaviour {

    private Transform scrollContent;
    private Dictionary<string, UpgradeListItem> items = new Dictionary<string, UpgradeListItem>();

    void Awake () {
        // All rows are parented under this child path, so it must exist.
        scrollContent = transform.FindChild("Mask/ScrollContent");
        
        foreach (var upgradeBase in Datas.UpgradeBase.upgradeBases.Values) {
            if (upgradeBase.menuType == Datas.UpgradeBase.MenuType.TreasureBox) {
                if (upgradeBase.keyName == "Rebirth") {
                    var upgradeListItem = ListItem.Instance<UpgradeListItem>(scrollContent);
                    upgradeListItem.Init(upgradeBase, delegate (ListItem listItem) {
                        var data = (listItem.key as Datas.UpgradeBase);
                        // The sub-description is fed the rebirth key count from the world manager
                        // rather than a level value.
                        listItem.SetYellowDescription(data.name, data.description, data.GetSubDescription(SceneSingleton<WorldManager>.Instance.RebirthKeyCount(-1, 1)));
                        listItem.SetPriceButtonLayout(data.name, data.GetLvUpPrice(-1), Datas.Player.Treasure.Gold);
                    }, delegate (ListItem listItem) {
                        SceneSingleton<BottomPanel>.Instance.ShowRebirthInfoPanel();
                    });
                    items[upgradeBase.keyName] = upgradeListItem;
                } else if (upgradeBase.keyName == "DesireFillSpeed" ||
                           upgradeBase.keyName == "StructureGoldUp" ||
                           upgradeBase.keyName == "StructureHonorUp" ||
                           upgradeBase.keyName == "GateGoldUp") {
                               AddUpgradeListItem(upgradeBase, delegate (ListItem listItem) {
                                   foreach (var structure in SceneSingleton<Datas.DataManager>.Instance.player.GetUnits<Datas.Structure>()) {
                                       structure.UpdateFromBase();
                                   }
                               });
                } else if (upgradeBase.keyName == "RebirthKeyBonus") {
                    AddUpgradeListItem(upgradeBase, delegate (ListItem listItem) {
                        // This callback runs on a touch after Awake has finished, so the check
                        // only matters when no TreasureBox upgrade named Rebirth exists.
                        if (items.ContainsKey("Rebirth")) {
                            items["Rebirth"].UpdateItemData();
                        }
                    });
                } else {
                    AddUpgradeListItem(upgradeBase);
                }
            }
        }
    }
    
    private UpgradeListItem AddUpgradeListItem (Datas.UpgradeBase upgradeBase, System.Action<ListItem> TouchedConfirmButtonEvent = null) {
        var upgradeListItem = ListItem.Instance<UpgradeListItem>(scrollContent);
        upgradeListItem.Init(upgradeBase, delegate (ListItem listItem) {
            var data = (listItem.key as Datas.UpgradeBase);
            listItem.SetYellowDescription(data.name + " LV." + data.currentLevel, data.description, data.GetSubDescription(-1));
            // The button label shows the next level's bonus as a percent rounded to one decimal;
            // for example, 0.052 gives + 5.2%.
            listItem.SetPriceButtonLayout("+ " + System.Math.Round(data.GetNextValueBonus(1) * 100.0, 1) + "%", data.GetLvUpPrice(-1), Datas.Player.Treasure.Gold);
        }, TouchedConfirmButtonEvent);
        // A later row with the same key name replaces the earlier one in the map.
        items[upgradeBase.keyName] = upgradeListItem;
        return upgradeListItem;
    }

    void OnEnable () {
        foreach (var listItem in items.Values) {
            // Button states are refreshed each time the menu is enabled, and the Rebirth row is
            // refreshed right after subscribing.
            listItem.UpdateConfirmButtonState();
        }
        Datas.Player.UpdatedHonorEvent += UpdatedHonorEvent;
        UpdatedHonorEvent();
    }

    void OnDisable () {
        Datas.Player.UpdatedHonorEvent -= UpdatedHonorEvent;
    }

    void UpdatedHonorEvent () {
        // The indexer throws if no Rebirth row was built, so the menu needs a TreasureBox upgrade
        // keyed Rebirth.
        items["Rebirth"].UpdateItemData();
    }
}
