/*
 * Holds what every avatar shares: anchor transforms for the name, speech bubble, badges and poo
 * spawn, a look-at target, and a material list that subclasses fill in Awake. SetColor starts a
 * coroutine that tints one material per frame, steps the hue between materials and flags the
 * avatar ready when done. The look-at points are only stored here; neck and eye components read
 * them each frame. Virtual hooks give empty, false or zero defaults.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Inherited by all avatars
public abstract class AvatarInterface : MonoBehaviour
{
	[SerializeField]
	protected Transform nameHolder;
	[SerializeField]
	protected Transform speachBubbleHolder;
	[SerializeField]
	protected Transform followerBadgeHolder;
	[SerializeField]
	protected Transform subscriberBadgeHolder;
	[SerializeField]
	protected Transform bitBadgeHolder;
	[SerializeField]
	protected Transform pooSpawn;

	public string avatarType;
	public float defaultScale;
	public bool isAvatarReady = false; // We want to wait until color is fully set
	protected List<Material> materials = new List<Material>(); // Body materials
	protected List<int> noColorShiftAfterMaterialIndex;  // From these indicies there should be no color change
	private Vector2 poi; // Point of Interest for head to look at
	private Vector2 poiPupils; // Point of Interest for pupils to look at
	private bool poiWithPupils;
	private Coroutine setColorCoroutine;

	protected void RegisterMaterial(GameObject gameObject)
	{
		RegisterMaterial(gameObject.transform);
	}

	protected void RegisterMaterial(Transform transform)
	{
		// Renderer.material hands back this renderer's own material instance, so recolouring one
		// avatar leaves others that share the asset alone.
		materials.Add(transform.GetComponent<Renderer>().material);
	}

	protected void RegisterMaterial(Renderer renderer)
	{
		materials.Add(renderer.material);
	}

	public void SetColor(Color color)
	{
		// Stopping a running recolour first keeps two coroutines from writing the same materials;
		// the new one starts over from the first material.
		if(setColorCoroutine != null)
		{
			StopCoroutine(setColorCoroutine);
		}

		setColorCoroutine = StartCoroutine(SetColorCoroutine(color));
	}

	private IEnumerator SetColorCoroutine(Color color)
	{
		Color.RGBToHSV(color, out float h, out float s, out float v);
		// Indices start at 1 so they match the numbers in noColorShiftAfterMaterialIndex.
		int matIndex = 1;

		foreach(Material mat in materials)
		{
			mat.color = Color.HSVToRGB(h, s, v);

			if(noColorShiftAfterMaterialIndex == null || !noColorShiftAfterMaterialIndex.Contains(matIndex))
			{ // apply hsv shift for consistent color change over all materials
				// The shift grows with the index: from hue 0.5 with no exclusions, the materials
				// get 0.5, 0.51, 0.53 and 0.56, and a hue past 1 wraps back toward 0.
				h += 0.01f * matIndex;

				if(h > 1)
				{
					h -= 1;
				}
			}

			matIndex++;

			// Yielding 0 waits one frame, so an avatar with n materials needs n frames to finish
			// colouring.
			yield return 0;
		}

		setColorCoroutine = null;
		isAvatarReady = true;
	}

	public virtual void AdjustToScale(float scale) { /* Override for animations while scaling */ }

	public virtual void ReactToDrag(bool enableDrag) { /* Override for reactions */ }

	public virtual bool OnFollow(string viewerName, string displayName) { /* Override for reaction to follow */ return false; }

	public virtual bool OnSubscription(string viewerName, string displayName) { /* Override for reaction to subscription */ return false; }

	/// <summary>
	/// Falls back to the avatar's own position when no name holder is assigned, unlike
	/// GetNameHolder, which returns the field as it is.
	/// </summary>
	public Vector3 GetMenuPosition()
	{
		return nameHolder == null ? transform.position : nameHolder.position;
	}

	/// <summary>
	/// FOLLOW and STREAMER share the follower holder, and a named holder is returned even when
	/// unset; only the other badge types fall back to the avatar's transform.
	/// </summary>
	public Transform GetBadgeHolder(StreamOverlayBadgeType type)
	{
		switch(type)
		{
			case StreamOverlayBadgeType.FOLLOW:
			case StreamOverlayBadgeType.STREAMER:
				return followerBadgeHolder;
			case StreamOverlayBadgeType.SUBSCRIBER:
				return subscriberBadgeHolder;
			case StreamOverlayBadgeType.BITS:
				return bitBadgeHolder;
			default:
				return transform;
		}
	}

	/// <summary>
	/// Types without a holder field are ignored.
	/// </summary>
	public void SetBadgeHolder(StreamOverlayBadgeType type, Transform holder)
	{
		switch(type)
		{
			case StreamOverlayBadgeType.FOLLOW:
			case StreamOverlayBadgeType.STREAMER:
				followerBadgeHolder = holder; break;
			case StreamOverlayBadgeType.SUBSCRIBER:
				subscriberBadgeHolder = holder; break;
			case StreamOverlayBadgeType.BITS:
				bitBadgeHolder = holder; break;
		}
	}

	public Vector3 GetPooSpawn()
	{
		return pooSpawn == null ? transform.position : pooSpawn.position;
	}

	public Transform GetNameHolder()
	{
		return nameHolder;
	}

	public void SetNameHolder(Transform holder)
	{
		nameHolder = holder;
	}

	public Transform GetSpeachBubbleHolder()
	{
		return speachBubbleHolder == null ? transform : speachBubbleHolder;
	}

	public void SetSpeachBubbleHolder(Transform holder)
	{
		speachBubbleHolder = holder;
	}

	public Transform GetFollowerBadgeHolder()
	{
		return followerBadgeHolder;
	}

	public void SetFollowerBadgeHolder(Transform holder)
	{
		followerBadgeHolder = holder;
	}

	public Transform GetSubscriberBadgeHolder()
	{
		return subscriberBadgeHolder;
	}

	public void SetSubscriberBadgeHolder(Transform holder)
	{
		subscriberBadgeHolder = holder;
	}

	public Transform GetBitBadgeHolder()
	{
		return bitBadgeHolder;
	}

	public void SetBitBadgeHolder(Transform holder)
	{
		bitBadgeHolder = holder;
	}

	public Transform GetPooSpawnHolder()
	{
		return pooSpawn;
	}

	public void SetPooSpawnHolder(Transform holder)
	{
		pooSpawn = holder;
	}

	/// <summary>
	/// Neck and eye components read these values every frame, so the latest call wins.
	/// </summary>
	public void SetNearestPOI(Vector2 poi, Vector2 poiPupils, bool withPupils)
	{
		this.poi = poi;
		this.poiPupils = poiPupils;
		poiWithPupils = withPupils;
	}

	public Vector2 GetNearestPOI()
	{
		return poi;
	}

	public Vector2 GetNearestPOIForPupils()
	{
		return poiPupils;
	}

	public bool IsPOIWithPupils()
	{
		return poiWithPupils;
	}

	public virtual float Jump()
	{
		return 0;
	}
}
