/*
 * A thief pet that walks at 0.75 speed, ignores damage and drops the creature UI. On touching a
 * hero while moving, it tries to steal keys using the DevilPet upgrade's odds and amount. Success
 * and failure both stop it (speed 0) and set a different animation trigger; StartWalk resumes it.
 * Touching a playing PetTree structure plays that structure's success animation and turns the pet
 * around. It refuses to move to floors below 1.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class PetSprite : MonsterSprite
{
    public float maxSpeed = 0.75f;

    public override void SetActive(Datas.Unit unit)
    {
        ((Datas.Monster)unit).moveMaxSpeed = maxSpeed;
        base.SetActive(unit);
        if (creatureUI != null)
        {
            creatureUI.gameObject.DestroyAPS();
            creatureUI = null;
        }
        WalkToEnd(0);
    }

    public override void TakeDamage(double attack)
    {
    }

    public void StartWalk()
    {
        monster.moveMaxSpeed = maxSpeed;
        WalkToEnd(0);
    }

    public override bool MoveToFloor(int floor)
    {
        if (floor < 1)
            return false;

        return base.MoveToFloor(floor);
    }

    public override void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.tag == "Hero" && monster.moveMaxSpeed != 0f)
        {
            var upgradeBase = Datas.UpgradeBase.GetUpgradeBase("DevilPet", false);
            // The chance comes from the upgrade's custom value at its current level. The key
            // amount is GetValue truncated to an int, and it doubles under TakePocketPick's rules.
            if (TakePocketPick(Datas.Player.Treasure.TreasureKey, (float)upgradeBase.GetCustomValue(upgradeBase.currentLevel), (int)upgradeBase.GetValue(-1)))
            {
                monster.moveMaxSpeed = 0f;

                animator.SetTrigger("StealSuccess");
            }
            else
            {
                monster.moveMaxSpeed = 0f;
                animator.SetTrigger("StealFail");
            }
        }
        else if (other.gameObject.tag == "Structure")
        {
            var structureSprite = other.gameObject.GetComponent<StructureSprite>();
            // A PetTree is recognized by its structureId equal to the enum member's name.
            if (structureSprite.structure.structureId == Datas.StructureBase.SpecialId.PetTree.ToString() && structureSprite.structure.isPlay())
            {
                structureSprite.StartSuccessAnimation(() => { });
                ReverseDirection();
            }
        }
    }
}
