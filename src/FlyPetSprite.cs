/*
 * Drives a flying pet monster that walks toward the end, ignores damage and never moves below
 * floor 1. Touching a moving hero steals gold and tries to steal treasure keys, then stops the pet
 * and plays a success or fail animation. Touching a PetTree structure that is playing starts that
 * tree's success animation and turns the pet around. StartWalk restores the speed so a stopped pet
 * moves again.
 */
using UnityEngine;
using Datas;


public class FlyPetSprite : MonsterSprite {
    float maxSpeed = 0.9f;

    public override void SetActive (Unit unit) {
        ((Monster)unit).moveMaxSpeed = maxSpeed;
        base.SetActive (unit);
        // Any creature UI left by the base setup is removed, and the box collider is then narrowed
        // to 70% width, e.g. 1.0 to 0.7.
        if (creatureUI != null) {
            creatureUI.gameObject.DestroyAPS ();
            creatureUI = null;
        }

        ((BoxCollider2D)myCollider2D).size = new Vector2 (((BoxCollider2D)myCollider2D).size.x * 0.7f, ((BoxCollider2D)myCollider2D).size.y);
        WalkToEnd (0);
    }

    /// <summary>
    /// Empty on purpose in effect: the pet takes no damage.
    /// </summary>
    public override void TakeDamage (double attack) {
    }

    public void StartWalk () {
        monster.moveMaxSpeed = maxSpeed;
        WalkToEnd (0);
    }

    public override bool MoveToFloor (int floor) {
        // Floor 0 and below are refused.
        if (floor < 1)
            return false;
        return base.MoveToFloor (floor);
    }


    public override void OnTriggerEnter2D (Collider2D other) {
        // A stopped pet has speed 0, so it cannot steal again until StartWalk.
        if (other.gameObject.tag == "Hero" && monster.moveMaxSpeed != 0) {
            HeroSprite heroSprite = other.gameObject.GetComponent<HeroSprite> ();
            UpgradeBase flyPetUpgrade = UpgradeBase.GetUpgradeBase ("DevilFlyPet", false);
            // Stolen gold is the hero's die gold scaled by the DevilFlyPet upgrade's custom value
            // at its current level.
            TakePocketPick (Player.Treasure.Gold, 1, heroSprite.hero.GetDieGold () * (float)flyPetUpgrade.GetCustomValue (flyPetUpgrade.currentLevel));
            // Both outcomes stop the pet; only the animation differs.
            if (TakePocketPick (Player.Treasure.TreasureKey, 0.2f, (int)flyPetUpgrade.GetValue (-1))) {
                monster.moveMaxSpeed = 0;
                animator.SetTrigger ("StealSuccess");
            }
            else {
                monster.moveMaxSpeed = 0;
                animator.SetTrigger ("StealFail");
            }
        }
        else if (other.gameObject.tag == "Structure") {
            StructureSprite structureSprite = other.gameObject.GetComponent<StructureSprite> ();
            if (structureSprite.structure.structureId == Datas.StructureBase.SpecialId.PetTree.ToString () && structureSprite.structure.isPlay ()) {
                structureSprite.StartSuccessAnimation (() => { });
                ReverseDirection ();
            }
        }
    }
}
