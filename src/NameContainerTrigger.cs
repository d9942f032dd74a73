/*
 * Counts colliders overlapping this trigger and sends the name plate back to the trigger's
 * position when the count returns to zero.
 */
using UnityEngine;

public class NameContainerTrigger : MonoBehaviour
{
    [SerializeField]
    private NameContainer nameContainer;

    private int colliders = 0;

    private void OnTriggerEnter2D(Collider2D other)
    {
        colliders++;
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        colliders--;
        if (colliders == 0)
        {
            nameContainer.ColliderLeft();
        }
    }
}
