/*
 * Shows one buildable structure as a selection row with two head sprites, a description and a
 * confirm button. The button state comes from how many copies exist compared with the build limit.
 * While enabled, the row listens for upgrade-level changes and refreshes only when the changed key
 * is this structure's research key. UpdateItemData always ends by calling
 * UpdateConfirmButtonState, so any data refresh also refreshes the button and the image tint.
 */
using UnityEngine;
using Datas;
using UnityEngine.UI;

public class StructureSelectionListItem : ListItem {

    public StructureSelectionListItem () {}

    public void Init (Datas.StructureBase structureBase, Datas.Structure buildButtonStructure) {
        key = structureBase;
        backHeadImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetStructureSprite(structureBase.structureId, true);
        frontHeadImage.gameObject.SetActive(true);
        frontHeadImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetStructureSprite(structureBase.structureId, false);
        SetActiveDetailButton(false);
    }
    
    public override void OnEnable () {
        // The event is static, so the row subscribes on enable and unsubscribes on disable to stay
        // out of the list while hidden.
        Datas.Player.UpdatedUpgardeLevelEvent += UpdatedUpgardeLevel;
        base.OnEnable();
    }

    public override void OnDisable () {
        Datas.Player.UpdatedUpgardeLevelEvent -= UpdatedUpgardeLevel;
        base.OnDisable();
    }
    
    void UpdatedUpgardeLevel (string updatedKey, double level) {
        var structureBase = (key as Datas.StructureBase);
        // The research key is built as "Research" plus the structure type, so only that one
        // upgrade triggers a refresh.
        if (updatedKey == "Research" + structureBase.type) {
            UpdateItemData();
        }
    }

    public override void UpdateConfirmButtonState () {
        var structureBase = (key as Datas.StructureBase);
        var buildLimitCount = structureBase.GetBuildLimitCount();
        var structureCount = SceneSingleton<Datas.DataManager>.Instance.player.GetStructureCount(structureBase.structureId);
        // A build limit of zero means none may be built yet, so the button is disabled and both
        // images are tinted black.
        if (buildLimitCount == 0) {
            SetConfirmButtonInteractable(false);
            SetSimpleButtonLayout("연구필요");
            backHeadImage.color = Color.black;
            frontHeadImage.color = Color.black;
        } else {
            // Otherwise the label shows the count against the limit. For example, 2 of 3 built
            // shows 2/3 with the button enabled, and 3 of 3 disables it.
            if (structureCount < buildLimitCount) {
                SetConfirmButtonInteractable(true);
                SetSimpleButtonLayout("설치가능\n" + structureCount + "/" + buildLimitCount);
            } else {
                SetConfirmButtonInteractable(false);
                SetSimpleButtonLayout("설치완료\n" + structureCount + "/" + buildLimitCount);
            }
            backHeadImage.color = Color.white;
            frontHeadImage.color = Color.white;
        }
        base.UpdateConfirmButtonState();
    }
    
    public override void UpdateItemData () {
        var structureBase = (key as Datas.StructureBase);
        var usagePrice = structureBase.GetUsagePrice();
        string usage = "이용금액 " + CurrencyConverter.ToExtensionCurrencyString(usagePrice);
        // A usage price of exactly zero replaces the formatted price with a fixed label.
        if (usagePrice == 0) {
            usage = "이용불가";
        }
        // The red description names the research upgrade and the first level that allows building;
        // the yellow one uses the structure's own description.
        if (structureBase.GetBuildLimitCount() == 0) {
            SetRedDescription(
                structureBase.name,
                usage,
                structureBase.researchUpgradeBase.name + " LV." + structureBase.GetFirstBuildLevel() + "부터 배치가능"
            );
        } else {
            SetYellowDescription(
                structureBase.name,
                usage,
                structureBase.description
            );
        }
        base.UpdateItemData();
        UpdateConfirmButtonState();
    }
    
    public override void TouchedConfirmButton () {
        base.TouchedConfirmButton();
    }

    public override void TouchedDetailButton () {
        base.TouchedDetailButton();
    }
}
