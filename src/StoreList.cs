/*
 * Builds the store list from every upgrade marked for the Store menu and picks a row type per key:
 * an offerwall row, a rewarded video row or a purchasable product row. Rows are built on the first
 * enable, after the store loads. Each row gets two callbacks: one sets its layout and the other
 * handles its button. The offerwall close handler is hooked in Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using Datas;
using UnityEngine.UI;

public class StoreList : MonoBehaviour {
	Transform scrollContent;
	Dictionary<string, ListItem> items = new Dictionary<string, ListItem> ();

	void Awake () {
		scrollContent = transform.FindChild ("Mask/ScrollContent");
		IgaworksUnityAOS.IgaworksUnityPluginAOS.Adpopcorn.setAdpopcornOfferwallEventListener ();
		IgaworksUnityAOS.IgaworksUnityPluginAOS.OnClosedOfferwallPage = OnClosedOfferwallPage;

	}
		
	void OnEnable () {
		PurchaseManager.Instance.LoadStore ();
		// Rows are built only while the dictionary is empty, so later enables only reload the
		// store.
		if (items.Count == 0) {
			foreach ( UpgradeBase upgradeBase in UpgradeBase.upgradeBases.Values ) {
				if (upgradeBase.menuType != UpgradeBase.MenuType.Store) {
					continue;
				}

				if(upgradeBase.keyName == "OfferWall") {
					AddOfferwall (upgradeBase);
				}
				else if (upgradeBase.keyName == "RewardDiamond") {
					AddVideoRewardListItem (upgradeBase);
				}
				else {
					AddUpgradeListItem (upgradeBase);
				}
			}
		}
	}

	void OnClosedOfferwallPage () {
		// Each close levels the OfferWall upgrade by one and requests the offerwall reward.
		UpgradeBase.GetUpgradeBase ("OfferWall").LevelUp (1, false);
		AccountManager.Instance.RequestReward ("offerwall");
	}

	void AddOfferwall(UpgradeBase upgradeBase) {
		UpgradeListItem upgradeListItem = ListItem.Instance<UpgradeListItem> (scrollContent);
		items [upgradeBase.keyName] = upgradeListItem;
		upgradeListItem.Init (upgradeBase, (listItem) => {
			UpgradeBase item = (UpgradeBase)listItem.key;
			listItem.SetYellowDescription(item.name, item.description, item.GetSubDescription());
			listItem.SetSimpleButtonLayout("무료 충전");
		}, (listItem) => {
			IgaworksUnityAOS.IgaworksUnityPluginAOS.Adpopcorn.openOfferwall();
		});
		items [upgradeBase.keyName] = upgradeListItem;
	}

	void AddVideoRewardListItem(UpgradeBase upgradeBase) {
		ProgressUpgradeListItem upgradeListItem = ListItem.Instance<ProgressUpgradeListItem> (scrollContent);
		upgradeListItem.Init (upgradeBase, (listItem) => {
			UpgradeBase item = (UpgradeBase)listItem.key;
			((ProgressUpgradeListItem)listItem).SetProgressDescription(item.name, item.GetDescription(), "");
			listItem.SetSimpleButtonLayout("광고보기");
		}, (listItem) => {
			UpgradeBase myUpgradeBase = (UpgradeBase)listItem.key;
			VideoAdsMediation.Instance.Play ((isCompleted) => {
				// When the video completes, the upgrade levels up. The diamonds are added only
				// when the message box reports back, through its OK button or the back key.
				if(isCompleted) {
					myUpgradeBase.LevelUp(1, false);
					OsMsgBox.Show("다이아몬드 " + myUpgradeBase.GetValue() + "개가 지급되었습니다", "", (isOk) => {
						DataManager.Instance.player.AddTreasure (myUpgradeBase.GetValue(), Player.Treasure.Diamond);
					});

					SA_Singleton<AndroidGoogleAnalytics>.instance.SendEvent("Reward", "Video", "Diamond", (long)myUpgradeBase.GetValue());
				}
				else {
					OsMsgBox.Show("동영상 준비 중입니다. 잠시 후 다시 시도해 주세요");
				}
			});
		});
		items [upgradeBase.keyName] = upgradeListItem;
	}

	UpgradeListItem AddUpgradeListItem(UpgradeBase upgradeBase) {
		GoogleProductTemplate product = PurchaseManager.Instance.GetProduct (upgradeBase.keyName, false);
		// Upgrades with no store product get no row, and the method returns null.
		if (product == null) {
			return null;
		}
			
		UpgradeListItem upgradeListItem = ListItem.Instance<UpgradeListItem> (scrollContent);
		items [upgradeBase.keyName] = upgradeListItem;
		upgradeListItem.Init (upgradeBase, (listItem) => {
			UpgradeBase item = (UpgradeBase)listItem.key;
			listItem.SetYellowDescription(item.name, item.description, item.GetSubDescription());
			listItem.backHeadImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetStoreSprite (item.keyName);
			string priceText = product.Price.ToString();
			// KRW prices get a suffix appended directly. Other currencies get a space and the
			// currency code, as in 1.99 USD.
			if(product.PriceCurrencyCode == "KRW") {
				priceText += "원";
			}
			else {
				priceText += " " + product.PriceCurrencyCode;
			}
			listItem.SetSimpleButtonLayout(priceText);
		}, (listItem) => {
			// The closure captures the product, so a press buys the SKU that was found when the
			// row was built.
			SA_Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("Store", "TryBuy", product.Title);
			PurchaseManager.Instance.Purchase (product.SKU);
		});
		items [upgradeBase.keyName] = upgradeListItem;
		return upgradeListItem;
	}
}
