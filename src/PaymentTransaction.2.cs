/*
 * Holds one payment transaction as four strings and an int state, and converts it to and from
 * key-value form. The dictionary constructor reads the same five keys that ToDict writes, so the
 * two round-trip when those keys are present.
 */
using System.Collections.Generic;
using UnityEngine;

using EvbeDor;

public sealed class PaymentTransaction {
	public PaymentTransaction() {
	}

	/// <summary>
	/// Builds a transaction from a receipt alone; the other strings become empty rather than null,
	/// and the state becomes 0.
	/// </summary>
	public PaymentTransaction(string transactionReceipt) {
		transactionIdentifier = string.Empty;
		this.transactionReceipt = transactionReceipt;
		transactionSignature = string.Empty;
		transactionDate = string.Empty;
		transactionState = 0;
	}

	public PaymentTransaction(EvbeDor.DictionaryExtended dict) {
		transactionIdentifier = dict.Get<string>("transactionIdentifier");
		transactionReceipt = dict.Get<string>("transactionReceipt");
		transactionSignature = dict.Get<string>("transactionSignature");
		transactionDate = dict.Get<string>("transactionDate");
		transactionState = dict.Get<int>("transactionState");
	}

	public string transactionIdentifier {
		get; set;
	}

	public string transactionReceipt {
		get; set;
	}

	public string transactionSignature {
		get; set;
	}

	public string transactionDate {
		get; set;
	}

	public int transactionState {
		get; set;
	}

	/// <summary>
	/// Returns a new dictionary on each call.
	/// </summary>
	public Dictionary<string, object> ToDict() {
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("transactionIdentifier", transactionIdentifier);
		dict.Add("transactionReceipt", transactionReceipt);
		dict.Add("transactionSignature", transactionSignature);
		dict.Add("transactionDate", transactionDate);
		dict.Add("transactionState", transactionState);
		return dict;
	}
}
