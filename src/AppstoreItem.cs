/*
 * A store product together with its optional payment transaction, convertible to and from a
 * string-keyed dictionary for JSON and local storage. ToDict and the dictionary constructor use
 * the same keys, so an item survives a round trip through the saved transaction history, with its
 * nested transaction restored only when present.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

public sealed class AppstoreItem
{
	/// <summary>
	/// Stored under the "_id" key in dictionary form.
	/// </summary>
	public int ID {get;set;}
	public string localizedTitle { get; set; }
	public string localizedDescription { get; set; }
	public string localizedPriceString { get; set; }
	public string currency { get; set; }
	public string locale { get; set; }
	public float price { get; set; }
	public string itemId { get; set; }
	public string productId { get; set; }
	public int productType { get; set; }
	/// <summary>
	/// Holds the Consumable enum value cast to int by the constructor below.
	/// </summary>
	public int consumable { get; set; }
	public PaymentTransaction PaymentTransaction { get; set; }
	public string token { get; set; }
	public string userId { get; set; }

	public AppstoreItem (){}

	public AppstoreItem(
		int id,
		int productType,
		string productId,
		string itemId,
		string price,
		Consumable consumable,
		PaymentTransaction transaction = null,
		string token = "",
		string userId = "")
	{
		ID = id;
		this.itemId = itemId;
		this.productId = productId;
		this.productType = productType;
		float priceValue;
		// Strips "$" before parsing, so "$4.99" gives 4.99; parsing follows the current culture,
		// and a string that fails to parse leaves price at 0 because TryParse sets its out value
		// to 0.
		float.TryParse(price.Replace("$",string.Empty), out priceValue);            
		this.price = priceValue;
		this.consumable = (int)consumable;
		this.PaymentTransaction = transaction;
		this.token = token;
		this.userId = userId;
    }

	public AppstoreItem(DictionaryExtended dict)
	{
		this.ID = dict.Get<int>("_id");
		this.itemId = dict.Get<string>("itemId");
		this.productId = dict.Get<string>("productId");
		this.productType = dict.Get<int>("productType");
		this.consumable = dict.Get<int>("consumable");
		// Read as object and converted, so a stored number comes back as float whether it was kept
		// as an int or a double, for example 5 gives 5f.
		this.price = Convert.ToSingle(dict.Get<object>("price"));
		this.token = dict.Get<string>("token");
		this.userId = dict.Get<string>("userId");
		this.currency = dict.Get<string>("currency");
		this.locale = dict.Get<string>("locale");
		localizedTitle = dict.Get<string>("localizedTitle");
		localizedPriceString = dict.Get<string>("localizedPriceString");
		localizedDescription = dict.Get<string>("localizedDescription");

		// The nested key exists only when ToDict had a transaction, so its absence maps back to
		// null.
		Dictionary<string,object> transaction = dict.Get<Dictionary<string,object>>("PaymentTransaction");
		if(transaction != null){
			this.PaymentTransaction = new PaymentTransaction(new DictionaryExtended(transaction));
		}else{
			this.PaymentTransaction = null;
		}

	}

	public override string ToString()
	{
		// ID is placeholder {13} but is passed last, so it prints first in the output.
		return string.Format(
	@"[AppstoreItem: ID={13}, localizedTitle={0}, localizedDescription={1}, localizedPriceString={2}, currency={3}, locale={4}, price={5}, itemId={6}, productId={7}, productType={8}, consumable={9}, PaymentTransaction={10}, token={11}, userId={12}]",
			localizedTitle,
			localizedDescription,
			localizedPriceString,
			currency,
			locale,
			price,
			itemId,
			productId,
			productType,
			consumable,
			PaymentTransaction,
			token,
			userId,
			ID);
	}

	public Dictionary<string,object> ToDict()
	{
		Dictionary<string,object> dict = new Dictionary<string, object>();
		
		dict.Add ("_id",this.ID);
		dict.Add ("itemId",itemId);
		dict.Add ("productId",productId);
		dict.Add ("productType",productType);
		dict.Add ("price",price);
		dict.Add ("consumable",consumable);
		dict.Add ("token",token);
		dict.Add ("userId",userId);
		dict.Add ("currency",currency);
		dict.Add ("locale",locale);
		dict.Add ("localizedTitle",localizedTitle);
		dict.Add ("localizedPriceString",localizedPriceString);
		dict.Add ("localizedDescription",localizedDescription);
		// The key is left out instead of stored as null, matching the null check in the dictionary
		// constructor.
		if(PaymentTransaction != null)
			dict.Add ("PaymentTransaction",PaymentTransaction.ToDict());

		return dict;
		
	}

}
