/*
 * A store payment record whose transactionIdentifier keys the purchase history, converted to and
 * from a dictionary with the same five keys so it can be nested in an item and stored. The string
 * constructors fill unknown fields with empty strings instead of null and set the state to 0.
 */
using System.Collections.Generic;
using EvbeDor;
public sealed class PaymentTransaction {
	/// <summary>
	/// Used as the dictionary key for the sent and unsent transaction lists, so it must be unique
	/// per purchase.
	/// </summary>
	public string transactionIdentifier {get;set;}
	public string transactionReceipt {get;set;}
	public string transactionSignature {get;set;}
	public string transactionDate {get;set;}
	public int transactionState {get;set;}

	public PaymentTransaction(){}

	/// <summary>
	/// Fields not supplied become empty strings, not null, so ToDict writes "" for them.
	/// </summary>
	public PaymentTransaction(string transactionReceipt){
		this.transactionIdentifier = string.Empty;
		this.transactionReceipt = transactionReceipt;
		this.transactionSignature = string.Empty;
		this.transactionDate = string.Empty;
		this.transactionState = 0;
	}

	public PaymentTransaction(string transactionIdentifier, string transactionReceipt){
		this.transactionIdentifier = transactionIdentifier;
		this.transactionReceipt = transactionReceipt;
		this.transactionSignature = string.Empty;
		this.transactionDate = string.Empty;
		this.transactionState = 0;
	}
	
	/// <summary>
	/// Reads exactly the keys ToDict writes; the state comes back as int.
	/// </summary>
	public PaymentTransaction(DictionaryExtended dict)
	{
		this.transactionIdentifier = dict.Get<string>("transactionIdentifier");
		this.transactionReceipt = dict.Get<string>("transactionReceipt");
		this.transactionSignature = dict.Get<string>("transactionSignature");
		this.transactionDate = dict.Get<string>("transactionDate");
		this.transactionState = dict.Get<int>("transactionState");
	}

	public Dictionary<string,object> ToDict()
	{
		Dictionary<string,object> dict = new Dictionary<string, object>();
	
		dict.Add ("transactionIdentifier",transactionIdentifier);
		dict.Add ("transactionReceipt",transactionReceipt);
		dict.Add ("transactionSignature",transactionSignature);
		dict.Add ("transactionDate",transactionDate);
		dict.Add ("transactionState",transactionState);
		
		return dict;
		
	}
}
