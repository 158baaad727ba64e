/*
 * Keeps the top bar in step with player data: treasure counts, honor and its experience bar, the
 * hero count at the gate, the rebirth label and reputation progress. It subscribes to static
 * Player and DataManager events in OnEnable and removes them in OnDisable. The load event runs
 * PerformLoad, which repaints everything at once. Reputation is polled rather than event-driven:
 * FixedUpdate redraws the progress fill, and a half-second coroutine redraws the remaining-time
 * text. The red loss bar is widened by UpdateHonorExp and shrunk one unit per frame in Update,
 * while hero alert buttons serve as a fixed pool of slots.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Datas;

public class TopPanel : SceneSingleton<TopPanel> {
    
    public Text goldText;
    public Text keyText;
    public Text diamondText;

    public Animator goldAnimator;
    public Animator keyAnimator;
    public Animator diamondAnimator;
    public Text honorText;
    public Text rebuildText;
    public RectTransform honorExpBar;
    public RectTransform honorExp;
    public RectTransform honorRedExp;
    public Text towerGateText;
    public AlertButton devilAlertButton;
    public ToastBanner toastBanner;
    public List<AlertButton> heroAlertButtons;

    public Text reputationRewardRemainTime;
    public Image reputationProgressImage;
    public Image reputationWhiteProgressImage;
    public Animator reputationAnimator;

    void Awake() {
        foreach (var alertButton in heroAlertButtons) {
            alertButton.gameObject.SetActive(false);
        }
        // The gate label starts at zero until the first load sets the real count.
        towerGateText.text = "용사 0";

        // Find returns null when the child named DebugPanel is missing, so that child must exist.
        // It is shown only when GameManager.isDebug is set.
        transform.Find("DebugPanel").gameObject.SetActive(GameManager.isDebug);
    }

    void OnEnable() {
        Datas.Player.UpdatedTreasureEvent += UpdatedTreasure;
        Datas.Player.UpdatedHonorExpEvent += UpdateHonorExp;
        Datas.Player.UpdatedQuestAchievedEvent += UpdatedQuestAchievedEvent;
        Datas.Player.UpdatedUnitEvent += UpdatedUnitEvent;
        Datas.DataManager.PerformLoadEvent += PerformLoad;
        // The load event has two handlers, PerformLoad and the reputation handler, so the
        // reputation animator is also set after every load.
        Datas.DataManager.PerformLoadEvent += UpdatedReputationActiveEvent;
        Datas.Player.UpdatedReputationActiveEvent += UpdatedReputationActiveEvent;
        StartCoroutine(StartHalfSecondLoop());
    }

    void OnDisable() {
        Datas.Player.UpdatedTreasureEvent -= UpdatedTreasure;
        Datas.Player.UpdatedHonorExpEvent -= UpdateHonorExp;
        Datas.Player.UpdatedQuestAchievedEvent -= UpdatedQuestAchievedEvent;
        Datas.Player.UpdatedUnitEvent -= UpdatedUnitEvent;
        Datas.DataManager.PerformLoadEvent -= PerformLoad;
        Datas.DataManager.PerformLoadEvent -= UpdatedReputationActiveEvent;
        Datas.Player.UpdatedReputationActiveEvent -= UpdatedReputationActiveEvent;
    }

    void UpdatedReputationActiveEvent() {
        // Only a flag value of 1 counts as active; any other value sets the animator's Active bool
        // to false.
        reputationAnimator.SetBool("Active", SceneSingleton<Datas.DataManager>.Instance.player.reputaionActived == 1);
    }

    IEnumerator StartHalfSecondLoop() {
        while (true) {
            yield return new WaitForSeconds(0.5f);
            if (SceneSingleton<Datas.DataManager>.Instance.player.reputationTimeRemainTime > 0) {
                if (!reputationRewardRemainTime.gameObject.activeSelf) {
                    reputationRewardRemainTime.gameObject.SetActive(true);
                }
                // Shows minutes and seconds with two digits each. For example, 125 seconds
                // remaining gives floor(125/60)=2 and 125%60=5, shown as 02:05.
                reputationRewardRemainTime.text = string.Format("{0:00}:{1:00}",
                    System.Math.Floor(SceneSingleton<Datas.DataManager>.Instance.player.reputationTimeRemainTime / 60.0),
                    System.Math.Floor(SceneSingleton<Datas.DataManager>.Instance.player.reputationTimeRemainTime % 60.0)
                );
            } else {
                if (reputationRewardRemainTime.gameObject.activeSelf) {
                    reputationRewardRemainTime.gameObject.SetActive(false);
                }
            }
        }
    }

    void FixedUpdate () {
        // The check avoids dividing by a zero maximum; the white fill then copies the main fill.
        if (SceneSingleton<Datas.DataManager>.Instance.player.reputationMax > 0) {
            reputationProgressImage.fillAmount = SceneSingleton<Datas.DataManager>.Instance.player.reputation / SceneSingleton<Datas.DataManager>.Instance.player.reputationMax;
            reputationWhiteProgressImage.fillAmount = reputationProgressImage.fillAmount;
        }
    }

    public void PerformLoad() {
        UpdatedTreasure(Datas.Player.Treasure.Gold);
        UpdatedTreasure(Datas.Player.Treasure.TreasureKey);
        UpdatedTreasure(Datas.Player.Treasure.Diamond);
        UpdateHonorText();
        // An experience change of zero skips the loss bar and only resizes the main bar.
        UpdateHonorExp(0);
        UpdatedUnitEvent();
        // The number shown is the stacked rebirth count plus one, so 0 rebirths shows 1.
        rebuildText.text = "마왕의 " + (SceneSingleton<Datas.DataManager>.Instance.player.stackedRebirthCount + 1) + "번째 성";
    }

    void UpdatedUnitEvent(Unit unit = null) {
        // A null unit, as passed by PerformLoad and UpdateHonorText, or any Hero triggers a
        // recount; other unit types are ignored.
        if (unit == null || unit is Hero) {
            int allHeroCount = Datas.HeroBase.GetCurrentAllHeros(true).Count;
            // Total heroes minus waiting ones; anything in play beyond that is shown as a "+" extra.
            int inPlayHeroCount = allHeroCount - Datas.HeroBase.GetWaitingHeros().Count;
            // For example, 10 heroes in total, 4 waiting and 8 Hero units held gives 6 in play, 2
            // extra and the label 6+2/10.
            int additionalHeroCount = SceneSingleton<Datas.DataManager>.Instance.player.GetUnits<Datas.Hero>().Count - inPlayHeroCount;
            string heroCountText = inPlayHeroCount.ToString();
            if (additionalHeroCount > 0) {
                heroCountText += "+" + additionalHeroCount;
            }
            towerGateText.text = "용사\n" + heroCountText + "/" + Datas.HeroBase.GetCurrentAllHeros(true).Count;
        }
    }

    void UpdatedTreasure(Player.Treasure treasureType) {
        if (treasureType == Player.Treasure.Gold) {
            // Gold uses the extended currency format, while keys and diamonds use the plain one.
            // Each branch also fires the GrowUp trigger, so the count pulses on every update.
            goldText.text = CurrencyConverter.ToExtensionCurrencyString(SceneSingleton<Datas.DataManager>.Instance.player.gold);
            goldAnimator.SetTrigger("GrowUp");
        } else if (treasureType == Player.Treasure.TreasureKey) {
            keyText.text = CurrencyConverter.ToCurrency(SceneSingleton<Datas.DataManager>.Instance.player.treasureKey);
            keyAnimator.SetTrigger("GrowUp");
        } else if (treasureType == Player.Treasure.Diamond) {
            diamondText.text = CurrencyConverter.ToCurrency(SceneSingleton<Datas.DataManager>.Instance.player.diamond);
            diamondAnimator.SetTrigger("GrowUp");
        } else if (treasureType == Player.Treasure.Honor) {
            UpdateHonor();
        }
    }

    void UpdateHonorText() {
        // Setting the red bar width to zero clears any loss still showing whenever the honor text
        // is redrawn.
        honorRedExp.sizeDelta = new Vector2(0, honorRedExp.sizeDelta.y);
        honorText.text = SceneSingleton<Datas.DataManager>.Instance.player.honor.ToString();
        UpdatedUnitEvent();
    }

    void UpdateHonor() {
        UpdateHonorText();
        // The banner appears only above honor 1, so honor 0 or 1 shows no toast.
        if (SceneSingleton<Datas.DataManager>.Instance.player.honor > 1) {
            toastBanner.ShowToast(PrefabSingleton<ResourceManager>.Instance.GetTreasureSprite(Player.Treasure.Honor), "명성 " + SceneSingleton<Datas.DataManager>.Instance.player.honor + " 달성!", "더 강력한 용사가 더 두둑한 돈주머니를 들고 찾아옵니다", GetTreasureColor(Player.Treasure.Honor), Color.black);
        }
    }

    void UpdatedQuestAchievedEvent(QuestBase questBase) {
        toastBanner.ShowToast(PrefabSingleton<ResourceManager>.Instance.GetQuestSprite(questBase.keyName), "\"" + questBase.name + "\" 퀘스트 완료!", "퀘스트 메뉴에서 보상을 획득하세요!", GetTreasureColor(Player.Treasure.Honor), Color.black);
    }

    void UpdateHonorExp(double exp) {
        if (exp < 0) {
            // Exp is negative here, so honorExp minus exp is the experience before the loss. For
            // example, 30 left after losing 20 with 100 needed gives a red bar at 0.5 of the
            // width.
            float lossExpBarSize = (float)(SceneSingleton<Datas.DataManager>.Instance.player.honorExp - exp) / (float)SceneSingleton<Datas.DataManager>.Instance.player.nextHonorExp;
            // The red bar only grows; a loss smaller than the one still showing leaves it
            // unchanged.
            if (lossExpBarSize > honorRedExp.sizeDelta.x / honorExpBar.rect.size.x) {
                honorRedExp.sizeDelta = new Vector2(honorExpBar.rect.size.x * lossExpBarSize, honorRedExp.sizeDelta.y);
            }
        }
        if (SceneSingleton<Datas.DataManager>.Instance.player.nextHonorExp != 0) {
            honorExp.sizeDelta = new Vector2(honorExpBar.rect.size.x * (float)(SceneSingleton<Datas.DataManager>.Instance.player.honorExp / SceneSingleton<Datas.DataManager>.Instance.player.nextHonorExp), honorExp.sizeDelta.y);
        }
    }
    
    public Color GetTreasureColor (Player.Treasure treasureType) {
        if (treasureType == Player.Treasure.Gold) {
            return goldText.color;
        } else if (treasureType == Player.Treasure.TreasureKey) {
            return keyText.color;
        } else if (treasureType == Player.Treasure.Diamond) {
            return diamondText.color;
        } else if (treasureType == Player.Treasure.Honor) {
            return honorText.color;
        }
        return Color.white;
    }

    void Update () {
        // The red bar shrinks one unit per frame, so its fade time depends on the frame rate. The
        // inner check clamps the width at zero.
        if (honorRedExp.sizeDelta.x > 0) {
            honorRedExp.sizeDelta = new Vector2(honorRedExp.sizeDelta.x - 1, honorRedExp.sizeDelta.y);
            if (honorRedExp.sizeDelta.x < 0) {
                honorRedExp.sizeDelta = new Vector2(0, honorRedExp.sizeDelta.y);
            }
        }
    }

    public void SetDevil (Monster monster) {
        devilAlertButton.SetCreature(monster);
    }

    public void SetHeroAlert (Hero hero) {
        foreach (var alertButton in heroAlertButtons) {
            // A hero already shown in a slot is not added again.
            if (alertButton.targetCreature == hero) {
                return;
            }
        }
        // The first inactive slot takes the hero. When every slot is active the hero is not shown,
        // and IsHeroAlertFull lets callers check for that first.
        foreach (var alertButton in heroAlertButtons) {
            if (!alertButton.gameObject.activeSelf) {
                alertButton.SetCreature(hero);
                break;
            }
        }
    }

    public bool IsHeroAlertFull () {
        foreach (var alertButton in heroAlertButtons) {
            if (!alertButton.gameObject.activeSelf) {
                return false;
            }
        }
        return true;
    }
    
    public void TouchedRebirthButton () {
        SceneSingleton<WorldManager>.Instance.RebirthGame(1);
    }
    
    public void TouchedNewButton () {
        SceneSingleton<Datas.DataManager>.Instance.NewGame();
        SceneSingleton<WorldManager>.Instance.RestartGame();
    }
    
    public void TouchedSaveButton () {
        SceneSingleton<Datas.DataManager>.Instance.SaveWithServer();
    }
    
    public void TouchedShowMeTheMoney () {
        // Gold grows by a thousand times its current amount, ending at 1001 times the old value,
        // and stays at zero if it was zero.
        SceneSingleton<Datas.DataManager>.Instance.player.AddTreasure(SceneSingleton<Datas.DataManager>.Instance.player.gold * 1000, Player.Treasure.Gold);
        SceneSingleton<Datas.DataManager>.Instance.player.AddTreasure(1000000, Player.Treasure.TreasureKey);
        SceneSingleton<Datas.DataManager>.Instance.player.AddTreasure(1000000, Player.Treasure.Diamond);
    }
    
    public void TouchedHonorUp () {
        // Adds exactly the experience still missing for the next level; for example, 30 of 100
        // adds 70.
        SceneSingleton<Datas.DataManager>.Instance.player.AddHonorExp(SceneSingleton<Datas.DataManager>.Instance.player.nextHonorExp - SceneSingleton<Datas.DataManager>.Instance.player.honorExp);
    }
}
