/*
 * Lets the player type a coupon code on an on-screen keyboard and redeem it through a server
 * request. Awake builds the keyboard: letter keys append a character up to a limit of 15, and the
 * delete key removes the last character. TouchedSendButton checks the account id and the code
 * length, then shows the loading panel and sends the code with the account id. On the reply it
 * either grants diamonds or shows the message for the error code.
 */
using Datas;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CouponPanel : MonoBehaviour {
    public Text inputText;
    /// <summary>
    /// Holds one row parent per key line, so it needs at least three entries.
    /// </summary>
    public List<RectTransform> keyboardLines;

    void Awake() {
        List<List<char>> keyLines = new List<List<char>>();
        keyLines.Add(new List<char>() { 'Q', 'W', 'E', 'R', 'T', 'Y', 'U', 'I', 'O', 'P' });
        keyLines.Add(new List<char>() { 'A', 'S', 'D', 'F', 'G', 'H', 'J', 'K', 'L' });
        // 'b' marks the delete key rather than a letter; it is labelled Del and given a backspace
        // handler.
        keyLines.Add(new List<char>() { 'Z', 'X', 'C', 'V', 'B', 'N', 'M', 'b' });

        for (int lineNumber = 0; lineNumber < keyLines.Count; lineNumber++) {
            for (int charNumber = 0; charNumber < keyLines[lineNumber].Count; charNumber++) {
                GameObject keyboardButtonObject = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI/KeyboardButton"));
                Button keyboardButton = keyboardButtonObject.GetComponent<Button>();

                keyboardButtonObject.transform.SetParent(keyboardLines[lineNumber], false);

                // Copied into a local inside the loop so that each listener captures its own
                // character.
                char currentChar = keyLines[lineNumber][charNumber];
                if (currentChar == 'b') {
                    keyboardButton.transform.Find("Text").GetComponent<Text>().text = "Del";
                    keyboardButton.onClick.AddListener(() => {
                        if (inputText.text.Length > 0) {
                            inputText.text = inputText.text.Substring(0, inputText.text.Length - 1);
                        }
                    });
                } else {
                    keyboardButton.transform.Find("Text").GetComponent<Text>().text = currentChar.ToString();
                    keyboardButton.onClick.AddListener(() => {
                        if (inputText.text.Length < 15) {
                            inputText.text += currentChar;
                        }
                    });
                }
            }
        }
    }

    void OnEnable() {
        // Clears any code left from the previous opening.
        inputText.text = string.Empty;
    }

    public void TouchedSendButton() {
        // An account id of 0 stops the request before it is sent.
        if ((long)AccountManager.Instance.account.id == 0) {
			OsMsgBox.Show("서버에서 유저정보를 찾을 수 없습니다. 네트웍이 연결된 상태에서 게임을 재 실행해 주세요.", string.Empty, null, "확인");
            return;
        }

        if (inputText.text.Length < 2) {
            OsMsgBox.Show("두글자 이상 입력해주세요", string.Empty, null, "확인");
            return;
        }

        // The callback calls EndProcess after every branch, which pairs with this StartProcess.
        PrefabSingleton<LodingPanel>.Instance.StartProcess();

        OsHttpManager.Instance.Request(GameManager.GetServerUrl() + "get_coupon.json", new Dictionary<string, object>() { { "code", inputText.text }, { "accountId", AccountManager.Instance.account.id } }, delegate (NetworkData networkData) {
            if (networkData.errorCode == (int)NetworkData.ErrorCode.Success) {
                // A success reply without a diamond entry shows nothing and leaves the typed code
                // in place.
                if (networkData.items.ContainsKey("diamond")) {
                    int diamond = (int)networkData.items["diamond"];
					OsMsgBox.Show("다이아몬드 " + diamond + "개가 배달되었습니다.", "알림", (bool isOk) =>
					{
                        // Diamonds are added only when the message box callback runs, not when the
                        // reply arrives.
                        DataManager.Instance.player.AddTreasure(diamond, Player.Treasure.Diamond);
					}, "확인");
					AndroidGoogleAnalytics.instance.SendEvent("Reward", "Coupon", "Diamond", diamond);
					inputText.text = string.Empty;
				}
			} else if (networkData.errorCode == 101) {
				OsMsgBox.Show("존재하지 않는 쿠폰입니다", string.Empty, null, "확인");
			} else if (networkData.errorCode == 102) {
				OsMsgBox.Show("이미 사용하신 쿠폰입니다", string.Empty, null, "확인");
			} else if (networkData.errorCode == 103) {
				OsMsgBox.Show("쿠폰 사용기한이 만료되었습니다", string.Empty, null, "확인");
			} else {
				OsMsgBox.Show("서버에 접속할 수 없습니다. 네트웍 연결을 확인해 주세요.", "알림", null, "확인");
			}

            PrefabSingleton<LodingPanel>.Instance.EndProcess();
        }, false, OsHttpManager.CachePolicy.None);
    }
}
