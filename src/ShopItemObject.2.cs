/*
 * Raises the shared static OnShopItemObjectClicked event with this object's type when the object
 * receives OnClick.
 */
using UnityEngine;
using UnityExtensions;

public class ShopItemObject : MonoBehaviour
{
	public ShopItemObjectType type;

	public GameObject obj;

	public static GalnovoAction OnShopItemObjectClicked;

	private void Start()
	{
	}

	private void OnClick()
	{
		OnShopItemObjectClicked.InvokeEvent(new object[] { type });
	}
}
