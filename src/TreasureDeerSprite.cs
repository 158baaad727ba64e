/*
 * A monster that takes no damage and walks toward the end of the tower. It carries 2 to 4
 * diamonds, handed out by taps. Each tap with diamonds left halts it, kicks it upward, starts a
 * diamond reward and marks it touched, so its next walk runs at triple speed. Running out of
 * diamonds or reaching the end plays the Out animation. One second later it deactivates with
 * status GoToTown.
 */
using UnityEngine;
using Datas;
using System.Collections;

public class TreasureDeerSprite : MonsterSprite
{
    int diamond;
    bool isTouched;

    float maxSpeed = 0.7f;

    public override void SetActive(Unit unit)
    {
        ((Monster)unit).moveMaxSpeed = maxSpeed;
        base.SetActive(unit);
        // The integer Range excludes the upper bound, giving 2, 3 or 4.
        diamond= Random.Range(2,5);
        transform.position = new Vector3(transform.position.x, transform.position.y, 2f);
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
        // Once Out is set, the deer never starts walking again.
        if (animator.GetBool("Out") == false)
        {
            monster.moveMaxSpeed = maxSpeed;
            if (isTouched)
            {
                // 0.7 * 3 gives a speed of 2.1 after any tap.
                monster.moveMaxSpeed *= 3;
            }

            WalkToEnd(0);
        }
    }

    public override bool MoveToFloor(int floor)
    {
        if (floor < 1)
            return false;
        // Floors below 1 and floors at or above the top floor are refused.
        if (floor >= DataManager.Instance.player.GetTopFloor())
            return false;

        return base.MoveToFloor(floor);
    }

    public override void ArrivedEndOfTower()
    {
        StartCoroutine(Out());
    }

    public override void OnTriggerEnter2D(Collider2D other)
    {
    }

    public override void OnMouseDownEvent(Vector3 mousePoint)
    {
        monster.moveMaxSpeed = 0;
        if (diamond > 0)
        {
            animator.SetTrigger("Touch");
            isTouched = true;
            diamond--;
            myRigidbody2D.AddForceAtPosition(new Vector2(Random.value - 0.5f, 2f), new Vector2(myCollider2D.bounds.center.x, myCollider2D.bounds.min.y), ForceMode2D.Impulse);
            StartCoroutine(TreasureUp(0.1f, 1, Player.Treasure.Diamond));
        }
        // This check is separate from the one above, so the tap that spends the last diamond also
        // starts Out.
        if (diamond <= 0)
        {
            StartCoroutine(Out());
        }
    }

    IEnumerator Out()
    {
        // The Out flag makes the exit run once, even if both a tap and reaching the tower's end
        // call it.
        if (animator.GetBool("Out") == false)
        {
            animator.SetBool("Out", true);
            yield return new WaitForSeconds(1f);
            creature.status = Creature.Status.GoToTown;
            SetDeactive();
        }

    }
}
