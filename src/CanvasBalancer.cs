/*
 * Each frame, offsets this object from its parent and cancels its world rotation.
 */
using UnityEngine;

public class CanvasBalancer : MonoBehaviour {

    void Update() {
        transform.position = transform.parent.position - Vector3.forward * 0.5f + Vector3.up * 0.2f;
        transform.eulerAngles = Vector3.zero;
    }
}
