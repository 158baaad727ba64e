/*
 * Removes its game object a set number of seconds after each enable: through DestroyAPS when isAPS
 * is set, otherwise with Destroy.
 */
using UnityEngine;
using System.Collections;

public class AutoDestroy : MonoBehaviour
{
    public float delaySeconds;
    public bool isAPS = false;

    void OnEnable() {
        StartCoroutine(StartDelay(delaySeconds));
    }

    IEnumerator StartDelay(float seconds) {
        yield return new WaitForSeconds(seconds);
        if(isAPS)
            gameObject.DestroyAPS();            // 풀링시스템 오브젝트 파괴
        else
            Destroy(gameObject);                // 일반 오브젝트 파괴
    }
}
