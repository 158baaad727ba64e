/*
 * A floating hp, mp and status panel that follows a creature's transform. Create takes an object
 * from TowerCanvas and sizes it to the creature's world height. UpdateGameObject lays out the bars
 * and buff slots for a Monster or a Hero, then FixedUpdate refreshes level, bar fills, buff
 * visibility and the monster build or tomb progress from the creature data. Nothing updates while
 * creature is null.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CreatureUI : FollowTransformUI
{
	public Image hpImage;
	public Image mpImage;
	public Text levelText;
	public Datas.Creature creature;
	public Transform progessTransform;
	public Image progressImage, progressFillImage;
	public Sprite tombSprite;
	public Image buffBackImage;
	public Image[] buffImages;
	
	public Transform top;

	private Vector2 oriParentSize;
	private Vector2 oriChildSize;
	
	public static CreatureUI Create (Datas.Creature creature, Transform targetTransform, Vector2 size)
	{
		GameObject obj = SceneSingleton<TowerCanvas>.Instance.InstantiateCreatureUI();
		CreatureUI creatureUI = obj.GetComponent<CreatureUI>();
		creatureUI.targetTransform = targetTransform;
		creatureUI.creature = creature;
		
		obj.SetActive(true);
		
		((RectTransform)obj.transform).sizeDelta = new Vector2(((RectTransform)obj.transform).sizeDelta.x, size.y * SceneSingleton<TowerCanvas>.Instance.worldToCanvas.y);
		
		return creatureUI;
	}
	
	void Awake ()
	{
		top = transform.Find("Top");
		oriParentSize = ((RectTransform)hpImage.transform.parent).sizeDelta;
		oriChildSize = ((RectTransform)hpImage.transform).sizeDelta;
	}
	
	public void UpdateGameObject ()
	{
		if(creature == null)
			return;

		// Hiding the progress first makes the FixedUpdate call below run its setup branch again
		// when build or death progress applies.
		progessTransform.gameObject.SetActive(false);
		
		// Mirrors the progress bar by floor parity times direction, the same product the creature
		// uses for wall handling.
		progessTransform.localScale = new Vector3(((creature.floor % 2 == 0) ? 1 : -1) * creature.direction, 1f, 1f);
		
		if(creature is Datas.Monster)
		{
			Datas.Monster monster = (Datas.Monster)creature;
			((RectTransform)hpImage.transform.parent).sizeDelta = new Vector2(100, oriParentSize.y);
			((RectTransform)hpImage.transform).sizeDelta = new Vector2(94f, oriParentSize.y - 8f);
			hpImage.color = MonsterSprite.HpColor;
			mpImage.gameObject.SetActive(false);

			// Monster buff slots show one sprite per active buff in order; slots beyond the buff
			// count are hidden, and extra buffs get no slot.
			for(int i = 0; i < buffImages.Count(); ++i)
			{
				if(i < monster.activedBuffs.Count)
				{
					buffImages[i].sprite = PrefabSingleton<ResourceManager>.Instance.GetBuffSprite(monster.activedBuffs[i].ToString());
					buffImages[i].gameObject.SetActive(true);
				}
				else
				{
					buffImages[i].gameObject.SetActive(false);
				}
			}
		}
		
		if(creature is Datas.Hero)
		{
			Datas.Hero hero = (Datas.Hero)creature;
			((RectTransform)hpImage.transform.parent).sizeDelta = new Vector2(45, oriParentSize.y);
			((RectTransform)hpImage.transform).sizeDelta = new Vector2(39f, oriChildSize.y);
			((RectTransform)mpImage.transform).sizeDelta = new Vector2(39f, oriChildSize.y);
			mpImage.gameObject.SetActive(true);

			hpImage.color = hero.isLegend ? HeroSprite.LegendHpColor : HeroSprite.HpColor;
            // Heroes use fixed slots 0, 1 and 2 for attack, defence and heal; FixedUpdate shows
            // each one while its remaining delay is above 0.
            buffImages[0].sprite = PrefabSingleton<ResourceManager>.Instance.GetBuffSprite(Datas.HeroBase.BuffType.Attack.ToString());
			buffImages[1].sprite = PrefabSingleton<ResourceManager>.Instance.GetBuffSprite(Datas.HeroBase.BuffType.Defence.ToString());
			buffImages[2].sprite = PrefabSingleton<ResourceManager>.Instance.GetBuffSprite(Datas.HeroBase.BuffType.Heal.ToString());
		}
		
		FixedUpdate();
	}
	
	void OnEnable ()
	{
		progressImage.sprite = progressFillImage.sprite = null;
	}

	void FixedUpdate ()
	{
		if(creature == null)
			return;

		// Skips the refresh rather than divide by a zero hpMax.
		if(creature.hpMax == 0)
			return;
		
		levelText.text = "LV." + creature.level;
		// Bars scale horizontally by the ratio, capped at 1 so values above the maximum stay
		// inside the frame.
		float hpRatio = (float)(creature.hp / creature.hpMax);
		if(hpRatio > 1f)
			hpRatio = 1f;

		hpImage.transform.localScale = new Vector3(hpRatio, 1f, 1f);

		if(creature.mpMax > 0)
		{
			float mpRatio = (float)creature.mp / (float)creature.mpMax;
			
			if(mpRatio > 1f)
				mpRatio = 1f;
		
			mpImage.transform.localScale = new Vector3(mpRatio, 1f, 1f);
		}

		if(creature is Datas.Hero)
		{
			Datas.Hero hero = (Datas.Hero)creature;
			for(int i = 0; i < hero.remainBuffDelays.Count(); ++i)
			{
				if(buffImages.Count()-1 >= i)
				{
					bool enable = hero.remainBuffDelays[i] > 0;
					if(buffImages[i].gameObject.activeSelf != enable)
					{
						buffImages[i].gameObject.SetActive(enable);
					}
				}
			}
		}
		else if(creature is Datas.Monster)
		{
			Datas.Monster monster = (Datas.Monster)creature;
			if(creature.remainBuildDelay != 0)
			{
				if(!progessTransform.gameObject.activeSelf)
				{
					progessTransform.gameObject.SetActive(true);
					progressImage.sprite = null;
					progressFillImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetMonsterSprite(monster.monsterId);
					progressFillImage.color = new Color(0,0,0);
				}
				
				// Build progress fills as the delay runs out: buildDelay 10 with 4 left gives 0.6,
				// drawn as a black-tinted monster sprite.
				progressFillImage.fillAmount = 1f - creature.remainBuildDelay / creature.buildDelay;
			}
			else
			{
				// The tomb timer appears only after the damage delay has run out, filled by the
				// remaining share of deadDelay.
				if(monster.remainDeadDelay != 0 && monster.creatureSprite.damagedDelayTime == 0)
				{
					if(!progessTransform.gameObject.activeSelf)
					{
						progessTransform.gameObject.SetActive(true);
						progressImage.sprite = progressFillImage.sprite = tombSprite;
						progressFillImage.color = new Color(1f, 1f, 1f);
					}
					
					progressFillImage.fillAmount = monster.remainDeadDelay / monster.deadDelay;
				}
				else
				{
					if(progessTransform.gameObject.activeSelf)
					{
						progessTransform.gameObject.SetActive(false);
						progressImage.sprite = progressFillImage.sprite = null;
					}
				}
			}
		}

		// The buff backdrop shows only while at least one of the first three slots is visible, so
		// buffImages needs at least three entries.
		if(buffImages[0].gameObject.activeSelf || buffImages[1].gameObject.activeSelf || buffImages[2].gameObject.activeSelf)
		{
			buffBackImage.enabled = true;
		}
		else
		{
			buffBackImage.enabled = false;
		}

	}

	public void TouchedCreatureEvent()
	{
		creature.sprite.OnMouseDownEvent(Vector3.zero);
	}
}
