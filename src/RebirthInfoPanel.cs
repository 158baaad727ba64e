/*
 * Shows how many keys a rebirth yields and runs the rebirth, either plainly or doubled by spending
 * diamonds on the DoubleKey upgrade. Show fills a table from WorldManager.RebirthKeyCount for
 * fixed honor values and for the current honor.
 */
using UnityEngine;
using UnityEngine.UI;
using Datas;

public class RebirthInfoPanel : MonoBehaviour {
	public Text keyCountInfo;
	public Text currentKeyCountInfo;
	public Text doubleKeyInfo;
	public Text doubleKeyPrice;
	public Text doubleKeyCountInfo;

	string GetKeyCountString (int honor) {
		return honor + " : " + WorldManager.Instance.RebirthKeyCount (honor) + "개";
	}

	public void Show () {
		gameObject.SetActive (true);
		// The bonus value is shown as a percent to one decimal, so 0.125 becomes 12.5.
		keyCountInfo.text = "고대의 땅문서 " + System.Math.Round (UpgradeBase.GetUpgradeBase ("RebirthKeyBonus").GetValue(-1) * 100, 1) + "% 적용된 개수\n";
		keyCountInfo.text += GetKeyCountString (100) + "\n";
		keyCountInfo.text += GetKeyCountString (200) + "\n";
		keyCountInfo.text += GetKeyCountString (300) + "\n";
		keyCountInfo.text += GetKeyCountString (500) + "\n";
		keyCountInfo.text += GetKeyCountString (1000);

		UpgradeBase doubleKey = UpgradeBase.GetUpgradeBase (("DoubleKey"));

		currentKeyCountInfo.text = "획득량 : " + WorldManager.Instance.RebirthKeyCount ((int)DataManager.Instance.player.honor) + "개";
		doubleKeyInfo.text = "획득량 " + doubleKey.GetValue(-1) + "배";
		doubleKeyPrice.text = doubleKey.GetLvUpPrice(-1).ToString();
		// The multiplier is cast to int before it is passed, so 2.0 passes 2.
		doubleKeyCountInfo.text = "획득량 : " + WorldManager.Instance.RebirthKeyCount ((int)DataManager.Instance.player.honor, (int)doubleKey.GetValue(-1)) + "개";
	}

	public void TouchedConfirmButton () {
		WorldManager.Instance.RebirthGame ();
	}

	public void TouchedDoubleConfirmButton () {
		UpgradeBase doubleKey = UpgradeBase.GetUpgradeBase (("DoubleKey"));

		// With too few diamonds a notice is shown and nothing else happens. Otherwise a confirm
		// dialog decides, and cancelling it changes nothing.
		if (DataManager.Instance.player.diamond < doubleKey.GetLvUpPrice(-1)) {
			OsMsgBox.Show ("다이아몬드가 부족합니다", "");
		}
		else {
			OsMsgBox.ShowOkCancel ("다이아몬드 " + doubleKey.GetLvUpPrice(-1) + "개를 사용하여 재건축 하시겠습니까?", "", (isOk) => {
				if (isOk) {
					doubleKey.LevelUp (1, false);
					WorldManager.Instance.RebirthGame ((int)doubleKey.GetValue(-1));
				}
			});
		}
		
	}
}
