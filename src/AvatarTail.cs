/*
 * Swings a tail around its start rotation with an independent sine per axis: by default ±20
 * degrees in X and ±35 in Y over about 12.6 s, with Z off. With swingChildren set, every
 * descendant copies its parent's local angles, so each segment bends by the same amount and the
 * curl builds along the chain.
 */
using UnityEngine;

public class AvatarTail : MonoBehaviour
{
	[SerializeField]
	private float angleMaxX = 20;
	[SerializeField]
	private float angleMaxY = 35;
	[SerializeField]
	private float angleMaxZ = 0; // e.g. frog

	[SerializeField]
	private float speedX = 0.5f;
	[SerializeField]
	private float speedY = 0.5f;
	[SerializeField]
	private float speedZ = 0; // e.g. frog

	[SerializeField]
	private bool swingChildren = false;

	private float rotY;
	private float rotX;
	private float rotZ;
	private float counterX;
	private float counterY;
	private float counterZ;
	private Vector3 startRot;

	private void Awake()
	{
		startRot = transform.localEulerAngles;
	}

	protected virtual void Update()
	{
		// A zero maximum skips the axis, and its last rotation stays.
		if(angleMaxX != 0)
		{
			counterX += Time.deltaTime * speedX;
			rotX = Mathf.Sin(counterX) * angleMaxX;
		}

		if(angleMaxY != 0)
		{
			counterY += Time.deltaTime * speedY;
			rotY = Mathf.Sin(counterY) * angleMaxY;
		}

		if(angleMaxZ != 0)
		{
			counterZ += Time.deltaTime * speedZ;
			rotZ = Mathf.Sin(counterZ) * angleMaxZ;
		}

		// Rewriting from startRot every frame is what lets an AvatarNeck on the same object build
		// its look rotation on top of this swing.
		transform.localEulerAngles = startRot + new Vector3(rotX, rotY, rotZ);

		if(swingChildren)
			SetLocalEulerAnglesRecursive(transform);
	}

	private void SetLocalEulerAnglesRecursive(Transform parent)
	{
		foreach(Transform child in parent)
		{
			child.localEulerAngles = parent.localEulerAngles;
			SetLocalEulerAnglesRecursive(child);
		}
	}

	public float GetAngleMaxX()
	{
		return angleMaxX;
	}

	public void SetAngleMaxX(float angleMaxX)
	{
		this.angleMaxX = angleMaxX;
	}

	public float GetAngleMaxY()
	{
		return angleMaxY;
	}

	public void SetAngleMaxY(float angleMaxY)
	{
		this.angleMaxY = angleMaxY;
	}

	public float GetSpeedX()
	{
		return speedX;
	}

	public void SetSpeedX(float speedX)
	{
		this.speedX = speedX;
	}

	public float GetSpeedY()
	{
		return speedY;
	}

	public void SetSpeedY(float speedY)
	{
		this.speedY = speedY;
	}
}
