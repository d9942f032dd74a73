/*
 * Keeps a name plate and a detached trigger collider in step. Awake reparents the trigger to the
 * plate's parent, so moving the plate leaves the trigger where it was. SetPosition places both at
 * one point, and ColliderLeft snaps the plate back onto the trigger once nothing overlaps the
 * trigger. Both colliders share size and offset, and the trigger is destroyed with the plate.
 */
using UnityEngine;
using UnityEngine.UI;

public class NameContainer : MonoBehaviour
{
    [SerializeField]
    private BoxCollider2D boxCollider;
    [SerializeField]
    private BoxCollider2D triggerCollider;
    [SerializeField]
    private Image profileImage;

    public void Awake()
    {
        triggerCollider.transform.SetParent(this.transform.parent);
    }

    public void SetName(string viewerName)
    {
        this.name = "NameContainer " + viewerName;
        triggerCollider.name = "Trigger " + viewerName;
    }

    public void SetProfileImage(Texture2D texture)
    {
        profileImage.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.0f, 0.0f), 100.0f);
    }

    public void SetPosition(Vector3 position)
    {
        triggerCollider.transform.localPosition = position;
        this.transform.localPosition = position;
    }

    public void SetColliderSize(Rect rect)
    {
        boxCollider.size = new Vector2(rect.width, rect.height);
        // The offset is half the height, so the box rises from the pivot: a 200 by 50 rect gives
        // offset (0, 25), covering y 0 to 50.
        boxCollider.offset = new Vector2(0.0f, rect.height / 2);
        triggerCollider.size = boxCollider.size;
        triggerCollider.offset = boxCollider.offset;
    }

    public void ColliderLeft()
    {
        if (triggerCollider == null || !triggerCollider.gameObject.activeSelf)
        {
            return;
        }
        this.transform.localPosition = triggerCollider.transform.localPosition;
    }

    public void EnableColliders(bool enable)
    {
        triggerCollider.gameObject.SetActive(enable);
        boxCollider.enabled = enable;
    }

    public void OnDestroy()
    {
        if(triggerCollider != null)
            Destroy(triggerCollider.gameObject);
    }
}
