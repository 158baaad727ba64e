/*
 * A balloon popup that follows a monster's transform and shows its name, special skill, attack, HP
 * and stolen keys. The text refreshes every second and again when shown. Show binds the monster
 * and target and hides the structure and hero popups, so only one popup is open at a time. Hide
 * clears monster. MonsterSprite compares against that field to mute speech and toggle the popup,
 * so the field must stay null when nothing is shown. Update closes the popup as soon as the
 * monster or its sprite is gone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class MonsterPopupUI : FollowTransformUI
{
    public Text balloonTitle;
    public Text description;
    public Text buttonTitle;
    public Image buffIconImage;
    public Datas.Monster monster;
    public Animator animator;

    private void Awake()
    {
    }

    private void OnEnable()
    {
        // The coroutine restarts on every activation. Deactivating the GameObject stops it, so
        // loops do not pile up.
        StartCoroutine(UpdateLoop());
    }

    IEnumerator UpdateLoop()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);
            // Waiting instead of exiting keeps the loop alive while the popup is briefly unbound.
            if (monster == null)
            {
                continue;
            }

            UpdateDisplay();
        }
    }

    private void Update()
    {
        if (monster == null || monster.sprite == null)
        {
            Hide();
            return;
        }
    }


    /// <summary>
    /// Pet, FlyPet and IcePet show only a fixed skill line with no attack or HP. Devil gets a fixed
    /// skill line plus stats. All other types show their buff's name plus stats.
    /// </summary>
    private void UpdateDisplay()
    {
        if (monster.type == Datas.MonsterBase.Type.Pet)
        {
            description.text = "특기 : <color=#EE3333>소매치기</color>\n";
        }
        else if (monster.type == Datas.MonsterBase.Type.FlyPet)
        {
            description.text = "특기 : <color=#EE3333>소매치기</color>\n";
        }
        else if (monster.type == Datas.MonsterBase.Type.IcePet)
        {
            description.text = "특기 : <color=#EE3333>얼리기</color>\n";
        }
        else
		{
			if (monster.type == Datas.MonsterBase.Type.Devil)
			{
				description.text = "특기 : <color=#EE3333>라이트닝, 독구름</color>\n";
			}
			else
			{
				// GetBuffBase is used here without a null check, so monster.buffType must resolve
				// to a buff base.
				var buffBase = Datas.BuffBase.GetBuffBase(monster.buffType);
				description.text = "특기 : <color=#EE3333>" + buffBase.GetBuffName() + "</color>\n";
            }
			description.text += "공격력 : " + CurrencyConverter.ToExtensionCurrencyString(monster.GetAttack()) + "\n";
			description.text += "HP : " + CurrencyConverter.ToExtensionCurrencyString(monster.hpMax) + "\n";
        }

        // The stolen-key line is added for every type except IcePet, which never steals.
        if (monster.type != Datas.MonsterBase.Type.IcePet)
            description.text += "훔친열쇠 : <color=#A967AC>" + CurrencyConverter.ToCurrency(monster.stealTreasureKey) + "개</color>";
    }

    public void Show(Datas.Monster monster, Transform targetTransform)
    {
        this.monster = monster;
        this.targetTransform = targetTransform;
        gameObject.SetActive(true);
        // Update runs at once, so an already invalid monster closes the popup right away.
        Update();

        balloonTitle.text = monster.name;
        // Only ordinary monsters (type Normal) can be removed by the player; the button is hidden
        // for pets and the Devil.
        if (monster.type == Datas.MonsterBase.Type.Normal)
        {
            buttonTitle.transform.parent.gameObject.SetActive(true);
            buttonTitle.text = "철수";
        }
        else
        {
            buttonTitle.transform.parent.gameObject.SetActive(false);
        }

        // The buff icon is looked up by the buff enum's name and hidden when no sprite matches.
        buffIconImage.sprite = ResourceManager.Instance.GetBuffSprite(monster.buffType.ToString());
        buffIconImage.gameObject.SetActive(buffIconImage.sprite != null);

        // The text is filled now because UpdateLoop waits one second before its first refresh.
        UpdateDisplay();

        SceneSingleton<TowerCanvas>.Instance.structurePopupUI.Hide();
        SceneSingleton<TowerCanvas>.Instance.heroPopupUI.Hide();

        animator.SetTrigger("Show");
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        monster = null;
    }

    /// <summary>
    /// The monster is replaced by a build button at the same floor and x. Its sprite is
    /// deactivated, and the floor's monster buffs are reset with no monster. Hide runs last because
    /// it clears monster, which every earlier step reads.
    /// </summary>
    public void TouchedDestroyButtonEvent()
    {
        StructureSprite.InstantiateSprite(new Datas.Structure(Datas.StructureBase.Type.BuildButton, monster.floor, monster.x));
        ((MonsterSprite)monster.sprite).SetDeactive();
        SceneSingleton<Datas.DataManager>.Instance.InitMonsterBuff(monster.floor, null);
        Hide();
    }

    public void TouchedDetailButton()
    {
        SceneSingleton<BottomPanel>.Instance.ShowCharacterInfoPanel(monster);
    }
}
