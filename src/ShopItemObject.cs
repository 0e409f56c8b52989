/*
 * Broadcasts its configured shop item type through a static click event when NGUI reports a click.
 */
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class ShopItemObject : MonoBehaviour 
{
	public ShopItemObjectType type;
	public GameObject obj;
	
	public static GalnovoAction OnShopItemObjectClicked;
	
	void Start ()
	{
	}
	void OnClick()
	{
		OnShopItemObjectClicked.InvokeEvent(new object[]{ type });
	}
}
