/*
 * Thin static wrapper over a native Java purchasing object: AppstoreInit must run first, because
 * every other method calls into the object it creates. Items cross to the native side as JSON
 * built from each item's ToDict.
 */
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;

public sealed class AppstoreBinding
{
	private static AndroidJavaObject IABWrapperObj;

	public static void AppstoreInit(string customerSecret)
	{
		IABWrapperObj = new AndroidJavaObject("com.IABManager.IABWrapper");
		IABWrapperObj.Call("AppstoreInit", 2, customerSecret);
    }

	public static void FinishTransaction()
	{
		IABWrapperObj.Call("FinishTransaction");
	}

	public static bool CanMakePurchase(){return IABWrapperObj.Call<bool>("CanMakePurchase");}
	public static bool ProductListLoaded(){return IABWrapperObj.Call<bool>("ProductListLoaded");}

	public static void LoadProductList(List<AppstoreItem> itemList)
	{
		// Builds the JSON array by joining each serialized item with commas: two items give
		// "[{...},{...}]", and an empty list sends "[]".
		string itemListJson = "[";
		for(int i = 0; i < itemList.Count; i++){
			string itemJson = JsonWriter.Serialize(itemList[i].ToDict());
			itemListJson += itemJson;
			if( i < itemList.Count - 1)
				itemListJson += ",";
		}
		itemListJson += "]";
		IABWrapperObj.Call("LoadProductList", itemListJson);
	}

	public static void BuyProduct(AppstoreItem appstoreItem)
	{
		string str = JsonWriter.Serialize(appstoreItem.ToDict());
		IABWrapperObj.Call("BuyProduct",str);
	}
}
