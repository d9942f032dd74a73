/*
 * Builds the local presentation of a networked player. It installs itself as the sibling
 * NetworkPlayer's name, avatar and colour delegates and creates a name label on a shared canvas.
 * When asked, it swaps avatar prefabs, then hands the new avatar and a dedicated collider to
 * NetworkPlayer before reapplying the synced geometry. The label follows the avatar on screen
 * whenever this transform moves.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using MLAPI;
using MLAPI.Messaging;

public class NetworkPlayerController : MonoBehaviour
{
    private NetworkPlayer networkPlayer;

    private StreamOverlayCompanionController companionController;

    private Color color = Color.white;

    private AvatarInterface avatar;
    private RectTransform nameContainer;
    

    private BoxCollider customBoxCollider;
    void Awake()
    {
        // A scene object with exactly this name must exist.
        companionController = GameObject.Find("StreamOverlayCompanionController").GetComponent<StreamOverlayCompanionController>();
        networkPlayer = GetComponent<NetworkPlayer>();
        networkPlayer.setNameDelegate = SetName;
        networkPlayer.setAvatarDelegate = SetAvatar;
        networkPlayer.setColorDelegate = SetColor;
        nameContainer = Instantiate(companionController.GetNameContainerPrefab(), companionController.GetNameCanvas()).GetComponent<RectTransform>();
    }

    // Update is called once per frame
    public void Update()
    {
        // hasChanged is cleared after repositioning, so the label updates only on frames where
        // this transform moved.
        if (transform.hasChanged)
        {
            UpdateNamePosition();
            transform.hasChanged = false;
        }
    }

    void SetNameContainerText(string name) {
        nameContainer.GetComponentInChildren<Text>().text = name;
        StartCoroutine(SetNameContainerTextCoroutine());
    }

    IEnumerator SetNameContainerTextCoroutine() {
        // Two frames pass so the UI layout can resize the label to the new text before its rect
        // sizes the collider.
        yield return null;
        yield return null;
        var rect = nameContainer.GetComponent<RectTransform>().rect;
        nameContainer.GetComponent<NameContainer>().SetColliderSize(rect);
    }

    public void SetName(string displayName) {
        Debug.Log("NetworkPlayerController: SetName: " + displayName + " for " + gameObject.name);
        gameObject.name = displayName;
        nameContainer.GetComponent<NameContainer>().SetName(displayName);
        SetNameContainerText(displayName);
    }

    public void SetAvatar(string avatarType) {
        GameObject prefab;
        if (avatarType.Equals("_DUMMY")) {
            prefab = companionController.GetAvatarDummyPrefab();
        } else {
            prefab = companionController.GetAvatarPrefab(avatarType);
        }
        // A missing prefab falls back to the dummy avatar, and NetworkPlayer records only the type
        // that was actually instantiated.
        if (prefab == null) {
            Debug.Log("No avatar prefab found for type '" + avatarType + "' for " + gameObject.name + ". Set it to to _DUMMY.");
            SetAvatar("_DUMMY");
            return;
        }
        networkPlayer.SetActualAvatar(avatarType);
        Debug.Log("NetworkPlayerController: SetAvatar: " + avatarType + " for " + gameObject.name);
        if (avatar != null) {
            Destroy(avatar.gameObject);
        }
        avatar = Instantiate(prefab, transform).GetComponent<AvatarInterface>();
        // The stored colour is reapplied, so a colour set before any avatar existed still takes
        // effect; white is skipped.
        if (!Color.white.Equals(this.color)) {
            avatar.SetColor(this.color);
        }
        StartCoroutine(WaitForAvatarCoroutine());
    }

    IEnumerator WaitForAvatarCoroutine() {
        yield return null;
        while (avatar == null) {
            yield return null;
        }
        networkPlayer.avatar = avatar.transform;
        networkPlayer.boxCollider = avatar.GetComponent<BoxCollider>();
        if (networkPlayer.boxCollider == null) {
            networkPlayer.boxCollider = avatar.GetComponentInChildren<BoxCollider>();
        }
        if (networkPlayer.boxCollider == null) {
            Debug.Log("NetworkPlayerController SetAvatar: Couldn't find BoxCollider for " + gameObject.name);
        } else {
            // The avatar's BoxCollider is disabled and replaced by one with the same centre and
            // size on a ColliderHolder child of the player. The holder is created once, reused
            // across avatar swaps, and scaled later by NetworkPlayer.
            if (customBoxCollider == null) {
                GameObject colliderHolder = new GameObject("ColliderHolder");
                colliderHolder.transform.SetParent(networkPlayer.transform);
                colliderHolder.transform.localPosition = Vector3.zero;
                colliderHolder.transform.localEulerAngles = Vector3.zero;
                customBoxCollider = (BoxCollider) colliderHolder.AddComponent(typeof(BoxCollider));
            }
            customBoxCollider.center = networkPlayer.boxCollider.center;
            customBoxCollider.size = networkPlayer.boxCollider.size;
            networkPlayer.boxCollider.enabled = false;
            networkPlayer.boxCollider = customBoxCollider;
        }
        // One more frame passes before the synced geometry is applied to the new avatar and
        // collider.
        yield return null;
        networkPlayer.TransformNetworkVariablesToData();

    }

    public void SetColor(Color color) {
        Debug.Log("NetworkPlayerController: SetColor: " + color.ToString() + " for " + gameObject.name);
        // The colour is kept even without an avatar, so the next SetAvatar applies it.
        this.color = color;
        if (avatar != null) {
            avatar.SetColor(color);
        } else {
            Debug.Log("NetworkPlayerController: SetColor: There is no avatar to set the color");
        }
    }

    private void UpdateNamePosition() {
        if (nameContainer != null && avatar != null) {
            Vector3 middleOfTheScreen = new Vector3(Screen.width/2, Screen.height/2, 0);
            // The offset is measured from the screen centre. On a 1920×1080 screen, a menu point
            // at (1000,600) gives (40,60).
            nameContainer.GetComponent<NameContainer>().SetPosition(Camera.main.WorldToScreenPoint(avatar.GetMenuPosition())-middleOfTheScreen);
        }
    }

    public void OnDestroy() {
        // The label lives under the shared canvas, not this object, so it must be destroyed
        // explicitly.
        if (nameContainer != null) {
            Destroy(nameContainer.gameObject);
        }
    }
}
