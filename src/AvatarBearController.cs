/*
 * Marks the avatar as a bear at full default scale and registers the body renderer's first
 * material for colouring.
 */
using UnityEngine;

public class AvatarBearController : AvatarInterface
{
	[SerializeField]
	private GameObject body;
	private void Awake()
	{
		avatarType = System.Enum.GetName(typeof(AvatarType), AvatarType.BEAR);
		defaultScale = 1f;
		RegisterMaterials();
	}

	private void RegisterMaterials()
	{
		materials.Add(body.GetComponent<Renderer>().materials[0]);
	}
}
