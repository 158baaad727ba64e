/*
 * A monster sprite for the devil. It draws head and body from the DevilHead and DevilBody upgrade
 * levels, redraws them when either level changes, and registers with TopPanel. Once a second it
 * may strike a hero with lightning or release poison smoke. Its death costs the player reputation
 * and honor.
 */
using UnityEngine;
using System.Collections;

public class DevilSprite : MonsterSprite 
{
	public PoisonSmoke poisonSmoke;
	public SpriteRenderer headSpriteRenderer;

	public override void SetActive (Datas.Unit unit )
	{
		// The data starts at the position where the sprite was placed, before the base setup runs.
		unit.x = transform.localPosition.x;
		
		base.SetActive(unit);
		
		headSpriteRenderer = transform.Find("Body/Head").GetComponent<SpriteRenderer>();
		UpdateSprites();
		SceneSingleton<TopPanel>.Instance.SetDevil(monster);
		StartCoroutine(RunMagicDice());
	}
	
	protected override void OnEnable ()
	{
		// The static event is unsubscribed in OnDisable, so a disabled devil keeps no handler.
		Datas.Player.UpdatedUpgardeLevelEvent += UpdatedUpgardeLevelEvent;
		base.OnEnable ();
	}
	
	protected override void OnDisable ()
	{
		Datas.Player.UpdatedUpgardeLevelEvent -= UpdatedUpgardeLevelEvent;
		base.OnDisable ();
	}

	void UpdatedUpgardeLevelEvent (string keyName, double level)
	{
		if(keyName == "DevilHead" || keyName == "DevilBody")
		{
			UpdateSprites();
		}
	}

	void UpdateSprites ()
	{
		headSpriteRenderer.sprite = PrefabSingleton<ResourceManager>.Instance.GetDevilSprite(Datas.UpgradeBase.GetUpgradeBase("DevilHead").currentLevel, true);
		spriteRenderer.sprite = PrefabSingleton<ResourceManager>.Instance.GetDevilSprite(Datas.UpgradeBase.GetUpgradeBase("DevilBody").currentLevel, false);
	}
	
	IEnumerator RunMagicDice ()
	{
		while(true)
		{
			yield return new WaitForSeconds(1f);
			
			if(creature.status != Datas.Creature.Status.Dead)
			{
				double dice = Datas.UpgradeBase.GetUpgradeBase("DevilLightningDice").GetValue();
				// Each check succeeds with chance 0.08 × (1 + dice): a dice value of 0.5 gives
				// 0.12, about one strike every eight seconds.
				if(0.08f * (1 + dice) >= UnityEngine.Random.value)
				{
					System.Collections.Generic.List<Datas.Hero> heros = SceneSingleton<Datas.DataManager>.Instance.player.GetUnits<Datas.Hero>(creature.floor, false);
					foreach(Datas.Hero hero in heros)
					{
						// Only the first hero on the devil's floor that is walking, idle or
						// damaged is struck; break limits each tick to one bolt.
						if(hero.status == Datas.Creature.Status.Walk || hero.status == Datas.Creature.Status.Idle || hero.status == Datas.Creature.Status.Damaged)
						{
							GameObject obj = PoolingSystem.Instance.InstantiateAPS("Lightning");
							obj.transform.SetParent(transform.parent);
							obj.transform.localPosition = hero.sprite.transform.localPosition + new Vector3(0, 0, -0.1f);
							break;
						}
					}
				}
				
				
				if(!poisonSmoke.gameObject.activeSelf)
				{
					double smokeDice = Datas.UpgradeBase.GetUpgradeBase("DevilPoisonSmokeDice").GetValue();
					if(0.08f * (1 + smokeDice) >= UnityEngine.Random.value)
					{
						poisonSmoke.gameObject.SetActive(true);
					}
				}
			}
		}
	}
	
	public override void TakeDamage (double attack)
	{
		base.TakeDamage (attack);
		
		if(monster.hp <= 0)
		{
			// When hp is 0 or less after the hit, int.MinValue is added to reputation and honor
			// exp drops by a fifth of nextHonorExp, so 1000 gives -200.
			SceneSingleton<Datas.DataManager>.Instance.player.AddReputation(int.MinValue);
			SceneSingleton<Datas.DataManager>.Instance.player.AddHonorExp(-(double)SceneSingleton<Datas.DataManager>.Instance.player.nextHonorExp / 5);
			SceneSingleton<TopPanel>.Instance.toastBanner.ShowToast(null, "마왕이 당했습니다!", "명성이 하락 하였습니다. 강한 몬스터를 배치하고 업그레이드에 힘쓰세요!", Color.red, Color.black);
		}
	}
}
