/*
 * A balloon popup that follows a structure. It shows the structure's name and either its usage
 * price, total income and visit count or its plain description, refreshed every second and on
 * Show. Show binds the structure and hides the monster and hero popups. Hide clears structure, and
 * Update hides the popup once the structure or its sprite is gone. The demolish button replaces
 * the structure with a build button at the same floor and x.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class StructurePopupUI : FollowTransformUI
{
    private Text balloonTitle;
    private Text description;
    private Text buttonTitle;
    public Datas.Structure structure;
    public Animator animator;

    private void Awake()
    {
        // The text fields are found by child path in Awake, so the prefab must contain Back/Name,
        // Back/Description and Back/Button/Text.
        balloonTitle = transform.FindChild("Back/Name").GetComponent<Text>();
        description = transform.FindChild("Back/Description").GetComponent<Text>();
        buttonTitle = transform.FindChild("Back/Button/Text").GetComponent<Text>();
    }

    void OnEnable()
    {
        StartCoroutine(UpdateLoop());
    }

    IEnumerator UpdateLoop()
    {
        while(true)
        {
            yield return new WaitForSeconds(1f);
            // Skipping instead of exiting keeps the refresh loop alive while no structure is
            // bound.
            if (structure == null)
            {
                continue;
            }

            UpdateDisplay();
        }
    }

    private void UpdateDisplay()
    {
        // A positive usage price marks a paid structure, which shows income stats; otherwise only
        // the description is shown.
        if (structure.usagePrice > 0)
        {
            description.text = "이용금액 : <color=#D78820>" + CurrencyConverter.ToExtensionCurrencyString(structure.usagePrice) + "</color>\n";
            description.text += "누적수익 : <color=#D78820>" + CurrencyConverter.ToExtensionCurrencyString(structure.totalIncome) + "</color>\n";
            description.text += "누적방문 : " + CurrencyConverter.ToCurrency(structure.totalUse) + "회";
        }
        else
        {
            description.text = structure.description + "\n";
        }
    }

    private void Update()
    {
        if (structure == null || structure.sprite == null)
        {
            Hide();
            return;
        }
    }

    public void Show(Datas.Structure structure, Transform targetTransform)
    {
        this.structure = structure;
        this.targetTransform = targetTransform;
        gameObject.SetActive(true);
        // Update runs at once, so a structure without a sprite closes the popup right away.
        Update();

        balloonTitle.text = structure.name;
        // Empty structures get no demolish button.
        if(structure.type == Datas.StructureBase.Type.Empty)
        {
            buttonTitle.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            buttonTitle.transform.parent.gameObject.SetActive(true);
            buttonTitle.text = "철거";
        }

        UpdateDisplay();

        SceneSingleton<TowerCanvas>.Instance.monsterPopupUI.Hide();
        SceneSingleton<TowerCanvas>.Instance.heroPopupUI.Hide();

        animator.SetTrigger("Show");
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        structure = null;
    }

    public void TouchedDestroyButtonEvent()
    {
        // The build button is created before the sprite is deactivated, and Hide runs last because
        // it clears structure, which the earlier lines read.
        StructureSprite.InstantiateSprite(new Datas.Structure(Datas.StructureBase.Type.BuildButton, structure.floor, structure.x));
        structure.sprite.SetDeactive();
        Hide();
    }
}
