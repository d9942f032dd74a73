/*
 * Moves the local player's rigidbody from keyboard input once NetworkPlayer has an avatar. Left
 * and right keys push the body sideways and yaw it toward the walking direction, and releasing
 * them eases the yaw back to zero. The up key jumps when the player is grounded. Ground and wall
 * checks cast short rays from the edges of NetworkPlayer's box collider.
 */
using MLAPI;
using UnityEngine;

public class NetworkPlayerInput : MonoBehaviour
{
    [SerializeField]
    private Rigidbody viewerRigidbody;
    [SerializeField]
    private NetworkPlayer networkPlayer;
    [SerializeField]
    private NetworkObject networkObject;

    [SerializeField]
    private float speed = 20;
    [SerializeField]
    private float jumpPower = 8;

    [SerializeField]
    private bool isGrounded;

    private float rotationMax = 50;
    private float rotationSpeed = 200;


    private void Update() {
        if (!networkObject.IsLocalPlayer || networkPlayer.avatar == null) {
            return;
        }
        isGrounded = RaycastHitVertical(Vector3.down);

        bool hasWalkedLeft = false;
        bool hasWalkedRight = false;

        Transform playerTransform = transform;
        
        // A wall in the walking direction blocks both the push and the turn. Airborne players get
        // 80% of the speed × deltaTime velocity change.
        if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A)) {
            if (!RaycastHitHorizontal(Vector3.left)) {
                viewerRigidbody.velocity -= Vector3.right * speed * Time.deltaTime * (isGrounded ? 1f : 0.8f);
                playerTransform.localEulerAngles = playerTransform.localEulerAngles + Vector3.up * rotationSpeed * Time.deltaTime;
                // Left yaw is capped at rotationMax (50°). The check against 180 leaves angles
                // that wrapped into the upper range alone.
                if (playerTransform.localEulerAngles.y > rotationMax && playerTransform.localEulerAngles.y < 180) {
                    playerTransform.localEulerAngles = new Vector3(playerTransform.localEulerAngles.x, rotationMax, playerTransform.localEulerAngles.z);
                }
                hasWalkedLeft = true;
            }
        }
        if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D)) {
            if (!RaycastHitHorizontal(Vector3.right)) {
                viewerRigidbody.velocity += Vector3.right * speed * Time.deltaTime * (isGrounded ? 1f : 0.8f);
                    playerTransform.localEulerAngles -= Vector3.up * rotationSpeed * Time.deltaTime;
                if (playerTransform.localEulerAngles.y < 0) {
                    playerTransform.localEulerAngles += Vector3.up*360;
                }
                // Turning right wraps yaw below zero into the upper range, where values between
                // 180 and 310 are clamped to 310, mirroring the left limit.
                if (playerTransform.localEulerAngles.y > 180 && playerTransform.localEulerAngles.y < 360 - rotationMax) {
                    playerTransform.localEulerAngles = new Vector3(playerTransform.localEulerAngles.x, 360-rotationMax, playerTransform.localEulerAngles.z);
                }
                hasWalkedRight = true;
            }
        }

        // Without walking, yaw returns toward zero at full rate on the ground and a fifth of that
        // rate in the air. An overshoot snaps to zero: at 2° with a 0.02 s deltaTime, the 4° step
        // reads back as 358°, so y is set to 0.
        if (!hasWalkedLeft && !hasWalkedRight) {
            if (playerTransform.localEulerAngles.y > 0 && playerTransform.localEulerAngles.y < 180) {
                playerTransform.localEulerAngles -= Vector3.up * rotationSpeed * Time.deltaTime * (isGrounded ? 1f : 0.2f);
                if (playerTransform.localEulerAngles.y > 180) {
                    playerTransform.localEulerAngles = new Vector3(playerTransform.localEulerAngles.x, 0, playerTransform.localEulerAngles.z);
                }
            }
            if (playerTransform.localEulerAngles.y > 180) {
                playerTransform.localEulerAngles += Vector3.up * rotationSpeed * Time.deltaTime * (isGrounded ? 1f : 0.2f);
                if (playerTransform.localEulerAngles.y > 360) {
                    playerTransform.localEulerAngles = new Vector3(playerTransform.localEulerAngles.x, 0, playerTransform.localEulerAngles.z);
                }
            }
        }
        
        if (isGrounded) {
            // A jump adds jumpPower upward once per key press, and only when grounded.
            if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.W)) {
                // jump
                viewerRigidbody.velocity += Vector3.up * jumpPower;
            }
            
        }

        if (networkPlayer.boxCollider != null) {
            // Keeping the collider world-aligned means the player's yaw never turns the collision
            // box.
            networkPlayer.boxCollider.transform.eulerAngles = Vector3.zero;
        }
    }

    /// <summary>
    /// Casts sideways rays half the collider width plus 0.01 long, from the collider centre at its
    /// lower edge, middle and upper edge, each inset by 0.01. At unit scale and height 2, the
    /// offsets are -0.99, 0 and 0.99. Without a collider it reports a hit, which blocks walking.
    /// </summary>
    private bool RaycastHitHorizontal(Vector3 direction) {
        if (networkPlayer.boxCollider == null) {
            return true;
        }

        float ySize = networkPlayer.boxCollider.transform.localScale.y * networkPlayer.boxCollider.size.y / 2 - 0.01f;
        float xSize = networkPlayer.boxCollider.transform.localScale.x * networkPlayer.boxCollider.size.x / 2 + 0.01f;

        Vector3 centerPosition = transform.position + Vector3.Scale(networkPlayer.boxCollider.transform.localScale, networkPlayer.boxCollider.center);
        for (float y = -ySize; y <= ySize; y += ySize) {            
            if (Physics.Raycast(centerPosition + Vector3.down * y, direction, xSize)) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Casts rays half the collider height plus 0.1 long from the left edge, middle and right edge,
    /// so the ground is found just below the box. Without a collider it reports a hit, so the
    /// player counts as grounded.
    /// </summary>
    private bool RaycastHitVertical(Vector3 direction) {
        if (networkPlayer.boxCollider == null) {
            return true;
        }

        float xSize = networkPlayer.boxCollider.transform.localScale.x * networkPlayer.boxCollider.size.x / 2;
        float ySize = networkPlayer.boxCollider.transform.localScale.y * networkPlayer.boxCollider.size.y / 2 + 0.1f;

        Vector3 centerPosition = transform.position + Vector3.Scale(networkPlayer.boxCollider.transform.localScale, networkPlayer.boxCollider.center);
        // A zero width needs a single ray, because the loop's step would be zero and it would
        // never advance.
        if (xSize == 0) {
            return Physics.Raycast(centerPosition, direction, ySize);
        }
        for (float x = -xSize; x <= xSize; x += xSize) {            
            if (Physics.Raycast(centerPosition+ Vector3.left * x, direction, ySize)) {
                return true;
            }
        }
        return false;
    }
}
