using UnityEngine;

public class AvatarNeck : MonoBehaviour
{
	[SerializeField]
	private AvatarInterface avatar;
	[SerializeField]
#pragma warning disable IDE0044 // Modifizierer "readonly" hinzufügen
	private float signRotX = 1f; // Math sign of x look rotation.
	[SerializeField]
	private float signRotY = -1f; // Math sign of y look rotation.
	[SerializeField]
	private bool flipXZ = false; // if true: rotZ = rotX and rotX = rotZ; e.g. Frog
#pragma warning restore IDE0044 // Modifizierer "readonly" hinzufügen

	private Vector3 startRot;
	protected float rotY;
	protected float rotX;
	protected float rotZ; // e.g. Frog
	private bool hasTail;

	private void Awake()
	{
		startRot = transform.localEulerAngles;
	}

	private void Start()
	{
		// Read in Start rather than Awake so every component on the object already exists.
		hasTail = GetComponent<AvatarTail>() != null;
	}

	protected virtual void Update()
	{
		Vector2 target = avatar.GetNearestPOI();
		// World X/Y offset toward the target. The object's own position is halved before
		// subtracting, and the yaw is weighted four times as strongly as the pitch.
		rotY = signRotY * (target.x - transform.position.x / 2) * 2;
		rotX = signRotX * (target.y - transform.position.y / 2) / 2;
		Vector3 startRotWithTail = hasTail
			? transform.localEulerAngles // do not reset rotation when avatar has a tail; it's already reset in avatar tail
			: startRot;
		// The combined look offset is limited to 30 degrees in length, not per axis. flipXZ swaps
		// which axis receives the pitch.
		transform.localRotation = Quaternion.Euler(startRotWithTail + Vector3.ClampMagnitude(new Vector3(flipXZ ? rotZ : rotX, rotY, flipXZ ? rotX : rotZ), 30));
	}

	public void SetAvatar(AvatarInterface avatar)
	{
		this.avatar = avatar;
	}

	public float GetSignRotX()
	{
		return signRotX;
	}

	public void SetSignRotX(float signRotX)
	{
		this.signRotX = signRotX;
	}

	public float GetSignRotY()
	{
		return signRotY;
	}

	public void SetSignRotY(float signRotY)
	{
		this.signRotY = signRotY;
	}

	public bool GetFlipXZ()
	{
		return flipXZ;
	}

	public void SetFlipXZ(bool flipXZ)
	{
		this.flipXZ = flipXZ;
	}
}
