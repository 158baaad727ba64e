/*
 * Shows a tappable alert for one hero or monster. SetCreature stores the target, activates the
 * button, picks the hp bar colour and portrait, and restarts a polling coroutine. Every 0.1
 * seconds the coroutine rescales the hp bar. For a hero it shows the floor name and hides the
 * button once the hero is gone, dead or heading to town; for a monster it greys the portrait while
 * it is dead. Touching the button scrolls the tower to the target's floor.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class AlertButton : MonoBehaviour
{
    public Image creatureImage;
    public Datas.Creature targetCreature;
    public Image hp;
	public Text floorText;

	void Awake()
    {

    }

    void OnEnable()
    {
        Datas.Player.UpdatedUpgardeLevelEvent += UpdatedUpgardeLevelEvent;
    }

    void OnDisable()
    {
        Datas.Player.UpdatedUpgardeLevelEvent -= UpdatedUpgardeLevelEvent;
        // With the target cleared, the upgrade handler ignores events until SetCreature assigns a
        // new creature.
        targetCreature = null;
    }

    void UpdatedUpgardeLevelEvent(string key, double level)
    {
        // Only monster alerts use the DevilHead upgrade sprite, so only they are redrawn when that
        // level changes.
        if (targetCreature != null && targetCreature is Datas.Monster)
        {
            if (key == "DevilHead")
            {
                SetCreature(targetCreature);
            }
        }
    }

    public void TouchedAlertButton()
    {
        SceneSingleton<TowerScroll>.Instance.MoveToFloor(targetCreature.floor);
    }

    public void SetCreature(Datas.Creature creature)
    {
        targetCreature = creature;
        // Activating here runs OnEnable, which subscribes this button to upgrade level events.
        gameObject.SetActive(true);

		floorText.text = string.Empty;

        if (creature is Datas.Hero)
        {
            hp.color = HeroSprite.HpColor;
            creatureImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetHeroSprite(((Datas.Hero)creature).heroId, 1);
        }
        else
        {
			Datas.UpgradeBase upgradeData = Datas.UpgradeBase.GetUpgradeBase("DevilHead", false);
			creatureImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetUpgradeSprite(upgradeData.keyName, upgradeData.currentLevel);
			hp.color = MonsterSprite.HpColor;
        }

        // Stopping by name before starting keeps a single polling loop per button, even when
        // SetCreature is called again from the upgrade handler.
        StopCoroutine("CheckIsDead");
        StartCoroutine("CheckIsDead");
    }

    IEnumerator CheckIsDead()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.1f);

            // Skipping hpMax of zero avoids a division by zero; otherwise the bar's x scale is the
            // remaining hp fraction.
            if (targetCreature.hpMax != 0)
            {
                hp.transform.localScale = new Vector3((float)(targetCreature.hp / targetCreature.hpMax), 1, 1);
            }

            if (targetCreature is Datas.Hero)
            {
				floorText.text = Datas.Floor.GetFloorName(targetCreature.floor);

                if (targetCreature.sprite == null || targetCreature.status == Datas.Creature.Status.Dead || targetCreature.status == Datas.Creature.Status.GoToTown)
                {
                    // Deactivating stops this coroutine and runs OnDisable, which unsubscribes and
                    // clears the target.
                    gameObject.SetActive(false);
                }
            }
            else
            {
                // Dead monster alerts stay visible, drawn grey instead of being hidden.
                if (targetCreature.status == Datas.Creature.Status.Dead)
                {
                    creatureImage.color = Color.gray;
                }
                else
                {
                    creatureImage.color = Color.white;
                }
            }
        }
    }
}
