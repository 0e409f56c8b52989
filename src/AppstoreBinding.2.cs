/*
 * Static wrapper around an Android Java in-app billing object. AppstoreInit must run first,
 * because every other call uses IABWrapperObj, which stays null until then. Items and item lists
 * are passed to Java as JSON strings built by JsonWriter.
 */
using UnityEngine;
using System.Collections.Generic;
using JsonFx.Json;
using EvbeDor;


public sealed class AppstoreBinding
{
	private static AndroidJavaObject IABWrapperObj = null;

	public static void AppstoreInit (string customerSecret)
	{
		IABWrapperObj = new AndroidJavaObject ("com.IABManager.IABWrapper");

		IABWrapperObj.Call ("AppstoreInit",(int)StoreCode.Google,customerSecret);
	}
	
	public static bool CanMakePurchase ()
	{
		return IABWrapperObj.Call<bool>("CanMakePurchase");
	}

	public static bool ProductListLoaded ()
	{
		return IABWrapperObj.Call<bool>("ProductListLoaded");
	}

	public static void LoadProductList (List<AppstoreItem> itemList)
	{
		string sItemData = JsonWriter.Serialize(itemList);

		IABWrapperObj.Call("LoadProductList",sItemData);
	}		
	
	public static void BuyProduct (AppstoreItem appstoreItem)
	{
		string sItemData = JsonWriter.Serialize(appstoreItem);

		IABWrapperObj.Call("BuyProduct",sItemData);
	}
}
