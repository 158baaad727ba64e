/*
 * Shows one hero in the hero book. An unlocked hero shows its sprite in white with its name; a
 * locked hero shows a black silhouette and its unlock condition. The state is recomputed on honor
 * updates and when a hero is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using Datas;

public class BookHeroItem : MonoBehaviour
{
    public Image heroBodyImage;
    public Text name;

    HeroBase heroBase;
    /// <summary>
    /// Nothing here sets isOpen back to false, so an unlocked entry stays unlocked for the life of
    /// this component.
    /// </summary>
    bool isOpen;

    public void OnEnable()
    {
        Player.UpdatedHonorEvent += UpdatedHonorEvent;
        // This call syncs the entry with current honor right away; it returns early until
        // SetHeroBase has assigned a hero.
        UpdatedHonorEvent();
    }

    public void OnDisable()
    {
        Player.UpdatedHonorEvent -= UpdatedHonorEvent;
    }

    void UpdatedHonorEvent()
    {
        if (heroBase == null)
        {
            return;
        }

        // 프리미엄 카르타서번트인지 체크하고 구매되었으면 보여줌.
		if (heroBase.requirementHonor == HeroBase.PremiumRequirement)
        {
            // The Karta hero opens once its upgrade is bought. Other premium heroes change neither
            // the name nor isOpen.
            if (heroBase.heroId == HeroBase.HeroKartaId)
            {
                if (UpgradeBase.GetUpgradeBase("HeroKarta", false).currentLevel > 0)
                {
                    isOpen = true;
                }
                else
                {
                    name.text = "프리미엄";
                }
            }
        }
        else if (heroBase.requirementHonor <= SceneSingleton<DataManager>.Instance.player.topHonor)
        {
            isOpen = true;
        }
        else
        {
            name.text = "명성 " + heroBase.requirementHonor + "\n달성";
        }

        if (isOpen)
        {
            name.text = heroBase.name;
            heroBodyImage.color = Color.white;
        }
        else
        {
            heroBodyImage.color = Color.black;
        }
    }

    public void SetHeroBase(HeroBase heroBase)
    {
        this.heroBase = heroBase;
		heroBodyImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetHeroSprite(heroBase.heroId, 1);

        UpdatedHonorEvent();
    }

    public void touchedInfoButton()
    {
        if (heroBase != null && isOpen)
        {
            // A fresh Hero is built at the player's current honor so the info panel can display
            // it.
            SceneSingleton<BottomPanel>.Instance.ShowCharacterInfoPanel(new Hero(heroBase.heroId, SceneSingleton<DataManager>.Instance.player.honor, false));
        }
    }
}
