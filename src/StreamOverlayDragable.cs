using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StreamOverlayDragable : MonoBehaviour
{
    /// <summary>
    /// Left at zero, so after the first wait the check runs every frame.
    /// </summary>
    float offScreenCheckTimer = 0.0f;

    void Awake()
    {
        StartCoroutine(CheckOffScreenCoroutine());
    }

    // rigidbodies can leave the screen, overlap with colliders on the border pushes them back.
    // when they are off screen move them back to 0 to check if they are back inside the screeen
    // if not the colliders bring them back in.
    protected IEnumerator CheckOffScreenCoroutine()
    {
        // A random start delay spreads the checks of many items over different frames.
        yield return new WaitForSeconds(Random.Range(1.0f, 4.0f));
        while (true)
        {
            yield return new WaitForSeconds(offScreenCheckTimer);
            // There is no upper bound on y, so an item above the screen is never reset here.
            if( (transform.position.x < -5.0f) || (transform.position.x > 5.0f) || (transform.position.y < -5.0f) )
            {
                transform.position = Vector3.zero;
            }
        }
    }

    // used to bring back in off screen colliders
    protected void OnTriggerStay(Collider collider)
    {
        switch (collider.gameObject.name)
        {
            case "TopTrigger":
                transform.localPosition += -Vector3.up * 0.2f;
                break;
            case "BottomTrigger":
                transform.localPosition += Vector3.up * 0.2f;
                break;
            case "LeftTrigger":
                transform.localPosition += Vector3.right * 0.2f;
                break;
            case "RightTrigger":
                transform.localPosition += -Vector3.right * 0.2f;
                break;
        }
    }

    public virtual void OnDrag()
    {

    }
}
