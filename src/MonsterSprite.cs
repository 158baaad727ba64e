/*
 * The base behaviour for monster sprites. It binds a Datas.Monster to its renderer and animator
 * and runs its life cycle. A Damaged monster at 0 HP dies unless an Undead roll revives it; a Dead
 * one counts down remainDeadDelay and then returns to Idle at full HP. It regenerates HP and tries
 * a Heal spell every second, steals treasure keys, and hits heroes it touches. SetActive binds
 * monster and starts two coroutines by name; SetDeactive stops them before clearing monster, which
 * both coroutines read. SpellBuff is the single buff roll used by combat, theft, healing and
 * revival. Speech is muted while the monster popup shows this monster.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Datas;
using CodeStage.AntiCheat.ObscuredTypes;

public class MonsterSprite : CreatureSprite
{
    public static Color HpColor = new Color(0.2f, 0.8f, 0.2f, 1f);

    public Datas.Monster monster;
    public SpriteRenderer spriteRenderer;
    public AudioSource audioSource;

    protected override void InitObjects()
    {
        audioSource = GetComponent<AudioSource>();

        base.InitObjects();
    }

    protected override void Update()
    {
        // An unbound sprite skips both the life-cycle logic and base.Update.
        if (monster == null)
        {
            return;
        }

        if (monster.status == Datas.Creature.Status.Dead)
        {
            // The countdown uses frame time. Example: deadDelay 5 means about 5 seconds later HP
            // refills, status returns to Idle, and UpdateGameObject clears the Dead animation
            // flag.
            monster.remainDeadDelay -= Time.deltaTime;
            if (monster.remainDeadDelay <= 0)
            {
                monster.remainDeadDelay = 0;
                monster.hp = monster.hpMax;
                this.creature.status = Datas.Creature.Status.Idle;
                UpdateGameObject();
            }
        }
        else if (monster.status == Datas.Creature.Status.Damaged)
        {
            if ((double)creature.hp <= 0)
            {
                // A successful Undead roll refills HP instead of killing the monster. Status stays
                // Damaged, so this check repeats until the hit delay ends.
                if (SpellBuff(BuffBase.Type.Undead))
                {
                    monster.hp = monster.hpMax;
                }
                else
                {
                    monster.remainDeadDelay = monster.deadDelay;
                    creature.status = Datas.Creature.Status.Dead;
                    animator.SetBool("Dead", true);
                }
            }
            else if (damagedDelayTime == 0)
            {
                this.creature.status = Datas.Creature.Status.Idle;
            }
        }

        if (monster.isPlay())
        {
            Say(Datas.Script.Type.Common, null, 3f, 0.02f, 3f, false);
        }

        base.Update();
    }

    public override Vector2 GetWorldSize()
    {
        // Height comes from the rendered bounds, while width is fixed at 1.
        Vector3 size = spriteRenderer.bounds.size;
        size.x = 1;
        return size;
    }

    public override void SetActive(Datas.Unit unit)
    {
        monster = (Datas.Monster)unit;
        spriteRenderer = bodyTransform.Find("Body").GetComponent<SpriteRenderer>();
        // Only Normal monsters get their art by monsterId; other types keep the renderer's
        // existing sprite. The color reset clears any tint left from earlier use.
        if (monster.type == Datas.MonsterBase.Type.Normal)
        {
            spriteRenderer.sprite = ResourceManager.Instance.GetMonsterSprite(monster.monsterId);
        }
        spriteRenderer.color = Color.white;

        base.SetActive(unit);

        // Both coroutines are started by name so SetDeactive can stop them by name.
        StartCoroutine("OneSecondLoop");
        StartCoroutine("SayInformation");
    }

    public override void SetDeactive()
    {
        StopCoroutine("OneSecondLoop");
        StopCoroutine("SayInformation");

        monster = null;

        base.SetDeactive();
    }

    IEnumerator OneSecondLoop()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);

            // The heal spell is tried even while dead; SpellBuff itself checks isPlay before
            // healing anyone.
            SpellBuff(Datas.BuffBase.Type.Heal);

            if (creature.status != Datas.Creature.Status.Dead)
            {
                // Regeneration is a fraction of max HP per second: 1% for the Devil and 0.7% for
                // others, each scaled by 1 + upgrade value. Example: hpMax 1000 with a MonsterHeal
                // value of 0.5 gives 0.0105 × 1000 = 10.5 HP each second.
                double healPerSecond = 0;
                if (monster.type == Datas.MonsterBase.Type.Devil)
                {
                    healPerSecond = 0.01f;
                    healPerSecond *= 1d + Datas.UpgradeBase.GetUpgradeBase("DevilHeal", false).GetValue(-1);
                }
                else
                {
                    healPerSecond = 0.007f;
                    healPerSecond *= 1d + Datas.UpgradeBase.GetUpgradeBase("MonsterHeal", false).GetValue(-1);
                }

                monster.AddHp((double)monster.hpMax * healPerSecond);
            }
        }
    }

    IEnumerator SayInformation()
    {
        // A random first wait of 0 to 180 seconds staggers monsters, so info lines do not all
        // start together. After that, a line is tried every 180 seconds.
        yield return new WaitForSeconds(Random.value * 3f * 60);
        while (true)
        {
            yield return new WaitForSeconds(3f * 60f);
            if (monster.isPlay())
            {
                Say(Datas.Script.Type.Info, null, 0f, 0.3f, 5f, false);
            }
        }
    }

    public void StartBuffAnimation(Datas.BuffBase.Type buffType)
    {
        buffEffectSpriteRenderer.sprite = ResourceManager.Instance.GetBuffSprite(buffType.ToString());

        // The Buff animation plays only when a sprite exists for this buff's name.
        if (buffEffectSpriteRenderer.sprite != null)
        {
            animator.SetTrigger("Buff");
        }
    }

    public void AddBuff(Datas.BuffBase.Type buffType, Datas.Monster buildMonster = null)
    {
        // The animation plays only when the buff is newly gained, comes from a build monster with
        // the same buffType, and is MegaMorph or Cognation. monster.AddBuff runs in every case.
        if (monster.IsBuff(buffType) == false)
        {
            if (buildMonster != null && buffType == buildMonster.buffType)
            {
                if (buffType == BuffBase.Type.MegaMorph || buffType == BuffBase.Type.Cognation)
                {
                    StartBuffAnimation(buffType);
                }
            }
        }

        monster.AddBuff(buffType);
    }

    public bool SpellBuff(Datas.BuffBase.Type buffType)
    {
        bool bResult = false;
        if (buffType == Datas.BuffBase.Type.Heal)
        {
            // On a successful roll by a playing monster, one random monster on the same floor that
            // is alive and below max HP is healed. The amount is this monster's hpMax times the
            // Heal power. Example: hpMax 500 and power 0.1 heal 50. The animation plays on the
            // healed monster, and the result is true only if someone was healed.
            if (monster.ThrowBuffDice(buffType))
            {
                if (monster.isPlay())
                {
                    var monsters = dataManager.player.GetUnits<Datas.Monster>(monster.floor, false);
                    var healMonsters = monsters.FindAll(target => target.isPlay() && (double)target.hp > 0 && (double)target.hp < (double)target.hpMax);
                    if (healMonsters.Count > 0)
                    {
                        int index = Random.Range(0, healMonsters.Count);
                        healMonsters[index].AddHp((double)monster.hpMax * Datas.BuffBase.GetBuffBase(BuffBase.Type.Heal).GetPower());
                        ((MonsterSprite)healMonsters[index].sprite).StartBuffAnimation(buffType);
                        bResult = true;
                    }
                }
            }
        }
        else
        {
            // For every other buff, the result is the dice roll, and a success animates this
            // monster.
            bResult = monster.ThrowBuffDice(buffType);
            if (bResult)
            {
                StartBuffAnimation(buffType);
            }
        }

        return bResult;
    }

    public bool TakePocketPick(Datas.Player.Treasure treasureType, float dice = 0.05f, double value = 1)
    {
        // The roll succeeds when dice is at least Random.value, so the default 0.05 gives about a
        // 5% chance. Example: value 1 doubles to 2 on a floor with grade above 0, then to 4 if the
        // StealKey roll succeeds.
        if (dice >= Random.value)
        {
            if(dataManager.player.GetFloor(monster.floor).grade > 0)
            {
                value *= 2;
            }

			if (treasureType == Datas.Player.Treasure.TreasureKey)
            {
                if (SpellBuff(Datas.BuffBase.Type.StealKey))
                {
                    value *= 2;
                }
                // Only keys add to stealTreasureKey. Gold just shows its floating amount after 0.3
                // seconds. A successful roll returns true for any treasure type.
                monster.stealTreasureKey += value;
                StartCoroutine(TreasureUp(0, value, treasureType));
            }

			if (treasureType == Datas.Player.Treasure.Gold)
			{
				StartCoroutine(TreasureUp(0.3f, value, treasureType));
			}

			return true;
        }

        return false;
    }

    protected IEnumerator TreasureUp(float delay, double price, Datas.Player.Treasure treasureType)
    {
        yield return new WaitForSeconds(delay);
        if (treasureType == Datas.Player.Treasure.Gold)
        {
            // The sound is picked by treasure type before the floating amount appears above the
            // monster.
            audioSource.PlayOneShot(ResourceManager.Instance.GetAudioClip("GoldUp"));
        }
        else if (treasureType == Datas.Player.Treasure.TreasureKey)
        {
            audioSource.PlayOneShot(ResourceManager.Instance.GetAudioClip("KeyUp"));
        }

        GoldUpUI.GoldUp(topPointTransform, price, treasureType);
    }

    protected override void CompleteBuild()
    {
        // The floor's monster buffs are initialised with this monster before the base build
        // completes.
        dataManager.InitMonsterBuff(creature.floor, monster);

        base.CompleteBuild();
    }

    public override void UpdateGameObject()
    {
        spriteRenderer.gameObject.SetActive(monster.isPlay());

        // MegaMorph enlarges only Normal monsters, by 1.4 times.
        if (monster.IsBuff(BuffBase.Type.MegaMorph) && monster.type == MonsterBase.Type.Normal)
        {
            transform.localScale = Vector3.one * 1.4f;
        }
        else
        {
            transform.localScale = Vector3.one;
        }

        if (monster.status == Datas.Creature.Status.Dead)
        {
            animator.SetBool("Dead", true);
        }
        else
        {
            // Clearing a pending Damage trigger keeps a queued hit animation from playing after
            // revival.
            animator.ResetTrigger("Damage");
            animator.SetBool("Dead", false);
        }

        base.UpdateGameObject();
    }

    public override void TakeDamage(double attack)
    {
        // The base decides the status. The 0.5-second hit delay and animation apply only if the
        // hit left the monster Damaged.
        base.TakeDamage(attack);

        if (creature.status == Datas.Creature.Status.Damaged)
        {
            damagedDelayTime = 0.5f;
            animator.SetTrigger("Damage");
        }
    }

    public virtual void TakeDamageWithHero(double attack, HeroSprite heroSprite)
    {
        // Each hero hit first tries a key steal at the default odds and then applies damage. The
        // line spoken depends on HP after the damage.
        TakePocketPick(Datas.Player.Treasure.TreasureKey);
        TakeDamage(attack);

        if ((double)monster.hp > 0)
        {
            Say(Datas.Script.Type.Fight, heroSprite.hero.heroId, 0f, 0.1f, 3f, false);
        }
        else
        {
            Say(Datas.Script.Type.Dead, heroSprite.hero.heroId, 0f, 0.1f, 3f, false);
        }
    }

    public override void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.tag == "Hero")
        {
            var heroSprite = other.gameObject.GetComponent<HeroSprite>();
            if (heroSprite.hero.isPlay() && monster.isPlay())
            {
                // The monster attacks only when it stands to the right of the hero (larger x). A
                // successful Power roll passes the larger argument set to TakeDamageWithMonster.
                if (monster.x > heroSprite.hero.x)
                {
                    var attack = monster.GetAttack();
                    if (attack > 0)
                    {
                        if (SpellBuff(BuffBase.Type.Power))
                        {
                            heroSprite.TakeDamageWithMonster(monster.GetAttack(), this, 1.5f, 9f, 135f);
                        }
                        else
                        {
                            heroSprite.TakeDamageWithMonster(monster.GetAttack(), this, 0.5f, 3f, 135f);
                        }

                        if ((double)heroSprite.hero.hp > 0)
                        {
                            // Because of the else-if chain, at most one desire is drained per
                            // contact. Each SpellBuff call rolls and may animate, so Toilet is
                            // tried only if Food fails, and Rest only if both fail.
                            if (SpellBuff(Datas.BuffBase.Type.Food))
                            {
                                heroSprite.hero.AddDesireValue(Datas.Hero.Desire.Food, -BuffBase.GetBuffBase(Datas.BuffBase.Type.Food).GetPower());
                            }
                            else if (SpellBuff(Datas.BuffBase.Type.Toilet))
                            {
                                heroSprite.hero.AddDesireValue(Datas.Hero.Desire.Toilet, -BuffBase.GetBuffBase(Datas.BuffBase.Type.Toilet).GetPower());
                            }
                            else if (SpellBuff(Datas.BuffBase.Type.Rest))
                            {
                                heroSprite.hero.AddDesireValue(Datas.Hero.Desire.Rest, -BuffBase.GetBuffBase(Datas.BuffBase.Type.Rest).GetPower());
                            }

                            // Checking mp first avoids a StealMp roll against an empty pool. The
                            // result is then clamped at 0.
                            if ((float)heroSprite.hero.mp > 0f && SpellBuff(Datas.BuffBase.Type.StealMp))
                            {
                                heroSprite.hero.mp = (float)heroSprite.hero.mp - BuffBase.GetBuffBase(Datas.BuffBase.Type.StealMp).GetPower();
                                if ((float)heroSprite.hero.mp < 0f)
                                {
                                    heroSprite.hero.mp = 0f;
                                }
                            }
                        }
                        else
                        {
                            Say(Datas.Script.Type.Win, heroSprite.hero.heroId, 0f, 0.1f, 3f, false);
                        }
                    }
                }
            }
        }

        // The base trigger handling runs for every collider, whether or not this attack path ran.
        base.OnTriggerEnter2D(other);
    }

    public override void Say(Script.Type type, string targetId, float elapseTime, float diceValue, float sayDelay = 3f, bool overwrite = false)
    {
        // While the popup shows this monster, its speech is muted.
        if (SceneSingleton<TowerCanvas>.Instance.monsterPopupUI.monster != monster)
        {
            base.Say(type, targetId, elapseTime, diceValue, sayDelay, overwrite);
        }
    }

    public void ShowMonsterPopup()
    {
        SceneSingleton<TowerCanvas>.Instance.monsterPopupUI.Show(monster, topPointTransform);
    }

    public override void OnMouseDownEvent(Vector3 mousePoint)
    {
        // Clicking the monster whose popup is already open closes it. Otherwise current speech
        // stops and the popup opens.
        if (SceneSingleton<TowerCanvas>.Instance.monsterPopupUI.monster == monster)
        {
            SceneSingleton<TowerCanvas>.Instance.monsterPopupUI.Hide();
            return;
        }

        StopSay();
        ShowMonsterPopup();
    }
}
