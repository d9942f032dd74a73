/*
 * Marks the avatar as a cat at full scale and registers only the body renderer's second material
 * for colouring.
 */
using UnityEngine;

public class AvatarCatController : AvatarInterface
{
	[SerializeField]
	private GameObject body;
	private void Awake()
	{
		avatarType = System.Enum.GetName(typeof(AvatarType), AvatarType.CAT);
		defaultScale = 1f;
		RegisterMaterials();
	}

	private void RegisterMaterials()
	{
		materials.Add(body.GetComponent<Renderer>().materials[1]);
	}
}
