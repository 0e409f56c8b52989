/*
 * Stands in for the store billing plug-in: the Java object com.IABManager.IABWrapper that AppstoreBinding (src)
 * calls through AndroidJavaObject. The store is there and lists the products it is given, priced as given; a
 * purchase is never paid for: it answers as a failed purchase. Answers go to the AppstoreManager object as the
 * plug-in's UnitySendMessage does.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

internal static class IABWrapper
{
	internal const string ClassName = "com.IABManager.IABWrapper";
	static bool s_Loaded;

	internal static object Call(string method, object[] args)
	{
		switch (method)
		{
			case "AppstoreInit":
				s_Loaded = false;
				return null;
			case "CanMakePurchase":
				return true;
			case "ProductListLoaded":
				return s_Loaded;
			case "LoadProductList":
				// the store's answer: each product asked for with its price, in the form OnMarketReadyToUse reads
				List<Dictionary<string, string>> prices = JArray.Parse((string)args[0]).Select((item) =>
				{
					string price = ((float)item["price"]).ToString("0.00", CultureInfo.InvariantCulture);
					return new Dictionary<string, string>
					{
						["productIdentifier"] = (string)item["productId"],
						["localizedTitle"] = (string)item["productId"],
						["localizedDescription"] = "",
						["localizedPrice"] = price,
						["localeCode"] = "",
						["currencyCode"] = "",
						["price"] = price
					};
				}).ToList();
				s_Loaded = true;
				Send("OnMarketReadyToUse", JsonConvert.SerializeObject(prices));
				return null;
			case "BuyProduct":
				Send("OnMarketPurchaseDidFail", "payment not made");
				return null;
		}
		return null;
	}

	static void Send(string method, string value)
	{
		GameObject go = GameObject.Find("AppstoreManager");
		if (go != null)
		{
			go.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
		}
	}
}
