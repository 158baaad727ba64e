/*
 * Shows one upgrade as a store row. Init sets the key, the sprite and any callbacks given, then
 * refreshes the button and text once. A confirm touch raises the upgrade one level and then lets
 * the base class handle the touch.
 */
using UnityEngine;

public class StoreListItem : ListItem {

    public StoreListItem () {}

    public void Init (Datas.UpgradeBase upgradeBase, System.Action<ListItem> UpdateItemDataEvent, System.Action<ListItem> TouchedConfirmButtonEvent) {
        key = upgradeBase;
        backHeadImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetUpgradeSprite(upgradeBase.keyName);
        frontHeadImage.gameObject.SetActive(false);
        priceText.color = Color.white;
        // A null callback leaves the field as it was, so passing null keeps any earlier handler
        // rather than clearing it.
        if (TouchedConfirmButtonEvent != null) {
            this.TouchedConfirmButtonEvent = TouchedConfirmButtonEvent;
        }
        if (UpdateItemDataEvent != null) {
            this.UpdateItemDataEvent = UpdateItemDataEvent;
        }
        UpdateConfirmButtonState();
        UpdateItemData();
        SetActiveDetailButton(false);
    }

    public override void OnEnable () {
        base.OnEnable();
    }

    public override void OnDisable () {
        base.OnDisable();
    }

    public override void TouchedDetailButton () {
        base.TouchedDetailButton();
    }
    
    public override void TouchedConfirmButton () {
        var upgradeBase = (key as Datas.UpgradeBase);
        // The level goes up before the base call, so anything the base runs on confirm already
        // sees the new level.
        upgradeBase.LevelUp(1);
        base.TouchedConfirmButton();
    }

    public override void UpdateConfirmButtonState () {
        SetConfirmButtonInteractable(true);
        base.UpdateConfirmButtonState();
    }
    
    public override void UpdateItemData () {
        base.UpdateItemData();
    }

    public void SetButtonLayout (string price) {
        SetSimpleButtonLayout(price);
    }
}
