/*
 * Controls the bottom UI in three layers. The tab menu and its back board come first. A front
 * board holds the selection lists, settings and the hero book, and a front-over board holds
 * popups. Opening or closing a board re-enables tower scrolling and moves the audio listener to
 * half the visible bottom height. A data load closes the tabs and refreshes the quest badge, and
 * quest events refresh the badge too. Honor changes queue a pack offer, which appears only when
 * the front-over board is free.
 */
using UnityEngine;
using UnityEngine.UI;
using Datas;
using System.Collections.Generic;

public class BottomPanel : SceneSingleton<BottomPanel>
{
    public enum MenuIndex
    {
        Devil,
        Monster,
        Quest,
        Treasure,
        Item,
        Store,
    }

    /// <summary>
    /// A value of -1 means no tab is open.
    /// </summary>
    public int currentTabIndex = -1;
    public List<Button> tabButtons;
    public List<GameObject> tabPanels;

    public bool isShowBoardPanel
    {
        get
        {
            // True while any of the three boards is visible.
            return backBoard.gameObject.activeSelf || frontBoard.gameObject.activeSelf || frontOverBoard.gameObject.activeSelf;
        }
    }

    public float currentBottomHeight
    {
        get
        {
            // The height is converted from canvas to world units through worldToCanvas.y; for
            // example, 400 canvas units at 100 per world unit gives 4. The front board's height is
            // used whenever any board is showing.
            if (isShowBoardPanel)
            {
                return frontBoard.rect.height / SceneSingleton<TowerCanvas>.Instance.worldToCanvas.y;
            }
            else
            {
                return buttonsPanel.rect.height / SceneSingleton<TowerCanvas>.Instance.worldToCanvas.y;
            }
        }
    }

    public RectTransform buttonsPanel;
    public RectTransform backBoard;
    public RectTransform frontBoard;

    public RectTransform frontOverBoard;
    public StructureSelectionList structureSelectionList;
    public MonsterSelectionList monsterSelectionList;
    public SettingsPanel settingsPanel;
    public HerosBookPanel herosBookPanel;
    public CharaterInfoPanel characterInfoPanel;
    public RebirthInfoPanel rebirthInfoPanel;
    public CouponPanel couponPanel;
    public StoryPanel storyPanel;
    public AttendancePanel attendancePanel;
    public BeginnerPackPanel beginnerPackPanel;
    public PremiumPackPanel premiumPackPanel;
    public List<Button> speedButtons;

    /// <summary>
    /// These pending offer flags are set by honor events and cleared only when the panel is
    /// actually shown.
    /// </summary>
    bool shouldShowBeginnerPackPanel;
    bool shouldShowPremiumPackPanel;

    public Image newImage;

    public Sprite buttonSprite;
    public Sprite buttonSelectedSprite;

    public AudioListener audioListener;

    void Start()
    {
	}

    void OnEnable()
    {
		DataManager.PerformLoadEvent += PerformLoadEvent;
        Player.UpdatedQuestAchievedEvent += UpdatedQuestEvent;
        Player.UpdatedQuestLevelEvent += UpdatedQuestEvent;
        Player.UpdatedHonorEvent += UpdatedHonorEvent;
    }

    void OnDisable()
    {
        DataManager.PerformLoadEvent -= PerformLoadEvent;
		Player.UpdatedQuestAchievedEvent -= UpdatedQuestEvent;
        Player.UpdatedQuestLevelEvent -= UpdatedQuestEvent;
        Player.UpdatedHonorEvent -= UpdatedHonorEvent;
    }

	void PerformLoadEvent()
	{
        CloseBackBoard();
        UpdateQuestNewIcon();
	}

    void UpdateQuestNewIcon()
    {
        // The badge shows if at least one quest is achieved.
        newImage.enabled = false;
        foreach (QuestBase questBase in QuestBase.questBases.Values)
        {
            if (questBase.isAchieved())
            {
                newImage.enabled = true;
            }
        }
    }

    void UpdatedQuestEvent(QuestBase questBase)
    {
        UpdateQuestNewIcon();
    }

    void UpdatedHonorEvent()
    {
        // The beginner pack takes priority; the premium pack is queued only when the beginner pack
        // is not needed.
        if (beginnerPackPanel.NeedShow())
        {
            shouldShowBeginnerPackPanel = true;
            CheckPackPanel();
        }
        else if (premiumPackPanel.NeedShow())
        {
            shouldShowPremiumPackPanel = true;
            CheckPackPanel();
        }
    }

    void SetActiveTab(int index, bool active)
    {
        tabButtons[index].image.sprite = active ? buttonSelectedSprite : buttonSprite;
        backBoard.gameObject.SetActive(active);

        // Tabs without a panel only swap their button sprite and toggle the back board.
        if (tabPanels.Count > index)
        {
            tabPanels[index].gameObject.SetActive(active);
        }
    }

    public void TouchedSpeedButton(int index)
    {
    }

    public void TouchedMenuButton(int index)
    {
        if (currentTabIndex == index)   // 열려 있는데 다시 메뉴버튼이 눌렸다면 닫기
        {
            CloseBackBoard();
        }
        else
        {
            // The back board sits just above the buttons (2 units of overlap) and fills the rest
            // of the front board's height. With a front board of 800 and buttons of 150, it goes
            // at y 148 with a height of 650.
            backBoard.anchoredPosition = new Vector2(backBoard.anchoredPosition.x, buttonsPanel.rect.height - 2.0f);
            backBoard.sizeDelta = new Vector2(backBoard.sizeDelta.x, frontBoard.sizeDelta.y - buttonsPanel.rect.height);

            // The old tab is turned off before the new one is turned on. SetActiveTab toggles the
            // shared back board, so reversing the order would leave it hidden.
            if (currentTabIndex != -1)
            {
                SetActiveTab(currentTabIndex, false);
            }

            SetActiveTab(index, true);
            currentTabIndex = index;
        }

        // The listener is repositioned after both opening and closing.
        RelocationAudioListener();
    }

    public void ShowMenu(int index)
    {
        // The hero book is closed first, so the front board closes instead of going back to settings.
        herosBookPanel.gameObject.SetActive(false);
        CloseFrontBoard();
        CloseFrontOverBoard();

        // The tab opens only if it is not already open, because TouchedMenuButton on the open
        // index would close it.
        if (currentTabIndex != index)
        {
            TouchedMenuButton(index);
        }
    }

    //================================== audioListener
    public void RelocationAudioListener()
    {
        // The listener is placed at mid-height of the current bottom UI, keeping its local x and
        // z.
        audioListener.transform.localPosition = new Vector3(audioListener.transform.localPosition.x, currentBottomHeight / 2.0f, audioListener.transform.localPosition.z);
    }

    //================================== backBoard
    public void CloseBackBoard()
    {
        currentTabIndex = -1;
        // Every tab is deactivated, including ones never opened.
        for (int i = 0; i < tabButtons.Count; i++)
        {
			SetActiveTab(i, false);
        }

        SceneSingleton<TowerScroll>.Instance.Stabilize();
        RelocationAudioListener();
    }

    //================================== frontBoard
    public void CloseFrontBoard()
    {
        // While the hero book is open, closing steps back to the settings panel and the front
        // board stays visible.
        if (herosBookPanel.gameObject.activeSelf)
        {
            ShowSettingsPanel();
        }
        else
        {
            frontBoard.gameObject.SetActive(false);
            SceneSingleton<TowerScroll>.Instance.Stabilize();

            RelocationAudioListener();
        }
    }

    public void ShowMonsterSelectionList(Structure buildButton)
    {
        frontBoard.gameObject.SetActive(true);
        settingsPanel.gameObject.SetActive(false);
        herosBookPanel.gameObject.SetActive(false);
        structureSelectionList.gameObject.SetActive(false);
        monsterSelectionList.Show(buildButton);
    }

    public void ShowStructureSelectionList(Structure buildButton)
    {
        frontBoard.gameObject.SetActive(true);
        settingsPanel.gameObject.SetActive(false);
        herosBookPanel.gameObject.SetActive(false);
        monsterSelectionList.gameObject.SetActive(false);
        structureSelectionList.Show(buildButton);
    }

    public void ShowSettingsPanel()
    {
        frontBoard.gameObject.SetActive(true);
        structureSelectionList.gameObject.SetActive(false);
        monsterSelectionList.gameObject.SetActive(false);
        herosBookPanel.gameObject.SetActive(false);
        settingsPanel.gameObject.SetActive(true);
    }

    public void ShowHerosBookPanel()
    {
        frontBoard.gameObject.SetActive(true);
        structureSelectionList.gameObject.SetActive(false);
        monsterSelectionList.gameObject.SetActive(false);
        herosBookPanel.gameObject.SetActive(true);
    }

    //================================== frontOverBoard
    public void CloseFrontOverBoard()
    {
        // Every popup is hidden before the board itself. A queued pack offer is then checked, so
        // it appears right after this popup closes.
        characterInfoPanel.gameObject.SetActive(false);
        rebirthInfoPanel.gameObject.SetActive(false);
        couponPanel.gameObject.SetActive(false);
        storyPanel.gameObject.SetActive(false);
        attendancePanel.gameObject.SetActive(false);
        beginnerPackPanel.gameObject.SetActive(false);
        premiumPackPanel.gameObject.SetActive(false);
        frontOverBoard.gameObject.SetActive(false);

        SceneSingleton<TowerScroll>.Instance.Stabilize();
        RelocationAudioListener();
        CheckPackPanel();
    }

    public void ShowCharacterInfoPanel(Creature creature)
    {
        // Asking again for the creature already shown does nothing, so repeated taps neither
        // reopen the panel nor scroll.
        if (characterInfoPanel.creature != creature)
        {
            // The decision is taken before the front-over board opens, because opening it makes
            // isShowBoardPanel true.
            bool scrollMove = !isShowBoardPanel; // ui 패널 닫힌 상태일때만 카메라 이동시킴

            frontOverBoard.gameObject.SetActive(true);
            characterInfoPanel.Show(creature);

            if (scrollMove)
            {
                SceneSingleton<TowerScroll>.Instance.MoveToFloor(creature.floor);
            }
        }
    }

    public void ShowRebirthInfoPanel()
    {
        frontOverBoard.gameObject.SetActive(true);
        rebirthInfoPanel.Show();
    }

    public void ShowCouponPanel()
    {
        frontOverBoard.gameObject.SetActive(true);
        couponPanel.gameObject.SetActive(true);
    }

    public void ShowStoryPanel()
    {
        frontOverBoard.gameObject.SetActive(true);
        storyPanel.gameObject.SetActive(true);
    }

    public void ShowAttendancePanel()
    {
        frontOverBoard.gameObject.SetActive(true);
        attendancePanel.gameObject.SetActive(true);
    }

    public void CheckPackPanel()
    {
        // A flag stays set while another popup occupies the board. CheckPackPanel then runs again
        // from CloseFrontOverBoard.
        if (shouldShowBeginnerPackPanel)
        {
            if (!frontOverBoard.gameObject.activeSelf)
            {
                frontOverBoard.gameObject.SetActive(true);
                beginnerPackPanel.gameObject.SetActive(true);
                shouldShowBeginnerPackPanel = false;
            }
        }
        else if (shouldShowPremiumPackPanel)
        {
            if (!frontOverBoard.gameObject.activeSelf)
            {
                frontOverBoard.gameObject.SetActive(true);
                premiumPackPanel.gameObject.SetActive(true);
                shouldShowPremiumPackPanel = false;
            }
        }
    }

    public void CloseBeginnerPackPanel()
    {
        // The board is closed only if that pack panel is the one showing, so another popup is
        // never closed by mistake.
        if (beginnerPackPanel.gameObject.activeSelf)
        {
            CloseFrontOverBoard();
        }
    }

    public void ClosePremiumPackPanel()
    {
        if (premiumPackPanel.gameObject.activeSelf)
        {
            CloseFrontOverBoard();
        }
    }
}
