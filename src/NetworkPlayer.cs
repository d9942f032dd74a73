/*
 * Mirrors a player's collider geometry, avatar scale, name, avatar type and colour through network
 * variables. SetVariables and the setters write the values. Pure clients subscribe in Awake, then
 * either reapply geometry through TransformNetworkVariablesToData or forward the name, avatar and
 * colour to delegates that the controller must assign before Start. Every frame, the component
 * also matches rigidbody physics to ownership. On the server, it reports a non-server-owned
 * player's local movement and rotation through the move and rotate delegates.
 */
using MLAPI;
using MLAPI.NetworkVariable;
using MLAPI.NetworkVariable.Collections;
using UnityEngine;


public class NetworkPlayer : NetworkBehaviour
{
    public Transform avatar;
    public BoxCollider boxCollider;

    NetworkVariable<Vector3> colliderCenter = new NetworkVariable<Vector3>(Vector3.zero);
    NetworkVariable<Vector3> colliderSize = new NetworkVariable<Vector3>(Vector3.zero);
    NetworkVariable<float> scale = new NetworkVariable<float>(1);
    NetworkVariable<string> displayName = new NetworkVariable<string>("NoName");
    NetworkVariable<string> avatarType = new NetworkVariable<string>("_DUMMY");
    NetworkVariable<Color> color = new NetworkVariable<Color>(Color.white);

    /// <summary>
    /// The avatar type actually instantiated locally. It differs from avatarType when no prefab
    /// exists and the controller falls back to _DUMMY, and it decides how geometry is applied.
    /// </summary>
    private string actualAvatarType = "_DUMMY";

    private NetworkObject networkObject;
    private bool isOwner;

    private Rigidbody viewerRigidbody;

    public delegate void SetNameDelegate(string displayName);
    public SetNameDelegate setNameDelegate;

    public delegate void SetAvatarDelegate(string avatarType);
    public SetAvatarDelegate setAvatarDelegate;

    public delegate void SetColorDelegate(Color color);
    public SetColorDelegate setColorDelegate;

    public delegate void OnMovedDelegate(Transform transform);
    public OnMovedDelegate onMovedDelegate;

    public delegate void OnRotatedDelegate(Transform transform);
    public OnRotatedDelegate onRotatedDelegate;

    /// <summary>
    /// Only the avatar's Y scale is sent, so the avatar is treated as uniformly scaled.
    /// </summary>
    public void SetVariables() {
        if (boxCollider != null) {
            colliderCenter.Value = boxCollider.center;
            colliderSize.Value = boxCollider.size;
        }
        if (avatar != null) {
            Debug.Log("Server set scale for " + gameObject.name + " to " + avatar.localScale.y);
            scale.Value = avatar.localScale.y;
        }
    }

    public void SetName(string displayName)
    {
        this.displayName.Value = displayName;
    }

    public void SetAvatar(string avatarType) {
        this.avatarType.Value = avatarType;
    }

    public void SetActualAvatar(string avatarType) {
        this.actualAvatarType = avatarType;
    }

    public void SetColor(Color color) {
        this.color.Value = color;
    }

    [ContextMenu("Data To Transform Network Variables")]
    public void DataToNetworkVariables() {
        SetVariables();
    }

    [ContextMenu("Transform Network Variables To Data")]
    public void TransformNetworkVariablesToData() {
        // Only pure clients apply the synced values; on a server or host, the local objects are
        // the values' source.
        if (IsClient && !IsServer) {
            // Collider geometry is overwritten only for the dummy avatar. A real avatar keeps the
            // collider copied from its prefab.
            if (boxCollider != null && actualAvatarType.Equals("_DUMMY")) {
                boxCollider.center = colliderCenter.Value;
                boxCollider.size = colliderSize.Value;
            }
            if (avatar != null) {
                Vector3 scaleVector = Vector3.one * scale.Value;
                // For the dummy, the avatar cube takes its shape from the collider. With scale 2,
                // colliderSize (1,3,1) and colliderCenter (0,1.5,0), localScale becomes (2,6,2)
                // and localPosition becomes (0,3,0).
                if (actualAvatarType.Equals("_DUMMY")) {
                    avatar.localScale = Vector3.Scale(scaleVector, colliderSize.Value);
                    avatar.localPosition = Vector3.Scale(colliderCenter.Value, scaleVector);
                } else {
                    avatar.localScale = Vector3.one * scale.Value;
                }
                // The collider's own transform receives the same uniform scale, so the collider
                // stays matched to the scaled avatar.
                if (boxCollider != null) {
                    boxCollider.transform.localScale = scaleVector;
                }
            }
        }
    }

    public void Awake() {
        if (IsClient && !IsServer) {
            colliderCenter.OnValueChanged += ColliderCenterChanged;
            colliderSize.OnValueChanged += ColliderSizeChanged;
            scale.OnValueChanged += ScaleChanged;
            displayName.OnValueChanged += NameChanged;
            avatarType.OnValueChanged += AvatarTypeChanged;
            color.OnValueChanged += ColorChanged;
            viewerRigidbody = GetComponent<Rigidbody>();
        } else if (!NetworkManager.Singleton.IsConnectedClient) {
            viewerRigidbody = GetComponent<Rigidbody>();
        } else {
            viewerRigidbody = transform.parent.GetComponent<Rigidbody>();
        }

        networkObject = GetComponent<NetworkObject>();
        SetIsOwned();
    }

    public void Start() {
        // The hooks fire only on changes, so a pure client applies the spawn values once here.
        // setAvatarDelegate and setColorDelegate are invoked without a null check, so they must
        // already be assigned.
        if (!IsClient || IsServer) {
            return;
        }
        TransformNetworkVariablesToData();
        setAvatarDelegate.Invoke(avatarType.Value);
        setColorDelegate.Invoke(color.Value);
    }

    public void Update() {
        // Ownership can change at runtime, so the cached flag is compared every frame and the
        // rigidbody is reconfigured when they differ.
        if (isOwner != networkObject.IsOwner) {
            SetIsOwned();
        }
        if (!IsServer) {
            return;
        }
        // A server-owned player is pinned to its parent's origin. For any other player, a non-zero
        // local offset or rotation is passed to an assigned delegate on every frame that it
        // persists.
        if (networkObject.IsOwnedByServer) {
            this.transform.localPosition = Vector3.zero;
        } else {
            if (!Vector3.zero.Equals(this.transform.localPosition) && onMovedDelegate != null) {
                onMovedDelegate.Invoke(this.transform);
            }
            if (!Vector3.zero.Equals(this.transform.localEulerAngles) && onRotatedDelegate != null) {
                onRotatedDelegate.Invoke(this.transform);
            }
        }
    }

    private void SetIsOwned() {
        isOwner = networkObject.IsOwner;
        // Unity's implicit bool conversion means this check also catches a destroyed rigidbody.
        if (viewerRigidbody == false) {
            return;
        }
        // The owner simulates the body with gravity. Everyone else holds it kinematic with zero
        // velocity so that it doesn't drift.
        viewerRigidbody.useGravity = isOwner;
        viewerRigidbody.isKinematic = !isOwner;
        if (!viewerRigidbody.useGravity) {
            viewerRigidbody.velocity = Vector3.zero;
        }
    }

    #region Network Variable Hooks

    /// <summary>
    /// Each hook ignores updates whose old and new values are equal. The geometry hooks reapply all
    /// of the geometry, not just the changed field.
    /// </summary>
    private void ColliderCenterChanged(Vector3 prevColliderCenter, Vector3 newColliderCenter) {
        if (prevColliderCenter.Equals(newColliderCenter)) {
            return;
        }
        Debug.Log("colliderCenter went from " + prevColliderCenter.ToString() + " to " + newColliderCenter.ToString());
        TransformNetworkVariablesToData();
    }

    private void ColliderSizeChanged(Vector3 prevColliderSize, Vector3 newColliderSize) {
        if (prevColliderSize.Equals(newColliderSize)) {
            return;
        }
        Debug.Log("colliderSize went from " + prevColliderSize.ToString() + " to " + newColliderSize.ToString());
        TransformNetworkVariablesToData();
    }

    private void ScaleChanged(float prevScale, float newScale) {
        if (prevScale.Equals(newScale)) {
            return;
        }
        Debug.Log("scale went from " + prevScale.ToString() + " to " + newScale.ToString());
        TransformNetworkVariablesToData();
    }

    private void NameChanged(string prevName, string newName) {
        if (prevName.Equals(newName)) {
            return;
        }
        Debug.Log("displayName went from " + prevName + " to " + newName);
        setNameDelegate.Invoke(newName);
    }

    private void AvatarTypeChanged(string prevAvatarType, string newAvatarType) {
        if (prevAvatarType.Equals(newAvatarType)) {
            return;
        }
        Debug.Log("avatarType went from " + prevAvatarType + " to " + newAvatarType);
        setAvatarDelegate.Invoke(newAvatarType);
    }

    private void ColorChanged(Color prevColor, Color newColor) {
        if (prevColor.Equals(newColor)) {
            return;
        }
        Debug.Log("color went from " + prevColor.ToString() + " to " + newColor.ToString());
        setColorDelegate.Invoke(newColor);
    }

    #endregion
}
