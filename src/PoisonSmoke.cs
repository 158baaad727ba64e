/*
 * A poison cloud that waits 0.5 seconds and then pulses its collider DevilBody upgrade value + 1
 * times, 0.5 seconds apart, before deactivating itself. Example: an upgrade value of 2 gives 3
 * pulses.
 */
using UnityEngine;
using System.Collections;

public class PoisonSmoke : MonoBehaviour
{
    public BoxCollider2D boxCollider2D;

    void OnEnable()
    {
        // The collider starts disabled, so nothing is hit before the first pulse.
        boxCollider2D.enabled = false;
        StartCoroutine(LifeTimeLoop());
    }

    IEnumerator LifeTimeLoop()
    {
        yield return new WaitForSeconds(0.5f);

        int attackCount = (int)Datas.UpgradeBase.GetUpgradeBase("DevilBody", false).GetValue(-1) + 1;

        for(int i = 0; i < attackCount; i++)
        {
            boxCollider2D.enabled = true;
            // Waiting one fixed update keeps the collider live for a physics step, so overlaps
            // register.
            yield return new WaitForFixedUpdate();
            boxCollider2D.enabled = false;

            yield return new WaitForSeconds(0.5f);
        }
        gameObject.SetActive(false);
    }
}
