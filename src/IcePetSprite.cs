/*
 * An ice pet that walks its floor, takes no damage and shows no creature UI. Every 0.3 seconds it
 * turns toward the nearest hero on its floor that is not frozen. When it overlaps a playing,
 * unfrozen hero it stops and fires the "IceSpell" animation trigger. moveMaxSpeed doubles as its
 * walking flag: zero means stopped, which pauses both the hero search and the spell check, and
 * StartWalk restores the speed. StartWalk and StartIce are public entry points that nothing in
 * this class calls.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class IcePetSprite : MonsterSprite
{
    public Transform trigger;
    private float maxSpeed = 1f;

    public override void SetActive(Datas.Unit unit)
    {
        ((Datas.Monster)unit).moveMaxSpeed = maxSpeed;
        base.SetActive(unit);
        // Any creature UI made by the base setup is destroyed, and the reference is cleared so
        // later null checks skip it.
        if (creatureUI != null)
        {
            creatureUI.gameObject.DestroyAPS();
            creatureUI = null;
        }

        WalkToEnd(0);
        // This search coroutine is started here but never stopped inside this class.
        StartCoroutine(FindHero());
    }

    System.Collections.IEnumerator FindHero()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.3f);

            // While the pet is stopped (speed 0), no turning happens, so a spell cast is not
            // interrupted.
            if (monster.moveMaxSpeed != 0)
            {
                var heros = dataManager.player.GetUnits<Datas.Hero>(creature.floor, true);
                Datas.Hero nearHero = null;
                float nearDistance = float.MaxValue;
                foreach (var hero in heros)
                {
                    if (hero.IsBuff(Datas.HeroBase.BuffType.Freeze) == false)
                    {
                        // Only horizontal distance counts, and frozen heroes are skipped. Example:
                        // pet at x=5, unfrozen heroes at x=2 and x=9 give 3 and 4, so the hero at
                        // 2 is picked.
                        var distance = Mathf.Abs(creature.x - hero.x);
                        if (nearDistance > distance)
                        {
                            nearDistance = distance;
                            nearHero = hero;
                        }
                    }
                }

                if (nearHero != null)
                {
                    // The pet reverses only when it is heading away from the nearest hero.
                    // Example: direction +1, pet x=5, hero x=2 means the pet is moving away, so it
                    // turns.
                    if ((creature.direction > 0 && creature.x > nearHero.x)
                        || (creature.direction < 0 && creature.x < nearHero.x))
                    {
                        ReverseDirection();
                    }
                }
            }
        }
    }

    /// <summary>
    /// This empty override makes the pet ignore all damage.
    /// </summary>
    public override void TakeDamage(double attack)
    {
    }

    public void StartWalk()
    {
        monster.moveMaxSpeed = maxSpeed;
        WalkToEnd(0);
    }

    public void StartIce()
    {
        var iceSmoke = PoolingSystem.Instance.InstantiateAPS("IceSmoke");
        // Reparenting keeps the world position; the smoke is then placed exactly at the trigger
        // transform.
        iceSmoke.transform.SetParent(transform.parent, true);
        iceSmoke.transform.position = trigger.position;
    }

    /// <summary>
    /// This empty override replaces MonsterSprite's hero-attack logic, so the ice pet never attacks
    /// on contact.
    /// </summary>
    public override void OnTriggerEnter2D(Collider2D other)
    {
    }


    public override void OnTriggerStay2D(Collider2D other)
    {
        // Stay fires on every physics step while the pet overlaps a hero. Setting the speed to 0
        // blocks any repeat until StartWalk runs, so the spell is triggered once per stop.
        if (other.gameObject.tag == "Hero" && monster.moveMaxSpeed != 0f)
        {
            var heroSprite = other.gameObject.GetComponent<HeroSprite>();
            if (heroSprite.hero != null)
            {
                if (heroSprite.hero.isPlay() && heroSprite.hero.IsBuff(Datas.HeroBase.BuffType.Freeze) == false)
                {
                    monster.moveMaxSpeed = 0f;
                    animator.SetTrigger("IceSpell");
                }
            }
        }
    }
    public override void OnCollisionEnter2D(Collision2D other)
    {
        // A deactivated sprite has no creature, so wall hits are ignored.
        if (creature == null)
        {
            return;
        }

        // Walls are recognized only by these exact GameObject names.
        if (other.gameObject.name == "LeftWall" || other.gameObject.name == "RightWall")
        {
            ReverseDirection();
        }
    }
}
