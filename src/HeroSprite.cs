/*
 * Runs a hero's on-screen life in the tower on top of CreatureSprite, using the Datas.Hero that
 * SetActive binds. Each frame, Update counts down buff timers and advances the hero's state:
 * queueing behind a structure, walking to and using a seat, or recovering from a hit. It also
 * drains desires and shows icons for the low ones. Trigger callbacks feed that loop: a WaitingLine
 * collider can enlist the hero through FollowStructure, while floor, monster, smoke and lightning
 * colliders apply landing, attacks and damage. PrepareSeatEvent, PerformSeatEvent, EndSeatEvent
 * and IdleSeatEvent move the seat through Prepare, Perform, End and Idle, and each clears
 * isWaitingAnimation so Update can go on. SetDeactive stops the chatter loop that SetActive
 * started and releases any structure before dropping the hero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HeroSprite : CreatureSprite
{
    public static Color HpColor = new Color(1f, 1f, 0.2f, 1f);
    public static Color LegendHpColor = new Color(1f, 0f, 0f, 1f);

    /// <summary>
    /// Scale factors: UpdateGameObject applies MiniSize once per mini level, and applies LegendSize
    /// only to legends that are not mini. Only the x and y parts are used, so depth scale stays at
    /// 1.
    /// </summary>
    public static Vector3 LegendSize = new Vector3(1.3f, 1.3f, 1f);
    public static Vector3 MiniSize = new Vector3(0.7f, 0.7f, 1f);

    /// <summary>
    /// Set from the unit passed to SetActive, which is also handed to the base class, and cleared
    /// in SetDeactive. Update returns at once while it is null.
    /// </summary>
    public Datas.Hero hero;

    /// <summary>
    /// SetActive fills both top renderers with sprites looked up by heroId. GetWorldSize measures
    /// only top0, and the freeze renderer is switched on and off every frame from the Freeze buff.
    /// </summary>
    public SpriteRenderer top0SpriteRenderer = null;
    public SpriteRenderer top1SpriteRenderer = null;
    public SpriteRenderer footSpriteRenderer = null;
    public SpriteRenderer freezeSpriteRenderer = null;

    /// <summary>
    /// Hides the base field. InitObjects fills it from this object's AudioSource, and it plays the
    /// attack, portal and gold sounds.
    /// </summary>
    public new AudioSource audioSource = null;

    /// <summary>
    /// Indexed by the numeric value of Datas.Hero.Desire. Its order must follow that enum, and it
    /// needs at least hero.desires.Count entries, or the icon loop in Update goes out of range.
    /// </summary>
    public List<Sprite> desireIcons = new List<Sprite>();
    public List<Sprite> footSprites = new List<Sprite>();

    private SpriteRenderer desireIconSpriteRenderer;

    public int clickCount = 0;

    /// <summary>
    /// A watchdog: the status seen last frame, and the seconds it has stayed the same. Any status
    /// held for more than 10 seconds, Walk included, forces StopToIdle.
    /// </summary>
    public Datas.Creature.Status freezeStatus;
    public float freezeDelay = 0f;

    /// <summary>
    /// isInStructureAnimation is set by the seat events and cleared by IdleSeatEvent.
    /// isWaitingAnimation is set when Update fires an animator trigger, which pauses the
    /// InStructure branch until a seat event clears it.
    /// </summary>
    public bool isInStructureAnimation = false;
    public bool isWaitingAnimation = false;

    /// <summary>
    /// A scratch list rebuilt every frame. SetSpeedRatio also reads its count to slow a needy hero.
    /// </summary>
    private List<Sprite> currentDesireIcons = new List<Sprite>();

    public bool hasTargetStructure
    {
        get
        {
            return creature.targetStructure != null;
        }
    }

    public StructureSprite targetStructureSprite
    {
        get
        {
            if (!hasTargetStructure)
            {
                return null;
            }
            return creature.targetStructure.structureSprite;
        }
    }
    /// <summary>
    /// The seat this structure gave the creature. It is null with no structure, and Update also
    /// treats a null seat for a present structure as a reason to go idle.
    /// </summary>
    public StructureSeat targetStructureSeat
    {
        get
        {
            if (!hasTargetStructure)
            {
                return null;
            }
            return targetStructureSprite.GetStructureSeat(creature);
        }
    }

    protected override void InitObjects()
    {
        // Requires a child named DesireIcon with a SpriteRenderer; without it this line throws.
        // Both lookups run before base.InitObjects.
        desireIconSpriteRenderer = transform.FindChild("DesireIcon").GetComponent<SpriteRenderer>();
        audioSource = GetComponent<AudioSource>();
        base.InitObjects();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    /// <summary>
    /// Clears the Talk animation flag that the text overload of Say sets.
    /// </summary>
    public override void StopSay()
    {
        animator.SetBool("Talk", false);
        base.StopSay();
    }

    public override void Say(string text, float delay)
    {
        // Speech is suppressed while the popup shows this hero; OnMouseDownEvent also calls
        // StopSay before opening it.
        if (SceneSingleton<TowerCanvas>.Instance.heroPopupUI.hero != hero)
        {
            animator.SetBool("Talk", true);
            base.Say(text, delay);
        }
    }

    /// <summary>
    /// Same popup gate as the text overload, but this one leaves the Talk flag untouched.
    /// </summary>
    public override void Say(Datas.Script.Type type, string targetId, float elapseTime, float diceValue, float sayDelay = 3f, bool overwrite = false)
    {
        if (SceneSingleton<TowerCanvas>.Instance.heroPopupUI.hero != hero)
        {
            base.Say(type, targetId, elapseTime, diceValue, sayDelay, overwrite);
        }
    }

    public override void TakeDamage(double attack)
    {
        base.TakeDamage(attack);
    }
    
    /// <summary>
    /// After the delay, freezes only a hero that still exists, is in play and is not already
    /// frozen, so overlapping hits neither stack nor restart the freeze. A speed ratio of 0 halts
    /// movement, and SetBuff then starts the timed Freeze that Update counts down.
    /// </summary>
    IEnumerator StartIce(float delay, float seconds)
    {
        yield return new WaitForSeconds(delay);
        if (hero != null && hero.isPlay() && !hero.IsBuff(Datas.HeroBase.BuffType.Freeze))
        {
            SetSpeedRatio(0f);
            SetBuff(Datas.HeroBase.BuffType.Freeze, seconds);
        }
    }

    /// <summary>
    /// The coroutine belongs to this component, so the freeze is applied later through this sprite,
    /// not at once.
    /// </summary>
    public void TakeIce(float delay, float seconds)
    {
        StartCoroutine(StartIce(delay, seconds));
    }

    /// <summary>
    /// A Teleport-type hero may dodge the whole hit through SpellBuff, which then casts the
    /// teleport instead. The knockback, delay, speech and Rest loss below happen only if the hero
    /// is in Damaged status after base.TakeDamage.
    /// </summary>
    public void TakeDamageWithMonster(double attack, MonsterSprite targetMonster = null, float damagedDelay = 0.5f, float force = 3f, float angle = 135f)
    {
        if (SpellBuff(Datas.HeroBase.BuffType.Teleport))
        {
            return;
        }

        base.TakeDamage(attack);

        if (creature.status == Datas.Creature.Status.Damaged)
        {
            if (force > 0f)
            {
                // Rotates the right vector by the angle; 135 degrees gives about (-0.707, 0.707),
                // back and up. x is then multiplied by the normalized lossy scale's x, which for
                // scale (1,1,1) is about 0.577 and for (-1,1,1) about -0.577. With force 3 the
                // impulse is about (-1.22, 2.12), applied at the collider's left edge at mid
                // height.
                Vector3 direction = Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.right;
                direction.x *= transform.lossyScale.normalized.x;
                myRigidbody2D.AddForceAtPosition(direction * force, new Vector2(myCollider2D.bounds.min.x, myCollider2D.bounds.center.y), ForceMode2D.Impulse);
            }
            // The recovery delay is set only for a living hero; Update's Damaged branch waits for
            // it to reach 0 before idling.
            if (creature.hp > 0)
            {
                damagedDelayTime = damagedDelay;
            }
            if (targetMonster != null)
            {
                if (creature.hp > 0)
                {
                    // Speech choice: Win if the monster is already at 0 hp, Fight if it still
                    // lives, or Dead if the hero fell. Dead speech overwrites any current line and
                    // lasts 2 seconds, not 3.
                    if (targetMonster.monster.hp == 0)
                    {
                        Say(Datas.Script.Type.Win, targetMonster.monster.monsterId, 0f, 0.1f, 3f, false);
                    }
                    else
                    {
                        Say(Datas.Script.Type.Fight, targetMonster.monster.monsterId, 0f, 0.1f, 3f, false);
                    }
                }
                else
                {
                    Say(Datas.Script.Type.Dead, targetMonster.monster.monsterId, 0f, 0.1f, 2f, true);
                }
            }
            // Every hit that leaves the hero Damaged costs 0.4 of the Rest desire.
            hero.AddDesireValue(Datas.Hero.Desire.Rest, -0.4f);
        }
    }

    //애니메이션 이벤트
    public void FinishedDeadAnimation()
    {
        // Marks the data Dead at once, then after half a second releases any structure and
        // deactivates the sprite.
        creature.status = Datas.Creature.Status.Dead;
        StartCoroutine(StartDeactive());
    }

    IEnumerator StartDeactive()
    {
        yield return new WaitForSeconds(0.5f);

        RemoveTargetStructure();

        SetDeactive();
    }

    public override Vector2 GetWorldSize()
    {
        Vector2 size = top0SpriteRenderer.bounds.size; // 이미지는 유니티에서 Unit으로 그려진다. 뷰에 그려지는것이 아니다.

        return size;
    }

    /// <summary>
    /// The Dead animator flag guards this method, so the quest count, reputation and the gold and
    /// honor rewards are granted once per death even if several paths call it. Gold rises at 0.2 s
    /// and honor at 0.5 s.
    /// </summary>
    public void SetToDead()
    {
        if (!animator.GetBool("Dead"))
        {
            animator.SetBool("Dead", true);

            SceneSingleton<Datas.DataManager>.Instance.player.AddQuestValue(Datas.QuestBase.KeyName.HeroDead, 1);
            SceneSingleton<Datas.DataManager>.Instance.player.AddReputation(1);

            StartCoroutine(TreasureUp(0.2f, hero.GetDieGoldWithFloor(), Datas.Player.Treasure.Gold));
            StartCoroutine(TreasureUp(0.5f, hero.GetDieExpWithFloor(), Datas.Player.Treasure.Honor));
        }
    }

    protected override void Update()
    {
        if(hero == null)
        {
            return;
        }

        //버프의 시간을 처리해준다.
        for (int i = 0; i < hero.remainBuffDelays.Count; i++)
        {
            // Infinite timers, the SetBuff default, are never counted down. Finite ones clamp at
            // 0; for example, 0.01 left with a 0.016 s frame gives -0.006, which is stored as 0.
            float remainBuffDelay = hero.remainBuffDelays[i];

            if (remainBuffDelay != float.PositiveInfinity && remainBuffDelay > 0)
            {
                remainBuffDelay -= Time.deltaTime;
                if (remainBuffDelay < 0f)
                {
                    remainBuffDelay = 0f;
                }
                hero.remainBuffDelays[i] = remainBuffDelay;
            }
        }

        if (hero.IsBuff(Datas.HeroBase.BuffType.Freeze))
        {
            freezeSpriteRenderer.enabled = true;
        }
        else
        {
            freezeSpriteRenderer.enabled = false;
        }

        // Example: status stuck at Following for 10.1 seconds makes freezeDelay exceed 10, so the
        // hero is reset to idle, which also releases its structure. The frame ends there.
        if (freezeStatus == hero.status)
        {
            freezeDelay += Time.deltaTime;

            if(freezeDelay > 10)
            {
                freezeDelay = 0;
                StopToIdle();
                return;
            }
        }
        else
        {
            freezeStatus = hero.status;
            freezeDelay = 0;
        }

        // The structure went away mid-animation, so the hero drops back to idle instead of acting
        // on a missing seat.
        if (isInStructureAnimation && !hasTargetStructure)
        {
            isInStructureAnimation = false;
            StopToIdle();
            return;
        }

        if (hero.status == Datas.Creature.Status.Following)
        {
            Datas.Creature followingTargetCreature = GetFollowing();
            if(followingTargetCreature != null)
            {
                // Stands one collider width behind the creature ahead, on the side facing this
                // hero. For example, with the creature ahead at x 5, this hero at x 3 and a width
                // of 0.8, targetX becomes 4.2.
                hero.targetX = followingTargetCreature.x + (followingTargetCreature.x > creature.x ? -1 : 1) * myCollider2D.bounds.size.x;
            }
            else
            {
                if(hasTargetStructure)
                {
                    // First in line: head for the structure's entry point. With no structure at
                    // all, the hero goes idle instead.
                    hero.targetX = targetStructureSprite.entryPoint.x;
                }
                else
                {
                    StopToIdle();
                }
            }
            MoveToTarget(Time.deltaTime);
        }
        else if (hero.status == Datas.Creature.Status.InStructure && !isWaitingAnimation)
        {
            if (targetStructureSeat == null)
            {
                StopToIdle();
                return;
            }

            // While the seat is Idle, the hero walks to it. The seat's world position is converted
            // into the parent's local space because hero x values are local.
            if(targetStructureSeat.seatState == StructureSeat.SeatState.Idle)
            {
                hero.targetX = transform.parent.InverseTransformPoint(targetStructureSeat.transform.position).x;
                MoveToTarget(Time.deltaTime);

                if (creature.isArrivedTarget())
                {
                    isWaitingAnimation = true;
                    // The trigger is named after the structure's animation type.
                    // isWaitingAnimation stops it from firing again every frame until
                    // PrepareSeatEvent clears the flag.
                    animator.SetTrigger(targetStructureSprite.animationType.ToString());
                }
            }
            else
            {
                if (targetStructureSeat.seatState == StructureSeat.SeatState.Perform)
                {
                    // The tower gate gives no desire; the hero leaves as soon as the seat
                    // performs.
                    if (hero.targetStructure.type == Datas.StructureBase.Type.TowerGate)
                    {
                        isWaitingAnimation = true;
                        animator.SetTrigger("Idle");
                        return;
                    }

                    if (hero.targetStructure.type == Datas.StructureBase.Type.Toilet)
                    {
                        // The desire rises by increasePerSecond times frame time times game speed.
                        // With a rate of 1 and game speed 2, going from 1 to the threshold of 5
                        // takes 2 seconds, after which the Idle trigger ends the visit.
                        hero.AddDesireValue(Datas.Hero.Desire.Toilet, creature.targetStructure.increasePerSecond * Time.deltaTime * SceneSingleton<Datas.DataManager>.Instance.player.gameSpeed);

                        if(hero.desires[(int)Datas.Hero.Desire.Toilet] >= 5)
                        {
                            isWaitingAnimation = true;
                            animator.SetTrigger("Idle");
                            return;
                        }
                    }
                    else if (hero.targetStructure.type == Datas.StructureBase.Type.Food)
                    {
                        float value = creature.targetStructure.increasePerSecond * Time.deltaTime * SceneSingleton<Datas.DataManager>.Instance.player.gameSpeed;
                        hero.AddDesireValue(Datas.Hero.Desire.Food, value);
                        // Eating also drains the Toilet desire by a quarter of the Food gained.
                        hero.AddDesireValue(Datas.Hero.Desire.Toilet, -value / 4);

                        animator.SetBool("EatMouth", true);

                        if (hero.desires[(int)Datas.Hero.Desire.Food] >= 5)
                        {
                            isWaitingAnimation = true;
                            animator.SetBool("EatMouth", false);
                            animator.SetTrigger("Idle");
                            return;
                        }
                    }
                    else if (hero.targetStructure.type == Datas.StructureBase.Type.Rest)
                    {
                        float value = creature.targetStructure.increasePerSecond * Time.deltaTime * SceneSingleton<Datas.DataManager>.Instance.player.gameSpeed;
                        hero.AddDesireValue(Datas.Hero.Desire.Rest, value);

                        if(hero.desires[(int)Datas.Hero.Desire.Rest] >= 5)
                        {
                            isWaitingAnimation = true;
                            animator.SetTrigger("Idle");
                            return;
                        }
                    }
                    else if (hero.targetStructure.type == Datas.StructureBase.Type.Special)
                    {
                        if(hero.targetStructure.structureId == Datas.StructureBase.SpecialId.ToiletTrap.ToString())
                        {
                            // The trap fills Toilet at 70 percent of the structure's rate. When it
                            // reaches 5, a 30 percent roll plays the success animation, which
                            // makes the collider a trigger. OnTriggerExit2D then drops the hero to
                            // the floor below once it falls under its own floor.
                            hero.AddDesireValue(Datas.Hero.Desire.Toilet, creature.targetStructure.increasePerSecond * Time.deltaTime * SceneSingleton<Datas.DataManager>.Instance.player.gameSpeed * 0.7f);
                            if (hero.desires[(int)Datas.Hero.Desire.Toilet] >= 5)
                            {
                                isWaitingAnimation = true;

                                if (Random.value < 0.3f)
                                {
                                    hero.targetStructure.structureSprite.StartSuccessAnimation(delegate {
                                        myCollider2D.isTrigger = true;
                                        StopToIdle();
                                    });
                                }
                                else
                                {
                                    hero.targetStructure.structureSprite.StartFailAnimation(delegate {
                                        animator.SetTrigger("Idle");
                                    });
                                }
                            }
                        }
                        else if (hero.targetStructure.structureId == Datas.StructureBase.SpecialId.PoisonFood.ToString())
                        {
                            float value = creature.targetStructure.increasePerSecond * Time.deltaTime * SceneSingleton<Datas.DataManager>.Instance.player.gameSpeed * 0.7f;
                            hero.AddDesireValue(Datas.Hero.Desire.Food, value);
                            // The hp loss is hpMax / 5 * value / 4, that is, hpMax * value / 20.
                            // Filling Food by the full 5 costs a quarter of hpMax; for example, 25
                            // hp when hpMax is 100.
                            hero.AddHp(-(hero.hpMax / 5d * value) / 4d);

                            if (hero.hp <= 0)
                            {
                                isWaitingAnimation = true;
                                animator.SetTrigger("Idle");

                                // Death by poison goes through SetToDead; isWaitingAnimation stops
                                // this branch from running again.
                                SetToDead();
                            }
                            else
                            {
                                animator.SetBool("EatMouth", true);

                                if (hero.desires[(int)Datas.Hero.Desire.Food] >= 5)
                                {
                                    isWaitingAnimation = true;
                                    animator.SetTrigger("Idle");
                                    animator.SetBool("EatMouth", false);
                                    return;
                                }
                            }
                        }
                        else if (hero.targetStructure.structureId == Datas.StructureBase.SpecialId.MiniHero.ToString())
                        {
                            float value = creature.targetStructure.increasePerSecond * Time.deltaTime * SceneSingleton<Datas.DataManager>.Instance.player.gameSpeed * 0.7f;
                            hero.AddDesireValue(Datas.Hero.Desire.Rest, value);

                            if (hero.desires[(int)Datas.Hero.Desire.Rest] >= 5)
                            {
                                isWaitingAnimation = true;

                                if (Random.value < 0.3f)
                                {
                                    hero.targetStructure.structureSprite.StartSuccessAnimation(delegate {
                                        // On success the hero data shrinks one mini level, and
                                        // UpdateGameObject rescales the sprite to match.
                                        hero.MakeMini();
                                        UpdateGameObject();
                                        animator.SetTrigger("Idle");
                                    });
                                }
                                else
                                {
                                    hero.targetStructure.structureSprite.StartFailAnimation(delegate {
                                        animator.SetTrigger("Idle");
                                    });
                                }
                                return;
                            }
                        }
                        else if (hero.targetStructure.structureId == Datas.StructureBase.SpecialId.CopyHero.ToString())
                        {
                            animator.SetBool("EatMouth", true);

                            // Mp is refilled at mpMax * 0.2 times the structure rate, frame time,
                            // game speed and 0.7. The visit ends on the first frame AddMpValue
                            // returns false.
                            if (!hero.AddMpValue(hero.mpMax * 0.2f * creature.targetStructure.increasePerSecond * Time.deltaTime * SceneSingleton<Datas.DataManager>.Instance.player.gameSpeed * 0.7f))
                            {
                                animator.SetBool("EatMouth", false);
                                isWaitingAnimation = true;

                                if (Random.value < 0.3f)
                                {
                                    hero.targetStructure.structureSprite.StartSuccessAnimation(delegate {
                                        // The clone gets a fresh id, no target structure and Idle
                                        // status, so it does not share this hero's seat. It is
                                        // then spawned and sent walking.
                                        Datas.Hero data = (Datas.Hero)hero.DeepCopy();
                                        data.CreateId();
                                        data.targetStructureId = 0;
                                        data.status = Datas.Creature.Status.Idle;

                                        HeroSprite newHeroSprite = InstantiateSprite<HeroSprite>("Prefabs/Hero", data);
                                        
                                        newHeroSprite.WalkToEnd(0);

                                        animator.SetTrigger("Idle");
                                    });
                                }
                                else
                                {
                                    hero.targetStructure.structureSprite.StartFailAnimation(delegate {
                                        animator.SetTrigger("Idle");
                                    });
                                }
                                return;
                            }
                        }
                    }
                }
            }
        }
        else if (hero.status == Datas.Creature.Status.Damaged && !animator.GetBool("Dead"))
        {
            if(creature.hp <= 0)
            {
                SetToDead();
            }
            else if (damagedDelayTime == 0)
            {
                // The hero returns to idle only after the delay has run out and its vertical
                // velocity is near zero, meaning the knockback has landed. It also needs no
                // Defence or Attack cast this frame. Defence is rolled first, and Attack only if
                // Defence did not fire.
                if (Mathf.Abs(myRigidbody2D.velocity.normalized.y) <= 0.01f && !SpellBuff(Datas.HeroBase.BuffType.Defence) && !SpellBuff(Datas.HeroBase.BuffType.Attack))
                {
                    StopToIdle();
                }
            }
        }

        //All
        animator.speed = SceneSingleton<Datas.DataManager>.Instance.player.gameSpeed;
        // The constant drains per second, scaled by game speed, are Toilet 0.035, Food 0.07 and
        // Rest 0.02. At speed 1, Food falls from 5 to 1 in about 57 seconds.
        hero.AddDesireValue(Datas.Hero.Desire.Toilet, -Time.deltaTime * 0.035f * SceneSingleton<Datas.DataManager>.Instance.player.gameSpeed);
        hero.AddDesireValue(Datas.Hero.Desire.Food, -Time.deltaTime * 0.07f * SceneSingleton<Datas.DataManager>.Instance.player.gameSpeed);
        hero.AddDesireValue(Datas.Hero.Desire.Rest, -Time.deltaTime * 0.02f * SceneSingleton<Datas.DataManager>.Instance.player.gameSpeed);


        currentDesireIcons.Clear();
        // A desire at or below 1 adds its icon; several low desires take turns.
        for (int i = 0; i < hero.desires.Count; i++)
        {
            //욕구 아이콘 보여주기
            if (hero.desires[i] <= 1)
            {
                currentDesireIcons.Add(desireIcons[i]);
            }
        }

        if (currentDesireIcons.Count > 0)
        {
            desireIconSpriteRenderer.color = Color.white;

            //위치 놂추기
            desireIconSpriteRenderer.transform.localPosition = new Vector3(0, GetLocalSize().y + 0.2f, 0f);

            topPointTransform.localPosition = new Vector3(0, GetLocalSize().y + 0.4f, 0f);

            // Cycles the icons once per whole second; for example, at Time.time 7.4 with two
            // icons, 7 % 2 = 1 selects the second.
            int iconIndex = (int)Time.time % currentDesireIcons.Count;
            desireIconSpriteRenderer.sprite = currentDesireIcons[iconIndex];

            if (currentDesireIcons[iconIndex] == desireIcons[(int)Datas.Hero.Desire.Food])
            {
                // Asks for the speech that matches the icon now shown. Whether a line is actually
                // spoken is left to the base Say, which receives the same arguments every frame.
                Say(Datas.Script.Type.NeedFood, null, 3f, 0.1f, 3f, false);
            }
            else if (currentDesireIcons[iconIndex] == desireIcons[(int)Datas.Hero.Desire.Toilet])
            {
                Say(Datas.Script.Type.NeedToilet, null, 3f, 0.1f, 3f, false);
            }
            else if (currentDesireIcons[iconIndex] == desireIcons[(int)Datas.Hero.Desire.Rest])
            {
                Say(Datas.Script.Type.NeedRest, null, 3f, 0.1f, 3f, false);
            }
        }
        else
        {
            // The icon is hidden by a clear colour rather than by disabling the renderer, and the
            // top point drops back to the sprite's height.
            desireIconSpriteRenderer.color = Color.clear;

            topPointTransform.localPosition = new Vector3(0, GetLocalSize().y, 0);
        }

        // The base update runs last, after targetX and the state have been settled for this frame.
        base.Update();
    }

    public override void SetSpeedRatio(float ratio)
    {
        // Freeze forces the move speed to 0 after the base has set it, and a hero with any
        // low-desire icon moves at 70 percent. The Walk flag follows the requested ratio, not the
        // final speed.
        base.SetSpeedRatio(ratio);

        if (hero.IsBuff(Datas.HeroBase.BuffType.Freeze))
        {
            creature.currentMoveSpeed = 0f;
        }
        else if (currentDesireIcons.Count > 0)
        {
            creature.currentMoveSpeed *= 0.7f;
        }

        animator.SetBool("Walk", ratio >= 0.1f);
    }

    public override void ArrivedEndOfTower()
    {
        GoToTown();
    }

    public void EyesBlink(bool isBlink)
    {
        animator.SetBool("Blink", isBlink);
    }

    /// <summary>
    /// The sprites and the Dead flag are set from the data before base.SetActive. Local y and
    /// rotation are reset so no height or tilt from earlier physics carries over.
    /// </summary>
    public override void SetActive(Datas.Unit unit)
    {
        hero = (Datas.Hero)unit;

        top0SpriteRenderer.sprite = PrefabSingleton<ResourceManager>.Instance.GetHeroSprite(hero.heroId, 1);
        top1SpriteRenderer.sprite = PrefabSingleton<ResourceManager>.Instance.GetHeroSprite(hero.heroId, 2);

        animator.SetBool("Dead", hero.status == Datas.Creature.Status.Dead);

        transform.localPosition = new Vector3(transform.localPosition.x, 0, transform.localPosition.z);
        transform.rotation = Quaternion.AngleAxis(0, Vector3.forward);

        base.SetActive(unit);

        // Started by name so SetDeactive can stop it by the same name.
        StartCoroutine("OneSecondLoop");
    }
    
    public override void UpdateGameObject()
    {
        // Scale starts from one each call, so repeated calls do not compound. Two mini levels give
        // 0.7 * 0.7 = 0.49. A legend is enlarged to 1.3 only when not mini, but the legend alert
        // is raised either way.
        transform.localScale = Vector3.one;

        if (hero.miniCount > 0)
        {
            for (int i = 0; i < hero.miniCount; ++i)
            {
                transform.localScale = new Vector3(transform.localScale.x * MiniSize.x, transform.localScale.y * MiniSize.y, transform.localScale.z);
            }
        }
        else if (hero.isLegend)
        {
            transform.localScale = new Vector3(transform.localScale.x * LegendSize.x, transform.localScale.y * LegendSize.y, transform.localScale.z);
        }
        if (hero.isLegend)
        {
            SceneSingleton<TopPanel>.Instance.SetHeroAlert(hero);
        }

        base.UpdateGameObject();
    }

    public override void SetDeactive()
    {
        // The loop is stopped and the structure released while hero is still set, since
        // RemoveTargetStructure and the loop both use the data.
        StopCoroutine("OneSecondLoop");

        if (hero != null)
        {
            RemoveTargetStructure();
            hero = null;
        }

        base.SetDeactive();
    }

    /// <summary>
    /// Only the hero's own buffType can be cast, and only while it is in play, has mp and is not
    /// frozen; dice is the chance per call, 15 percent by default. A cast sets Spell status and
    /// fires the animation trigger. Mp is spent later in PerformSpell, not here.
    /// </summary>
    bool SpellBuff(Datas.HeroBase.BuffType buffType, float dice = 0.15f)
    {
        if (hero.buffType != buffType || !hero.isPlay() || hero.mp == 0)
        {
            return false;
        }

        if (hero.IsBuff(Datas.HeroBase.BuffType.Freeze))
        {
            return false;
        }

        if(buffType == Datas.HeroBase.BuffType.Teleport)
        {
            if (Random.value < dice)
            {
                hero.status = Datas.Creature.Status.Spell;
                EyesBlink(false);
                StartBuffAnimation(Datas.HeroBase.BuffType.Teleport);
                animator.SetTrigger("SpellTeleport");
                return true;
            }
        }
        else if(buffType == Datas.HeroBase.BuffType.Defence)
        {
            // Defence and Attack do not recast while that buff is still active; Teleport has no
            // such check.
            if (Random.value < dice && !hero.IsBuff(Datas.HeroBase.BuffType.Defence))
            {
                hero.status = Datas.Creature.Status.Spell;
                EyesBlink(false);
                animator.SetTrigger("SpellDefenceBuff");
                return true;
            }
        }
        else if(buffType == Datas.HeroBase.BuffType.Attack)
        {
            if (Random.value < dice && !hero.IsBuff(Datas.HeroBase.BuffType.Attack))
            {
                hero.status = Datas.Creature.Status.Spell;
                EyesBlink(false);
                animator.SetTrigger("SpellAttackBuff");
                return true;
            }
        }

        return false;
    }

    public void PerformSpell(string spellName)
    {
        if (hero.IsBuff(Datas.HeroBase.BuffType.Freeze))
        {
            return;
        }

        // Costs one mp, clamped at 0.
        hero.mp--;
        if (hero.mp < 0)
        {
            hero.mp = 0;
        }

        if (spellName == "SpellTeleport")
        {
            // Jumps 1.5 units in the facing direction. On the devil's floor, the jump is clamped
            // so the hero stops a half devil width plus one hero width short of it. For example, a
            // devil at x 10 with width 2 and a hero width of 1 give a limit of 8.
            float x = transform.localPosition.x + 1.5f * hero.direction;

            //명령어로 한층 올라가면 9층은 10층 주술사를 따라가는 경우가 발생한다.
            if(creature.floor == SceneSingleton<WorldManager>.Instance.devilSprite.monster.floor)
            {
                float limitX = SceneSingleton<WorldManager>.Instance.devilSprite.monster.x - (SceneSingleton<WorldManager>.Instance.devilSprite.GetWorldSize().x / 2f + GetWorldSize().x);
                
                if(x > limitX)
                {
                    x = limitX;
                }
            }

            transform.localPosition = new Vector3(x, transform.localPosition.y, transform.localPosition.z);
        }
        else if (spellName == "SpellDefenceBuff")
        {
            // Gives a 20-second Defence buff to every hero on this floor, caster included, through
            // each one's HeroSprite.
            List<Datas.Hero> heroes = SceneSingleton<Datas.DataManager>.Instance.player.GetUnits<Datas.Hero>(creature.floor, false);

            foreach (Datas.Hero target in heroes)
            {
                ((HeroSprite)target.sprite).SetBuff(Datas.HeroBase.BuffType.Defence, 20);
            }
        }
        else if (spellName == "SpellAttackBuff")
        {
            List<Datas.Hero> heroes = SceneSingleton<Datas.DataManager>.Instance.player.GetUnits<Datas.Hero>(creature.floor, false);
            
            foreach (Datas.Hero target in heroes)
            {
                ((HeroSprite)target.sprite).SetBuff(Datas.HeroBase.BuffType.Attack, 20);
            }
        }
    }

    public void EndSpell()
    {
        // Called when the spell ends, so the hero resumes walking.
        WalkToEnd(0);
    }

    public void StartBuffAnimation(Datas.HeroBase.BuffType buffType)
    {
        // The Buff trigger fires only if a sprite exists for that buff name.
        buffEffectSpriteRenderer.sprite = PrefabSingleton<ResourceManager>.Instance.GetBuffSprite(buffType.ToString());

        if (buffEffectSpriteRenderer.sprite != null)
        {
            animator.SetTrigger("Buff");
        }
    }

    /// <summary>
    /// With the default infinite time, Update never counts the buff down.
    /// </summary>
    public void SetBuff(Datas.HeroBase.BuffType buffType, float time = float.PositiveInfinity)
    {
        hero.SetBuff(buffType, time);

        StartBuffAnimation(buffType);
    }

    public override void OnTriggerEnter2D(Collider2D other)
    {
        if (unit == null)
        {
            return;
        }

        if (other.gameObject.tag == "Floor")
        {
            Datas.Floor floorData = other.gameObject.GetComponent<FloorSprite>().floor;

            // Landing on its own floor from above zeroes the height and makes the collider solid
            // again.
            if (floorData.floor == hero.floor)
            {
                if (transform.position.y > other.transform.position.y)
                {
                    creature.y = 0;

                    myCollider2D.isTrigger = false;
                }
            }
        }
        else if (other.gameObject.tag == "Monster")
        {
            MonsterSprite monsterSprite = other.gameObject.GetComponent<MonsterSprite>();

            // The hero strikes only a monster to its right, and only while both are in play.
            if (hero.isPlay() && monsterSprite.monster.isPlay() && hero.x < monsterSprite.monster.x)
            {
                audioSource.PlayOneShot(PrefabSingleton<ResourceManager>.Instance.GetAudioClip("Attack"));
                monsterSprite.TakeDamageWithHero(hero.GetAttack(), this);
            }
        }
        else if (other.gameObject.tag == "Lightning")
        {
            // Takes half the devil's attack, scaled by 1 plus the DevilHead upgrade value. For
            // example, an attack of 100 with a value of 0.2 gives 60.
            TakeDamageWithMonster(Datas.MonsterBase.GetMonsterBase(Datas.MonsterBase.DevilId).GetAttack() * 0.5 * (1d + Datas.UpgradeBase.GetUpgradeBase("DevilHead").GetValue()));
        }
        else if (other.gameObject.tag == "IceSmoke")
        {
            Datas.UpgradeBase iceUpgrade = Datas.UpgradeBase.GetUpgradeBase("IcePet");
            // The upgrade's custom value at its current level acts as the chance to freeze, and
            // GetValue gives the freeze's length in seconds.
            if (iceUpgrade.GetCustomValue(iceUpgrade.currentLevel) >= Random.value)
            {
                TakeIce(0f, (float)iceUpgrade.GetValue());
            }
        }
        else if (other.gameObject.tag == "PoisonSmoke")
        {
            // Takes a quarter of current hp, with no recovery delay and a light push of force 1 at
            // 45 degrees, forward and up.
            TakeDamageWithMonster(hero.hp * 0.25d, null, 0f, 1f, 45f);
        }
        else if (other.gameObject.tag == "Structure")
        {
            if (!hasTargetStructure)
            {
                // Depth while passing a structure without using it: 4 behind the tower gate, 3 for
                // other structures.
                if(other.gameObject.name == "TowerGate")
                {
                    transform.position = new Vector3(transform.position.x, transform.position.y, 4f);
                }
                else
                {
                    transform.position = new Vector3(transform.position.x, transform.position.y, 3f);
                }
            }
        }
        else if (hero.direction > 0 && other.gameObject.name.Equals("WaitingLine") && !hasTargetStructure)
        {
            StructureSprite structureSprite = other.GetComponentInParent<StructureSprite>();

            if (structureSprite.structure.type == Datas.StructureBase.Type.TowerGate)
            {
                // A failed queue at the gate makes the hero turn round and leave.
                if (!FollowStructure(structureSprite))
                {
                    ReverseDirection();
                    WalkToEnd();
                }
            }
            else if (structureSprite.structure.type == Datas.StructureBase.Type.Toilet)
            {
                if (structureSprite.structure.GetUseDice(hero.desires[(int)Datas.Hero.Desire.Toilet]))
                {
                    FollowStructure(structureSprite);
                }
            }
            else if (structureSprite.structure.type == Datas.StructureBase.Type.Rest)
            {
                if (structureSprite.structure.GetUseDice(hero.desires[(int)Datas.Hero.Desire.Rest]))
                {
                    FollowStructure(structureSprite);
                }
            }
            else if (structureSprite.structure.type == Datas.StructureBase.Type.Food)
            {
                if (structureSprite.structure.GetUseDice(hero.desires[(int)Datas.Hero.Desire.Food]))
                {
                    FollowStructure(structureSprite);
                }
            }
            else if (structureSprite.structure.type == Datas.StructureBase.Type.Special)
            {
                if (structureSprite.structure.structureId == Datas.StructureBase.SpecialId.ToiletTrap.ToString())
                {
                    if (structureSprite.structure.GetUseDice(hero.desires[(int)Datas.Hero.Desire.Toilet]))
                    {
                        FollowStructure(structureSprite);
                    }
                }
                else if (structureSprite.structure.structureId == Datas.StructureBase.SpecialId.PoisonFood.ToString())
                {
                    if (structureSprite.structure.GetUseDice(hero.desires[(int)Datas.Hero.Desire.Food]))
                    {
                        FollowStructure(structureSprite);
                    }
                }
                else if (structureSprite.structure.structureId == Datas.StructureBase.SpecialId.MiniHero.ToString())
                {
                    if (structureSprite.structure.GetUseDice(hero.desires[(int)Datas.Hero.Desire.Rest]))
                    {
                        FollowStructure(structureSprite);
                    }
                }
                else if (structureSprite.structure.structureId == Datas.StructureBase.SpecialId.CopyHero.ToString())
                {
                    if (hero.mp <= hero.mpMax / 3f)
                    {
                        FollowStructure(structureSprite);
                    }
                }
            }

            // After joining, the depth is set by the door type: side doors use 4, others 3.
            if (hasTargetStructure)
            {
                if(targetStructureSprite.doorType == StructureSprite.DoorType.Side)
                {
                    transform.position = new Vector3(transform.position.x, transform.position.y, 4f);
                }
                else
                {
                    transform.position = new Vector3(transform.position.x, transform.position.y, 3f);
                }
            }
        }
        
        base.OnTriggerEnter2D(other);
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (unit == null)
        {
            return;
        }

        // Leaving its own floor downward while the collider is a trigger, as after the trap, the
        // hero mirrors its x, becomes solid and moves down one floor.
        if (other.gameObject.tag == "Floor" && myCollider2D.isTrigger)
        {
            Datas.Floor floorData = other.gameObject.GetComponent<FloorSprite>().floor;

            if (floorData.floor == hero.floor)
            {
                if (transform.position.y < other.transform.position.y)
                {
                    creature.x *= -1;

                    myCollider2D.isTrigger = false;

                    MoveToFloor(floorData.floor - 1);
                }
            }
        }
        else if (other.gameObject.tag == "Structure" && !hasTargetStructure)
        {
            // Leaving a structure it was only passing restores the normal depth of 3.
            transform.position = new Vector3(transform.position.x, transform.position.y, 3f);
        }
    }

    public override bool MoveToFloor(int floor)
    {
        bool isSuccess = base.MoveToFloor(floor);

        if (isSuccess)
        {
            // Desires are checked 0.2 seconds after each successful floor change.
            StartCoroutine(CheckDesire());
        }
        
        return isSuccess;
    }

    IEnumerator CheckDesire()
    {
        yield return new WaitForSeconds(0.2f);

        // Skipped on the top floor. Otherwise, the first desire at or below 0 with no structure of
        // the same-named type on this floor sends the hero to town, with a red icon and a forced
        // Need line. Each Desire name must also be a StructureBase.Type name and, with a Need
        // prefix, a Script.Type name, or Enum.Parse throws.
        if(creature.floor < SceneSingleton<Datas.DataManager>.Instance.player.GetTopFloor())
        {
            foreach (Datas.Hero.Desire key in System.Enum.GetValues(typeof(Datas.Hero.Desire)))
            {

                if (hero.desires[(int)key] <= 0)
                {
                    if (!SceneSingleton<Datas.DataManager>.Instance.player.IsExistStructureType(creature.floor, creature.floor, (Datas.StructureBase.Type)System.Enum.Parse(typeof(Datas.StructureBase.Type), key.ToString())))
                    {
                        GoToTown();
                        desireIconSpriteRenderer.color = Color.red;
                        Say((Datas.Script.Type)System.Enum.Parse(typeof(Datas.Script.Type), "Need" + key.ToString()), null, 0, 1f, 3f, true);
                        break;
                    }
                }
            }
        }
    }

    public Datas.Creature GetFollowing()
    {
        if(creature.targetStructure == null)
        {
            return null;
        }
        return creature.targetStructure.structureSprite.GetFollowing(creature);
    }

    public bool FollowStructure(StructureSprite targetStructureSprite)
    {
        // On refusal, nothing changes and false is returned. On success, the structure is set as
        // the target, the creature is registered with its sprite and the status becomes Following.
        if (targetStructureSprite.CanFollow(hero))
        {
            creature.targetStructure = targetStructureSprite.structure;
            targetStructureSprite.AddFollowing(creature);
            creature.status = Datas.Creature.Status.Following;
            
            return true;
        }

        return false;
    }

    /// <summary>
    /// Unregisters the creature from the current structure if there is one, and always clears the
    /// reference.
    /// </summary>
    void RemoveTargetStructure()
    {
        if (targetStructureSprite != null)
        {
            targetStructureSprite.RemoveCreature(creature);
        }
        creature.targetStructure = null;
    }


    public override void StopToIdle()
    {
        // The structure is released before the Idle trigger and the base reset.
        RemoveTargetStructure();

        animator.SetTrigger("Idle");

        base.StopToIdle();
    }

    /// <summary>
    /// Stops movement, then lets the GoToTown animation play. GoToTownEndEvent then costs 3
    /// reputation and the hero's die exp in honor before deactivating.
    /// </summary>
    void GoToTown()
    {
        SetSpeedRatio(0f);
        creature.status = Datas.Creature.Status.GoToTown;
        animator.SetTrigger("GoToTown");
    }

    public void OpenPortalEvent()
    {
        audioSource.PlayOneShot(PrefabSingleton<ResourceManager>.Instance.GetAudioClip("Portal"));
    }
    
    public void GoToTownEndEvent()
    {
        SceneSingleton<Datas.DataManager>.Instance.player.AddReputation(-3);
        SceneSingleton<Datas.DataManager>.Instance.player.AddHonorExp(-hero.GetDieExp());
        SetDeactive();
    }

    IEnumerator OneSecondLoop()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);

            // The block is empty, but while walking the condition still rolls a Defence cast and,
            // if none fires, an Attack cast, once per second.
            if (hero.status == Datas.Creature.Status.Walk && !SpellBuff(Datas.HeroBase.BuffType.Defence) && !SpellBuff(Datas.HeroBase.BuffType.Attack))
            {
            }

            // On floor 0 the hero chats lobby lines at dice 0.3; elsewhere, only when not walking
            // and in play, it chats common lines.
            if (creature.floor == 0)
            {
                Say(Datas.Script.Type.Lobby, null, 3f, 0.3f, 3f, false);
            }
            else if (hero.status != Datas.Creature.Status.Walk && hero.isPlay())
            {
                Say(Datas.Script.Type.Common, null, 3f, 0.1f, 3f, false);
            }
        }
    }

    IEnumerator TreasureUp(float delay, double price, Datas.Player.Treasure treasureType)
    {
        yield return new WaitForSeconds(delay);
        if (treasureType == Datas.Player.Treasure.Gold)
        {
            // Only gold plays a sound; honor just shows the floating amount.
            audioSource.PlayOneShot(PrefabSingleton<ResourceManager>.Instance.GetAudioClip("GoldUp"));
        }
        GoldUpUI.GoldUp(topPointTransform, price, treasureType);
    }

    public void PrepareSeatEvent()
    {
        // The seat is entered: the Update wait ends and the hero counts as animating in a
        // structure. Lying or resting seated closes the eyes, and front doors move the hero to
        // depth 4.
        isWaitingAnimation = false;
        isInStructureAnimation = true;
        if (creature != null && targetStructureSeat)
        {
            targetStructureSeat.SetSeatState(StructureSeat.SeatState.Prepare);

            if(targetStructureSprite.animationType == StructureSprite.AnimationType.RestSit ||
                targetStructureSprite.animationType == StructureSprite.AnimationType.Lie)
            {
                EyesBlink(false);
            }

            if (targetStructureSprite.doorType == StructureSprite.DoorType.Front)
            {
                transform.position = new Vector3(transform.position.x, transform.position.y, 4f);
            }
        }
    }
    public void PerformSeatEvent()
    {
        isWaitingAnimation = false;
        isInStructureAnimation = true;
        // Speaks a line for the structure type, moves to depth 4 for front-side doors, and sets
        // the seat to Perform. Update's desire-filling branch watches for that state.
        if (creature != null && targetStructureSeat)
        {
            if (targetStructureSprite.structure.type == Datas.StructureBase.Type.Food)
            {
                Say(Datas.Script.Type.Food, null, 0, 0.2f, 3f, false);
            }
            else if (targetStructureSprite.structure.type == Datas.StructureBase.Type.Toilet)
            {
                Say(Datas.Script.Type.Toilet, null, 0, 0.2f, 3f, false);
            }
            else if (targetStructureSprite.structure.type == Datas.StructureBase.Type.Rest)
            {
                Say(Datas.Script.Type.Rest, null, 0, 0.2f, 3f, false);
            }

            if (targetStructureSprite.doorType == StructureSprite.DoorType.FrontSide)
            {
                transform.position = new Vector3(transform.position.x, transform.position.y, 4f);
            }
            targetStructureSeat.SetSeatState(StructureSeat.SeatState.Perform);
        }
    }
    public void EndSeatEvent()
    {
        isWaitingAnimation = false;
        isInStructureAnimation = true;

        // A dead hero neither pays nor scores.
        if (animator.GetBool("Dead"))
        {
            return;
        }

        if (creature != null && targetStructureSeat)
        {
            if (targetStructureSprite.structure.type != Datas.StructureBase.Type.TowerGate)
            {
                if (targetStructureSprite.structure.type == Datas.StructureBase.Type.Food)
                {
                    SceneSingleton<Datas.DataManager>.Instance.player.AddQuestValue(Datas.QuestBase.KeyName.HaveFood, 1);
				}
                else if (targetStructureSprite.structure.type == Datas.StructureBase.Type.Toilet)
                {
                    SceneSingleton<Datas.DataManager>.Instance.player.AddQuestValue(Datas.QuestBase.KeyName.HaveToilet, 1);
                }
                else if (targetStructureSprite.structure.type == Datas.StructureBase.Type.Rest)
                {
                    SceneSingleton<Datas.DataManager>.Instance.player.AddQuestValue(Datas.QuestBase.KeyName.HaveRest, 1);
                }
                else if (targetStructureSprite.structure.type == Datas.StructureBase.Type.Special)
                {
                    SceneSingleton<Datas.DataManager>.Instance.player.AddQuestValue(Datas.QuestBase.KeyName.HaveSpecial, 1);
                }
                // Every structure but the gate counts a quest step and gives 1 reputation.
                SceneSingleton<Datas.DataManager>.Instance.player.AddReputation(1);
            }

            double price = creature.targetStructure.usagePrice;
            double honorExp = targetStructureSprite.structure.honorExp;

            if(hero.heroId == Datas.HeroBase.HeroKartaId)
            {
                // The Karta hero pays and earns more. For example, an upgrade value of 0.5 turns a
                // price of 10 into 15, and honor is multiplied by the same 1.5.
                double multiplicator = 1 + Datas.UpgradeBase.GetUpgradeBase("HeroKarta").GetValue();
                price *= multiplicator;
                honorExp *= multiplicator;
            }

            creature.targetStructure.Pay(price);

            // Gold shows at once and honor 0.3 seconds later, then the seat goes to End.
            StartCoroutine(TreasureUp(0f, price, Datas.Player.Treasure.Gold));
            StartCoroutine(TreasureUp(0.3f, honorExp, Datas.Player.Treasure.Honor));

            targetStructureSeat.SetSeatState(StructureSeat.SeatState.End);
        }
    }
    public void IdleSeatEvent()
    {
        isWaitingAnimation = false;
        // Both flags are cleared here, and the eyes reopen unless the hero is dead.
        isInStructureAnimation = false;

        if (animator.GetBool("Dead"))
        {
            return;
        }
        EyesBlink(true);

        // A hero already in Idle status, for instance after the watchdog fired, just releases the
        // structure and walks on.
        if (creature.status == Datas.Creature.Status.Idle)
        {
            RemoveTargetStructure();
            WalkToEnd(0);
            return;
        }

        if (creature != null && targetStructureSeat)
        {
            if (targetStructureSprite.doorType == StructureSprite.DoorType.Front)
            {
                // Front-door seats return the hero to depth 3. The seat is reset before the
                // structure is released, since the seat is found through the structure.
                transform.position = new Vector3(transform.position.x, transform.position.y, 3f);
            }
            // A seat that is already Idle is left as it is.
            if(targetStructureSeat.seatState != StructureSeat.SeatState.Idle)
            {
                targetStructureSeat.SetSeatState(StructureSeat.SeatState.Idle);
            }
            RemoveTargetStructure();
            WalkToEnd(0);
        }
    }

    public void ShowHeroPopup()
    {
        SceneSingleton<TowerCanvas>.Instance.heroPopupUI.Show(hero, topPointTransform);
    }

    public override void OnMouseDownEvent(Vector3 mousePoint)
    {
        // Clicking toggles the popup: a different hero is shown with its speech stopped, and the
        // same hero hides it.
        if (SceneSingleton<TowerCanvas>.Instance.heroPopupUI.hero != hero)
        {
            StopSay();
            
            ShowHeroPopup();
        }
        else
        {
            SceneSingleton<TowerCanvas>.Instance.heroPopupUI.Hide();
        }
    }
}
