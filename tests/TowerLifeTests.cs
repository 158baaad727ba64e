/*
 * Drives the tower scene through its real objects: it calls collision, trigger and animation-event
 * handlers directly and advances simulated time with EngineHost, to check hero, monster, pet,
 * structure and reputation rules. The helpers build on each other. FirstHero waits for a spawned
 * hero and disables its spells, and Climb moves it up by simulated wall hits. Place and Build add
 * monsters and finished structures, and Seat takes a hero through a structure's queue into a seat.
 * Every test but the reputation-gauge one starts from World.ToTower and reads results off
 * World.Player. Many payouts only show after EngineHost.Run, so rewards are asserted after time
 * passes rather than right after the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Datas;
using UnityEngine;
using Xunit;

public class TowerLifeTests
{
	/// <summary>
	/// Read from the scene singleton on each access; the tests use it for floor0, devilSprite and
	/// as the parent transform passed to GoldUp.
	/// </summary>
	static WorldManager Wm { get { return SceneSingleton<WorldManager>.Instance; } }

	/// <summary>
	/// Waits up to 10 simulated seconds for the player's first hero and returns its sprite; the
	/// cast assumes every hero is drawn by a HeroSprite.
	/// </summary>
	static HeroSprite FirstHero()
	{
		Assert.True(EngineHost.RunUntil(() => World.Player.GetUnits<Hero>().Count > 0, 10), "no hero came");
		Hero hero = World.Player.GetUnits<Hero>()[0];
		// A hero with mana may start a spell at random each second, and only an animation event would end it: none fires here.
		hero.mp = 0;
		return (HeroSprite)hero.sprite;
	}

	// The hero walks into the far wall of each floor as the physics would report it.
	static void Climb(HeroSprite hs, int floor)
	{
		// Even floors get a RightWall hit and odd floors a LeftWall hit, so Climb(hs, 2) from
		// floor 0 sends RightWall, then LeftWall; the cap of four hits makes a hit that never
		// raises the floor fail the assert below instead of looping forever.
		for (int i = 0; i < 4 && hs.hero.floor < floor; i++)
			hs.OnCollisionEnter2D(new Collision2D { gameObject = new GameObject(hs.hero.floor % 2 == 0 ? "RightWall" : "LeftWall") });
		Assert.Equal(floor, hs.hero.floor);
	}

	/// <summary>
	/// The Monster constructor takes the inverse of built, so built = false yields an unfinished
	/// monster, which the damage test shows neither deals nor takes damage.
	/// </summary>
	static MonsterSprite Place(string id, int floor, float x, bool built = true)
	{
		return UnitSprite.InstantiateSprite<MonsterSprite>("Prefabs/Monster", new Monster(id, floor, x, !built));
	}

	static StructureSprite Build(string id, int floor, float x)
	{
		// A zero build delay makes the structure usable at once; the CanFollow test shows that a
		// delay of 1 makes it refuse every follower.
		var s = new Structure(id, floor, x) { remainBuildDelay = 0 };
		return StructureSprite.InstantiateSprite(s);
	}

	// The hero in need meets the waiting line, queues, walks to a seat and starts using it as its animation events say.
	static void Seat(HeroSprite hs, StructureSprite ss, Hero.Desire need)
	{
		// A desire of 0.5 gives the hero a reason to join the structure's queue; Seat only ever
		// uses Food here.
		hs.hero.desires[(int)need] = 0.5f;
		// One trigger entry is not relied on to make the hero join, so entry is repeated until the
		// hero has a target, at most 50 times.
		for (int i = 0; i < 50 && !hs.hasTargetStructure; i++)
			hs.OnTriggerEnter2D(ss.waitingCollider);
		Assert.Same(ss.structure, hs.hero.targetStructure);
		Assert.Equal(Creature.Status.Following, hs.hero.status);
		// Walking from the queue to the seat happens only as simulated time passes, so up to 10
		// seconds are run before the seat is checked.
		Assert.True(EngineHost.RunUntil(() => hs.isWaitingAnimation, 10), "hero never reached a seat");
		Assert.Equal(Creature.Status.InStructure, hs.hero.status);
		// The engine fires no animation events here, so these two calls play the seat animation's
		// events in their order.
		hs.PrepareSeatEvent();
		hs.PerformSeatEvent();
	}

	[Fact]
	public void HeroSpawnsClimbsFightsAndDiesForGoldAndHonor()
	{
		World.ToTower();
		Player p = World.Player;
		HeroSprite hs = FirstHero();
		Hero hero = hs.hero;
		Assert.Equal(0, hero.floor);
		Assert.Equal(Creature.Status.Walk, hero.status);
		Climb(hs, 1);
		// The monster stands one unit ahead of the hero on the hero's floor, so the two meet at
		// once.
		MonsterSprite ms = Place("1", 1, hero.x + 1);
		double monsterHp = ms.monster.hp;
		// The hero's trigger meeting the monster's collider is the hero's attack, so the monster's
		// hp must drop.
		hs.OnTriggerEnter2D(ms.myCollider2D);
		Assert.True(ms.monster.hp < monsterHp);
		double gold = p.gold, exp = p.honorExp, dieGold = hero.GetDieGoldWithFloor(), dieExp = hero.GetDieExpWithFloor();
		// A near-zero hp means a single monster hit kills the hero.
		hero.hp = 0.001;
		ms.OnTriggerEnter2D(hs.myCollider2D);
		// Gold, honor, reputation and the HeroDead quest are only updated after time runs; a
		// second is enough for all of them.
		EngineHost.Run(1);
		Assert.Equal(gold + dieGold, p.gold, 6);
		Assert.Equal(exp + dieExp, p.honorExp, 6);
		Assert.Equal(1, p.reputation);
		Assert.Equal(1, p.GetQuestValue(QuestBase.KeyName.HeroDead));
		// The end of the death animation is what removes the hero from the player's units, once
		// another second has run.
		hs.FinishedDeadAnimation();
		EngineHost.Run(1);
		Assert.DoesNotContain(hero, p.units);
	}

	[Fact]
	public void HeroEscapingTheTopCostsReputationAndHonorAndLetsTheNextOneIn()
	{
		World.ToTower();
		Player p = World.Player;
		HeroSprite hs = FirstHero();
		Hero hero = hs.hero;
		// Twelve seconds with one hero alive checks that no second hero spawns while the first is
		// still in the tower.
		EngineHost.Run(12);
		Assert.Single(p.GetUnits<Hero>());
		Climb(hs, 2);
		// On the top floor tried here, a RightWall hit does not raise the floor any further; it
		// sends the hero toward town instead.
		hs.OnCollisionEnter2D(new Collision2D { gameObject = new GameObject("RightWall") });
		Assert.Equal(2, hero.floor);
		Assert.Equal(Creature.Status.GoToTown, hero.status);
		// Traced: reputation goes from 10 to 7, so an escape costs 3. Honor falls by GetDieExp,
		// the value without the floor bonus.
		p.reputation = 10;
		p.honorExp = 5;
		double dieExp = hero.GetDieExp();
		hs.GoToTownEndEvent();
		Assert.Equal(7, p.reputation);
		Assert.Equal(5 - dieExp, p.honorExp, 6);
		Assert.DoesNotContain(hero, p.units);
		// Removing the escaped hero lets a new one spawn within 10 seconds.
		Assert.True(EngineHost.RunUntil(() => p.GetUnits<Hero>().Count == 1, 10), "no hero after the escape");
	}

	[Fact]
	public void HeroRewardIsPaidOnceAndDamageLandsOnlyInPlay()
	{
		World.ToTower();
		Player p = World.Player;
		HeroSprite hs = FirstHero();
		Hero hero = hs.hero;
		Climb(hs, 1);
		double hp = hero.hp;
		// While the hero is heading to town, TakeDamage leaves its hp unchanged.
		hero.status = Creature.Status.GoToTown;
		hs.TakeDamage(5);
		Assert.Equal(hp, (double)hero.hp);
		hero.status = Creature.Status.Walk;
		// With an unfinished monster, neither side's trigger changes either one's hp.
		MonsterSprite building = Place("1", 1, hero.x + 1, false);
		hs.OnTriggerEnter2D(building.myCollider2D);
		building.OnTriggerEnter2D(hs.myCollider2D);
		Assert.Equal(building.monster.hpMax, building.monster.hp);
		Assert.Equal(hp, (double)hero.hp);
		double dieGold = hero.GetDieGoldWithFloor();
		// At zero hp, TakeDamage still leaves the hero walking; the death goes through SetToDead.
		hero.hp = 0;
		hs.TakeDamage(5);
		Assert.Equal(Creature.Status.Walk, hero.status);
		// SetToDead twice and a later Damaged status still pay one death. Gold equals exactly one
		// reward, so the player starts this test with no gold, and quest and reputation are each
		// 1.
		hs.SetToDead();
		hs.SetToDead();
		hero.status = Creature.Status.Damaged;
		EngineHost.Run(1);
		Assert.Equal(dieGold, p.gold, 6);
		Assert.Equal(1, p.GetQuestValue(QuestBase.KeyName.HeroDead));
		Assert.Equal(1, p.reputation);
	}

	[Fact]
	public void HeroQueuesUsesAFacilityAndPays()
	{
		World.ToTower();
		Player p = World.Player;
		HeroSprite hs = FirstHero();
		Hero hero = hs.hero;
		// With GateGoldUp at level 1, UpdateFromBase sets the gate's usage price to 11.
		p.upgradeLevels["GateGoldUp"] = 1;
		Structure gate = p.GetUnits<Structure>(0).Single(s => s.type == StructureBase.Type.TowerGate);
		gate.UpdateFromBase();
		Assert.Equal(11, gate.usagePrice, 6);
		var gs = (StructureSprite)gate.sprite;
		// Meeting the gate puts the hero behind it.
		hs.OnTriggerEnter2D(gs.GetComponent<Collider2D>());
		Assert.Equal(4, hs.transform.position.z);
		Seat(hs, gs, Hero.Desire.Food);
		// After the seat events, the hero shows its waiting animation again before the end and
		// idle events finish the use.
		Assert.True(EngineHost.RunUntil(() => hs.isWaitingAnimation, 10), "hero never paid at the gate");
		hs.EndSeatEvent();
		hs.IdleSeatEvent();
		EngineHost.Run(0.5f);
		// Half a second later the gate's price and honor have been paid. Unlike the restaurant
		// below, the gate adds no HaveFood quest and no reputation.
		Assert.Equal((11d, gate.honorExp, 0, 0), ((double)p.gold, (double)p.honorExp, p.GetQuestValue(QuestBase.KeyName.HaveFood), p.reputation));
		Assert.Equal((11d, 1L), (gate.totalIncome, gate.totalUse));
		Assert.Equal(Creature.Status.Walk, hero.status);

		Climb(hs, 1);
		StructureSprite ss = Build("Restaurant", 1, hero.x + 2);
		Seat(hs, ss, Hero.Desire.Food);
		Assert.True(EngineHost.RunUntil(() => hs.isWaitingAnimation, 10), "hero never ate");
		// After eating, desires[0] holds 5.
		Assert.Equal(5, hero.desires[0]);
		double gold = p.gold, exp = p.honorExp, price = ss.structure.usagePrice, honor = ss.structure.honorExp;
		hs.EndSeatEvent();
		hs.IdleSeatEvent();
		// The end and idle events clear the target and resume walking at once, while payment lands
		// only after half a second.
		Assert.Null(hero.targetStructure);
		Assert.Equal(Creature.Status.Walk, hero.status);
		EngineHost.Run(0.5f);
		Assert.Equal(gold + price, p.gold, 6);
		Assert.Equal(exp + honor, p.honorExp, 6);
		Assert.Equal(1, p.GetQuestValue(QuestBase.KeyName.HaveFood));
		Assert.Equal(1, p.reputation);
		Assert.Equal(price, ss.structure.totalIncome);
		Assert.Equal(1, ss.structure.totalUse);

		// A full gate queue turns the hero back.
		for (int i = 0; i < 6; i++)
			gs.AddFollowing(new Hero { x = hero.x + 1 - i * 0.1f });
		hs.OnTriggerEnter2D(gs.waitingCollider);
		Assert.Equal((false, -1), (hs.hasTargetStructure, hero.direction));
	}

	[Fact]
	public void PoisonFoodCanKillAndTheDeadHeroPaysOnlyItsDeathReward()
	{
		World.ToTower();
		Player p = World.Player;
		HeroSprite hs = FirstHero();
		Climb(hs, 1);
		StructureSprite ss = Build("PoisonFood", 1, hs.hero.x + 2);
		Seat(hs, ss, Hero.Desire.Food);
		double dieGold = hs.hero.GetDieGoldWithFloor();
		// A hundredth of hp lets the poison kill within the 2-second wait.
		hs.hero.hp = 0.01;
		Assert.True(EngineHost.RunUntil(() => hs.hero.hp == 0, 2), "poison never hurt");
		// Ending the seat of a dead hero pays only the death reward: no HaveSpecial quest and no
		// counted use of the structure.
		hs.EndSeatEvent();
		EngineHost.Run(1);
		Assert.Equal(dieGold, p.gold, 6);
		Assert.Equal(1, p.GetQuestValue(QuestBase.KeyName.HeroDead));
		Assert.Equal(0, p.GetQuestValue(QuestBase.KeyName.HaveSpecial));
		Assert.Equal(0, ss.structure.totalUse);
	}

	// A trap's success makes the hero a trigger: leaving its floor from below drops it, mirrored, onto the floor
	// under it, and landing there from above turns its collisions back on.
	[Fact]
	public void TrappedHeroFallsThroughItsFloorAndLandsOnTheOneBelow()
	{
		World.ToTower();
		HeroSprite hs = FirstHero();
		Climb(hs, 1);
		float x = hs.hero.x;
		Collider2D floor1 = World.Player.GetFloor(1).sprite.GetComponent<Collider2D>(), floor0 = Wm.floor0.GetComponent<Collider2D>();
		// A trap sets isTrigger, so it is set here by hand.
		hs.myCollider2D.isTrigger = true;
		// One unit below floor 1's collider means the hero leaves that floor from below.
		hs.transform.position = floor1.transform.position - new Vector3(0, 1, 0);
		// OnTriggerExit2D is not public, so it is invoked through reflection.
		typeof(HeroSprite).GetMethod("OnTriggerExit2D", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(hs, new object[] { floor1 });
		// Traced: the hero lands on floor 0, its x flips sign, and isTrigger is already off after
		// the exit.
		Assert.Equal((0, -x, false), (hs.hero.floor, hs.hero.x, hs.myCollider2D.isTrigger));
		hs.myCollider2D.isTrigger = true;
		// Starting at y = 1 and one unit above floor 0, meeting floor 0 resets y to 0 and turns
		// the trigger off.
		hs.hero.y = 1;
		hs.transform.position = floor0.transform.position + new Vector3(0, 1, 0);
		hs.OnTriggerEnter2D(floor0);
		Assert.Equal((0f, false), (hs.hero.y, hs.myCollider2D.isTrigger));
	}

	[Fact]
	public void CanFollowTakesOnlyHeroesBehindTheLastFollowerWithinCapacity()
	{
		World.ToTower();
		StructureSprite ss = Build("Toilet", 1, 0);
		var first = new Hero { x = 1 };
		// Traced: the first hero at x = 1 is taken, but x = 2, ahead of the last follower, is
		// refused. A hero heading to town is refused even behind. Five more at 0.9 down to 0.5 are
		// taken, filling six places, and a seventh is refused.
		Assert.True(ss.CanFollow(first));
		ss.AddFollowing(first);
		Assert.False(ss.CanFollow(new Hero { x = 2 }));
		Assert.False(ss.CanFollow(new Hero { x = 0, status = Creature.Status.GoToTown }));
		for (int i = 1; i < 6; i++)
		{
			var next = new Hero { x = 1 - i * 0.1f };
			Assert.True(ss.CanFollow(next));
			ss.AddFollowing(next);
		}
		Assert.False(ss.CanFollow(new Hero { x = -5 }));
		// Even with the followers cleared, a build delay above zero refuses followers.
		ss.structure.remainBuildDelay = 1;
		ss.structure.followers.Clear();
		Assert.False(ss.CanFollow(new Hero { x = -5 }));
	}

	[Fact]
	public void MonsterHitsHeroesStealsKeysHealsAndRevives()
	{
		World.ToTower();
		Player p = World.Player;
		HeroSprite hs = FirstHero();
		Hero hero = hs.hero;
		Climb(hs, 1);
		MonsterSprite ms = Place("1", 1, hero.x + 1);
		Monster monster = ms.monster;
		double hp = hero.hp;
		// The monster's trigger on the hero takes exactly GetAttack from the hero's hp.
		ms.OnTriggerEnter2D(hs.myCollider2D);
		Assert.Equal(hp - monster.GetAttack(), hero.hp, 6);
		// The monster is healed before each hero attack so that it survives; up to 400 tries are
		// made, since a key is not taken on every hit.
		for (int i = 0; i < 400 && monster.stealTreasureKey == 0; i++)
		{
			monster.hp = monster.hpMax;
			hs.OnTriggerEnter2D(ms.myCollider2D);
		}
		Assert.Equal(1, monster.stealTreasureKey);
		// Half hp and Idle status, with just over a second of time, let the stolen key reach the
		// player and the monster heal.
		monster.hp = monster.hpMax / 2;
		monster.status = Creature.Status.Idle;
		EngineHost.Run(1.1f);
		Assert.Equal(1d, (double)p.treasureKey);
		Assert.True(monster.hp > monster.hpMax / 2);
		monster.hp = 0.001;
		hs.OnTriggerEnter2D(ms.myCollider2D);
		// One step after the killing hit the monster is Dead, and within 11 seconds it is back to
		// Idle at full hp.
		EngineHost.Step();
		Assert.Equal(Creature.Status.Dead, monster.status);
		Assert.True(EngineHost.RunUntil(() => monster.status == Creature.Status.Idle, 11), "monster never revived");
		Assert.Equal(monster.hpMax, monster.hp);
	}

	[Fact]
	public void GradedFloorsDoubleHeroGoldHonorAndStolenKeys()
	{
		World.ToTower();
		Player p = World.Player;
		HeroSprite hs = FirstHero();
		Hero hero = hs.hero;
		Climb(hs, 1);
		MonsterSprite ms = Place("1", 1, 3);
		// On an ungraded floor one pick steals 1 key, and gold carries no floor bonus.
		ms.TakePocketPick(Player.Treasure.TreasureKey, 1f);
		Assert.Equal(1, ms.monster.stealTreasureKey);
		Assert.Equal(hero.GetDieGold(), hero.GetDieGoldWithFloor());
		// WallRemodeling raises floor 1 to grade 1. Death gold doubles but honor does not, and the
		// next pick steals 2 keys (1 to 3).
		UpgradeBase.GetUpgradeBase("WallRemodeling").LevelUp();
		Assert.Equal(1, (int)p.GetFloor(1).grade);
		Assert.Equal(2 * hero.GetDieGold(), hero.GetDieGoldWithFloor(), 6);
		Assert.Equal(hero.GetDieExp(), hero.GetDieExpWithFloor(), 6);
		ms.TakePocketPick(Player.Treasure.TreasureKey, 1f);
		Assert.Equal(3, ms.monster.stealTreasureKey);
		// PremiumRemodeling brings grade 2, which also doubles death honor.
		UpgradeBase.GetUpgradeBase("PremiumRemodeling").LevelUp();
		Assert.Equal(2, (int)p.GetFloor(1).grade);
		Assert.Equal(2 * hero.GetDieExp(), hero.GetDieExpWithFloor(), 6);
		MonsterSprite thief = Place("7", 1, 4);
		// With the StealKey buff, 60 picks on a grade-2 floor each take 2 or 4 keys, and both
		// amounts are seen.
		thief.monster.AddBuff(BuffBase.Type.StealKey);
		var takes = new HashSet<double>();
		for (int i = 0; i < 60; i++)
		{
			double before = thief.monster.stealTreasureKey;
			thief.TakePocketPick(Player.Treasure.TreasureKey, 1f);
			takes.Add(thief.monster.stealTreasureKey - before);
		}
		Assert.Equal(new[] { 2d, 4d }, takes.OrderBy(x => x));
		EngineHost.Run(0.2f);
		// After 0.2 seconds the stolen keys are the player's, so the player starts with none: 3
		// from the first monster plus the thief's.
		Assert.Equal(3 + thief.monster.stealTreasureKey, (double)p.treasureKey);
	}

	[Fact]
	public void InitMonsterBuffGivesEachKindOfBuffToTheRightMonsters()
	{
		World.ToTower();
		MonsterSprite goblin = Place("1", 1, 1), skull1 = Place("3", 1, 2), skull2 = Place("3", 1, 3), orc = Place("4", 1, 4);
		// This monster is unfinished and already holds a Heal buff when the buffs are handed out.
		MonsterSprite late = Place("1", 1, 5, false);
		late.monster.AddBuff(BuffBase.Type.Heal);
		SceneSingleton<DataManager>.Instance.InitMonsterBuff(1);
		// Traced: monster "1" gets nothing at first, each "3" gets MegaMorph and Cognation, and
		// "4" gets MegaMorph and Power. The unfinished one loses its Heal, and MegaMorph scales
		// height to 1.4.
		Assert.Empty(goblin.monster.activedBuffs.ToArray());
		Assert.Equal(new[] { BuffBase.Type.MegaMorph, BuffBase.Type.Cognation }, skull1.monster.activedBuffs.OrderBy(b => b).ToArray());
		Assert.Equal(new[] { BuffBase.Type.MegaMorph, BuffBase.Type.Cognation }, skull2.monster.activedBuffs.OrderBy(b => b).ToArray());
		Assert.Equal(new[] { BuffBase.Type.MegaMorph, BuffBase.Type.Power }, orc.monster.activedBuffs.OrderBy(b => b).ToArray());
		Assert.Empty(late.monster.activedBuffs.ToArray());
		Assert.Equal(1.4f, skull1.transform.localScale.y, 3);
		// Once the late monster is finished, it and monster "1" each hold MegaMorph only, and
		// monster "1" grows to 1.4 as well.
		Assert.True(EngineHost.RunUntil(() => late.monster.isPlay(), 12), "monster never built");
		Assert.Equal(new[] { BuffBase.Type.MegaMorph }, goblin.monster.activedBuffs.ToArray());
		Assert.Equal(new[] { BuffBase.Type.MegaMorph }, late.monster.activedBuffs.ToArray());
		Assert.Equal(1.4f, goblin.transform.localScale.y, 3);
	}

	[Fact]
	public void DevilCastsLightningAndPoisonAndItsDeathCostsReputationAndHonor()
	{
		World.ToTower();
		Player p = World.Player;
		DevilSprite devil = Wm.devilSprite;
		// Level 20 on both dice upgrades makes lightning and smoke come within the waits below.
		UpgradeBase.GetUpgradeBase("DevilLightningDice").LevelUp(20);
		UpgradeBase.GetUpgradeBase("DevilPoisonSmokeDice").LevelUp(20);
		HeroSprite hs = FirstHero();
		Hero hero = hs.hero;
		Climb(hs, 2);
		// A thousand hp keeps the hero alive through both attacks.
		hero.hpMax = hero.hp = 1000;
		GameObject smoke = devil.poisonSmoke.gameObject;
		// The smoke must clear first, so that its later return can be told apart.
		Assert.True(EngineHost.RunUntil(() => !smoke.activeSelf, 5), "smoke never cleared");
		Assert.True(EngineHost.RunUntil(() => GameObject.Find("Lightning") != null, 60), "no lightning");
		hs.OnTriggerEnter2D(GameObject.Find("Lightning").GetComponent<Collider2D>());
		// Lightning takes half the devil's attack.
		Assert.Equal(1000 - devil.monster.GetAttack() * 0.5, hero.hp, 6);
		Assert.True(EngineHost.RunUntil(() => smoke.activeSelf, 60), "no poison smoke");
		double hp = hero.hp;
		hs.OnTriggerEnter2D(devil.poisonSmoke.boxCollider2D);
		// The smoke takes a quarter of the hero's current hp.
		Assert.Equal(hp * 0.75, hero.hp, 6);
		Assert.True(EngineHost.RunUntil(() => devil.monster.isPlay(), 40), "devil never ready");
		p.reputation = 50;
		p.honorExp = 5;
		// A huge attack kills the devil in one hit. Reputation falls from 50 to 0, honor falls by
		// a fifth of nextHonorExp, and the toast title is set; one step later the devil is Dead.
		hero.attack = 1e9;
		hero.x = devil.monster.x - 1;
		hero.status = Creature.Status.Walk;
		hs.OnTriggerEnter2D(devil.myCollider2D);
		Assert.Equal(0, p.reputation);
		Assert.Equal(5 - p.nextHonorExp / 5, p.honorExp, 6);
		Assert.Equal("마왕이 당했습니다!", SceneSingleton<TopPanel>.Instance.toastBanner.titleText.text);
		EngineHost.Step();
		Assert.Equal(Creature.Status.Dead, devil.monster.status);
	}

	[Fact]
	public void PetsStealKeysAndGoldAndFreezeHeroes()
	{
		World.ToTower();
		Player p = World.Player;
		HeroSprite hs = FirstHero();
		Hero hero = hs.hero;
		// Level 20 of DevilPet puts the pet on floor 2.
		UpgradeBase.GetUpgradeBase("DevilPet").LevelUp(20);
		var pet = (PetSprite)p.FindMonsterWithId(MonsterBase.PetId).sprite;
		Assert.Equal(2, pet.monster.floor);
		Collider2D heroCollider = hs.myCollider2D;
		// Each hit on the hero stops the pet until StartWalk restores its speed; hits repeat until
		// a key is stolen, up to 60 times.
		for (int i = 0; i < 60 && pet.monster.stealTreasureKey == 0; i++)
		{
			pet.StartWalk();
			pet.OnTriggerEnter2D(heroCollider);
			Assert.Equal(0, pet.monster.moveMaxSpeed);
		}
		// One more hit brings the stolen keys to 20.
		pet.OnTriggerEnter2D(heroCollider);
		Assert.Equal(20, pet.monster.stealTreasureKey);
		pet.StartWalk();
		Assert.Equal(pet.maxSpeed, pet.monster.moveMaxSpeed);
		// A working pet tree turns the pet back.
		int direction = pet.monster.direction;
		pet.OnTriggerEnter2D(Build("PetTree", 2, pet.monster.x + 1).GetComponent<Collider2D>());
		Assert.Equal(-direction, pet.monster.direction);

		UpgradeBase.GetUpgradeBase("DevilFlyPet").LevelUp();
		var fly = (FlyPetSprite)p.FindMonsterWithId(MonsterBase.FlyPetId).sprite;
		// After half a second the fly pet's hit adds GetDieGold times the upgrade's custom value
		// in gold, and its stolen keys add to the 20.
		double gold = p.gold, stolenGold = hero.GetDieGold() * (float)UpgradeBase.GetUpgradeBase("DevilFlyPet").GetCustomValue();
		fly.OnTriggerEnter2D(heroCollider);
		EngineHost.Run(0.5f);
		Assert.Equal(gold + stolenGold, p.gold, 6);
		Assert.Equal(20 + fly.monster.stealTreasureKey, (double)p.treasureKey);

		UpgradeBase.GetUpgradeBase("IcePet").LevelUp(10);
		var ice = (IcePetSprite)p.FindMonsterWithId(MonsterBase.IcePetId).sprite;
		// Staying on the hero stops the ice pet.
		ice.OnTriggerStay2D(heroCollider);
		Assert.Equal(0, ice.monster.moveMaxSpeed);
		ice.StartIce();
		Collider2D iceSmoke = GameObject.Find("IceSmoke").GetComponent<Collider2D>();
		// Entering the ice smoke freezes the hero within 100 tries, and a frozen hero keeps zero
		// speed whatever ratio is set.
		for (int i = 0; i < 100 && !hero.IsBuff(HeroBase.BuffType.Freeze); i++)
		{
			hs.OnTriggerEnter2D(iceSmoke);
			EngineHost.Step();
		}
		Assert.True(hero.IsBuff(HeroBase.BuffType.Freeze));
		hs.SetSpeedRatio(1);
		Assert.Equal(0, hero.currentMoveSpeed);
	}

	[Fact]
	public void TappingTheTreasureDeerGivesDiamondsUntilItLeaves()
	{
		World.ToTower();
		Player p = World.Player;
		// Time runs ten times faster so that a deer comes within 30 seconds; the scale is set back
		// before the taps.
		Time.timeScale = 10;
		Assert.True(EngineHost.RunUntil(() => p.FindMonsterWithId(MonsterBase.TreasureDeerId) != null, 30), "no deer came");
		Time.timeScale = 1;
		Monster deer = p.FindMonsterWithId(MonsterBase.TreasureDeerId);
		var sprite = (TreasureDeerSprite)deer.sprite;
		double diamond = p.diamond;
		sprite.OnMouseDownEvent(Vector3.zero);
		EngineHost.Run(0.2f);
		// The first tap pays one diamond within 0.2 seconds.
		Assert.Equal(diamond + 1, (double)p.diamond);
		for (int i = 0; i < 4; i++)
			sprite.OnMouseDownEvent(Vector3.zero);
		EngineHost.Run(1.5f);
		// Four more taps and 1.5 seconds leave a total gain of 2 to 4, so not every tap pays, and
		// the deer has left.
		Assert.InRange((double)p.diamond - diamond, 2, 4);
		Assert.DoesNotContain(deer, p.units);
	}

	[Fact]
	public void FullReputationDoublesHonorThenDrains()
	{
		World.ToTower();
		Player p = World.Player;
		HeroSprite hs = FirstHero();
		// One short of full, a single death fills the gauge and turns it active.
		p.reputation = p.reputationMax - 1;
		double exp = p.honorExp, dieExp = hs.hero.GetDieExpWithFloor();
		hs.SetToDead();
		Assert.Equal(1, p.reputaionActived);
		EngineHost.Run(30);
		// While active, that death's honor counts twice. After 30 seconds the gauge has drained to
		// about half, and 31 more empty it and end the active state.
		Assert.Equal(exp + 2 * dieExp, p.honorExp, 6);
		Assert.InRange(p.reputation, 45, 55);
		EngineHost.Run(31);
		Assert.Equal(0, p.reputation);
		Assert.Equal(0, p.reputaionActived);
	}

	[Fact]
	public void ReputationGaugeClampsActivatesOnceAndTimeHoldsItActive()
	{
		var p = new Player();
		int events = 0;
		Action count = () => events++;
		// The event is static, so the handler is removed in finally to keep it from counting in
		// other tests.
		Player.UpdatedReputationActiveEvent += count;
		try
		{
			// Traced: -3 clamps to 0. With the buff time on, +40 counts as 80, and -5 is not
			// doubled, so the gauge reads 75.
			p.AddReputation(-3);
			Assert.Equal(0, p.reputation);
			p.reputationBuffRemainTime = 10;
			p.AddReputation(40);
			p.AddReputation(-5);
			Assert.Equal(75, p.reputation);
			p.reputationBuffRemainTime = 0;
			// +30 from 75 clamps at 100 and activates. +1 at full changes nothing and raises no
			// second event.
			p.AddReputation(30);
			p.AddReputation(1);
			Assert.Equal(100, p.reputation);
			Assert.Equal(1, p.reputaionActived);
			Assert.Equal(1, events);
			// Thirty seconds active drain 100 to 50, and 31 more reach 0 and deactivate.
			p.RunActivedReputation(30);
			Assert.Equal(50, p.reputation, 3);
			p.RunActivedReputation(31);
			Assert.Equal(0, p.reputation);
			Assert.Equal(0, p.reputaionActived);
			// Reputation time activates the gauge even at 0, and keeps it active while any
			// remains. Once it is 0, the next run deactivates, and the events count 4: two
			// activations and two deactivations.
			p.RunReputationTime(5);
			Assert.Equal(1, p.reputaionActived);
			p.RunActivedReputation(10);
			Assert.Equal(1, p.reputaionActived);
			p.reputationTimeRemainTime = 0;
			p.RunActivedReputation(0.1f);
			Assert.Equal(0, p.reputaionActived);
			Assert.Equal(4, events);
			// int.MinValue still clamps to 0.
			p.AddReputation(int.MinValue);
			Assert.Equal(0, p.reputation);
		}
		finally { Player.UpdatedReputationActiveEvent -= count; }
	}

	[Fact]
	public void BuffSetRunsDownThreeTimersAndDoublesKeysAndReputation()
	{
		World.ToTower();
		Player p = World.Player;
		// BuffSet starts all three timers at 1800 seconds, and each runs down by one per simulated
		// second.
		UpgradeBase.GetUpgradeBase("BuffSet").LevelUp();
		Assert.Equal(1800, p.reputationBuffRemainTime);
		Assert.Equal(1800, p.keyBuffRemainTime);
		Assert.Equal(1800, p.honorBuffRemainTime);
		EngineHost.Run(1);
		Assert.InRange(p.keyBuffRemainTime, 1798.9, 1799.1);
		Assert.InRange(p.honorBuffRemainTime, 1798.9, 1799.1);
		Assert.InRange(p.reputationBuffRemainTime, 1798.9, 1799.1);
		BuffPanel buffs = UnityEngine.Object.FindObjectOfType<BuffPanel>();
		Assert.Equal(("30분", "30분", "30분"), (buffs.keyText.text, buffs.honorText.text, buffs.reputationText.text));
		Assert.True(buffs.keyBuffImage.gameObject.activeSelf && buffs.honorBuffImage.gameObject.activeSelf && buffs.reputationBuffImage.gameObject.activeSelf);
		double keys = p.treasureKey, total = p.totalKeyCount;
		// With the key buff, 3 keys pay 6, while totalKeyCount counts only the 3.
		GoldUpUI.GoldUp(Wm.transform, 3, Player.Treasure.TreasureKey);
		Assert.Equal(keys + 6, (double)p.treasureKey);
		Assert.Equal(total + 3, p.totalKeyCount);
		// The reputation buff doubles +1 to 2 from an empty gauge.
		p.AddReputation(1);
		Assert.Equal(2, p.reputation);
		// Half a second left and a full second run clamp each timer at 0 and hide the panel's
		// images. Keys then pay 3 for 3, making 9 in all.
		p.keyBuffRemainTime = p.honorBuffRemainTime = p.reputationBuffRemainTime = 0.5;
		EngineHost.Run(1);
		Assert.Equal(0, p.keyBuffRemainTime);
		Assert.Equal(0, p.honorBuffRemainTime);
		Assert.Equal(0, p.reputationBuffRemainTime);
		Assert.False(buffs.keyBuffImage.gameObject.activeSelf || buffs.honorBuffImage.gameObject.activeSelf || buffs.reputationBuffImage.gameObject.activeSelf);
		GoldUpUI.GoldUp(Wm.transform, 3, Player.Treasure.TreasureKey);
		Assert.Equal(keys + 9, (double)p.treasureKey);
	}
}
