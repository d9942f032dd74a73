/*
 * Bobs an object around its start position with an independent sine per axis, each with its own
 * amplitude and angular speed, and the getters and setters let other code retune X and Y at
 * runtime. With the defaults, X swings ±0.1 over about 3.5 s, Y swings ±0.15 over about 3.1 s, and
 * Z stays still.
 */
using UnityEngine;

public class AvatarFloat : MonoBehaviour
{
	// Translation max in  x,y,z
	[SerializeField]
	private float translationMaxX = 0.1f;
	[SerializeField]
	private float translationMaxY = 0.15f;
	[SerializeField]
	private float translationMaxZ = 0; // e.g. Frog

	// Oscillating speed of  x,y,z
	[SerializeField]
	private float speedX = 1.8f;
	[SerializeField]
	private float speedY = 2f;
	[SerializeField]
	private float speedZ = 0f; // e.g. Frog

	private float distY;
	private float distX;
	private float distZ;
	private float counterX;
	private float counterY;
	private float counterZ;
	private Vector3 startPos;

	private void Awake()
	{
		startPos = transform.localPosition;
	}

	protected virtual void Update()
	{
		// An axis with a zero maximum is skipped, so its offset keeps its last value; that value
		// is 0 unless a nonzero maximum was used before.
		if(translationMaxX != 0)
		{
			counterX += Time.deltaTime * speedX;
			distX = Mathf.Sin(counterX) * translationMaxX;
		}

		if(translationMaxY != 0)
		{
			counterY += Time.deltaTime * speedY;
			distY = Mathf.Sin(counterY) * translationMaxY;
		}

		if(translationMaxZ != 0)
		{
			counterZ += Time.deltaTime * speedZ;
			distZ = Mathf.Sin(counterZ) * translationMaxZ;
		}

		transform.localPosition = startPos + new Vector3(distX, distY, distZ);
	}

	public float GetTranslationMaxX()
	{
		return translationMaxX;
	}

	public void SetTranslationMaxX(float translationMaxX)
	{
		this.translationMaxX = translationMaxX;
	}

	public float GetTranslationMaxY()
	{
		return translationMaxY;
	}

	public void SetTranslationMaxY(float translationMaxY)
	{
		this.translationMaxY = translationMaxY;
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
