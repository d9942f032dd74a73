/*
 * Bobs the object along hoverDirection around its starting local position, with an amplitude equal
 * to that vector's length. For example, a hoverSpeed of π gives a two-second cycle.
 */
using UnityEngine;

public class HoverObject : MonoBehaviour
{
    [SerializeField]
    private Vector3 hoverDirection;
    [SerializeField]
    private float hoverSpeed;

    Vector3 startPos;
    float counter = 0;

    void Start() {
        startPos = transform.localPosition;
    }

    void Update() {
        counter += Time.deltaTime;
        transform.localPosition = startPos + hoverDirection * Mathf.Sin(counter * hoverSpeed);
    }
}
