/*
 * Forwards this object's 2D trigger enter and stay events to the assigned creature sprite.
 */
using UnityEngine;

public class TriggerSender : MonoBehaviour
{
    public CreatureSprite targetSource;

    void OnTriggerEnter2D(Collider2D other)
    {
        targetSource.OnTriggerEnter2D(other);
    }

    void OnTriggerStay2D(Collider2D other)
    {
        targetSource.OnTriggerStay2D(other);
    }
}
