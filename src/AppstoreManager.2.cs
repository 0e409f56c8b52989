/*
 * Runs in-app purchases and keeps a saved record of which store transactions have been reported to
 * the game server. A purchase starts in BuyProduct, which stores the item in s_savedItem and logs
 * in as a guest. The login response starts the store purchase. The store result comes back through
 * OnMarketPurchaseDidSucceed, and the server's receipt verification response raises the success or
 * failure events. s_savedItem is static state shared across these asynchronous steps, so a second
 * purchase or resend started before verification returns replaces it. loadTransactionHistory must
 * run before any method that reads s_transactionHistory, which stays null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using JsonFx.Json;
using Ionic.Zlib;
using EvbeDor;
using UnityExtensions;

/// <summary>
/// Purchase record passed between the store binding, receipt verification and the saved history.
/// ToDict and the dictionary constructor use the same keys, so an item written by ToDict can be
/// rebuilt by the constructor. The localized title, description and price string are not saved.
/// </summary>
public sealed class AppstoreItem {
	public AppstoreItem(){}

	public AppstoreItem(int productType, string productId, string itemId, string price,Consumable consumable, PaymentTransaction transaction = null, string token = "", string userId = "") {
		this.itemId = itemId;
		this.productId = productId;
		this.productType = productType;
		float localPrice = 0f;
		// Dollar signs are stripped before parsing, so "$4.99" becomes 4.99. If parsing fails,
		// TryParse leaves localPrice at 0 and the item gets a price of 0 instead of throwing.
		float.TryParse(price.Replace("$", string.Empty), out localPrice);
		this.price =localPrice;
		this.consumable = (int)consumable;
		this.PaymentTransaction = transaction;
		this.token = token;
		this.userId = userId;
	}

	public AppstoreItem(DictionaryExtended dict) {
		this.itemId = dict.Get<string>("itemId");
		this.productId = dict.Get<string>("productId");
		this.productType = dict.Get<int>("productType");
		this.consumable = dict.Get<int>("consumable");
		// Convert.ToSingle accepts any boxed numeric type, so the read works whether the stored
		// number comes back as a float, a double or an integer.
		this.price = System.Convert.ToSingle(dict.Get<object>("price"));
		this.token = dict.Get<string>("token");
		this.userId = dict.Get<string>("userId");
		this.currency = dict.Get<string>("currency");
		this.locale = dict.Get<string>("locale");

		// The nested transaction is optional: ToDict leaves the key out when there is no
		// transaction, and a null lookup here leaves PaymentTransaction null.
		Dictionary<string, object> dicTransaction = dict.Get<Dictionary<string, object>>("PaymentTransaction");
		if (dicTransaction != null)
		{
			this.PaymentTransaction = new PaymentTransaction(new DictionaryExtended(dicTransaction));	
		}
		else
		{
			this.PaymentTransaction = null;
		}

	}

	public string localizedTitle { get; set; }

	public string localizedDescription { get; set; }

	public string localizedPriceString { get; set; }

	public string currency { get; set; }

	public string locale { get; set; }

	public float price { get; set; }

	public string itemId { get; set; }

	public string productId { get; set; }

	public int productType { get; set; }

	public int consumable { get; set; }

	public PaymentTransaction PaymentTransaction { get; set; }

	public string token { get; set; }

	public string userId { get; set; }

	public Dictionary<string, object> ToDict() {
		var dictionary = new Dictionary<string, object>();
		dictionary.Add("itemId", this.itemId);
		dictionary.Add("productId", this.productId);
		dictionary.Add("productType", this.productType);
		dictionary.Add("price", this.price);
		dictionary.Add("consumable", this.consumable);
		dictionary.Add("token", this.token);
		dictionary.Add("userId", this.userId);
		dictionary.Add("currency", this.currency);
		dictionary.Add("locale", this.locale);

		if (this.PaymentTransaction != null)
		{
			dictionary.Add("PaymentTransaction", this.PaymentTransaction.ToDict());
		}

		return dictionary;
	}

	public override string ToString ()
	{
		return string.Format ("[AppstoreItem: localizedTitle={0}, localizedDescription={1}, localizedPriceString={2}, currency={3}, locale={4}, price={5}, itemId={6}, productId={7}, productType={8}, consumable={9}, PaymentTransaction={10}, token={11}, userId={12}]", localizedTitle, localizedDescription, localizedPriceString, currency, locale, price, itemId, productId, productType, consumable, PaymentTransaction, token, userId);
	}

}

public class AppstoreManager : MonoBehaviour {

	private static AppstoreManager s_instance = null;

	private static GameObject s_gameObject;
	/// <summary>
	/// Item of the purchase or resend now in progress. BuyProduct, sendNextInUnsent and
	/// OnMarketPurchaseDidSucceed set it, both server response handlers read it, and it is cleared
	/// after verification.
	/// </summary>
	private static AppstoreItem s_savedItem;


	/// <summary>
	/// Two maps indexed by STATUS, both keyed by transaction identifier. Element 0 holds
	/// transactions already sent for verification, whatever the outcome. Element 1 holds those
	/// still waiting to be sent. Each transaction appears at most once per map.
	/// </summary>
	private static Dictionary<string, AppstoreItem>[] s_transactionHistory;
	/// <summary>
	/// Guards loadTransactionHistory so the maps are built and read from disk only once.
	/// </summary>
	private static bool transactionLoaded = false;

	/// <summary>
	/// The values are also array indexes into s_transactionHistory and into the list written by
	/// saveTransactionHistory, so they must stay 0 and 1.
	/// </summary>
	private enum STATUS : int {
		SENT = 0,
		UNSENT = 1
	}
	
	public static event Action< string > marketPurchaseReadyToUse;
	public static event Action marketNotAvailable;
	
	public static event Action< AppstoreItem > marketPurchaseDidSucceed;
	public static event Action< string > marketPurchaseDidFail;
	public static event Action marketPurchaseCancelled;
	
	
	
	void Awake() {
		DontDestroyOnLoad(this);
	}
	
	/// <summary>
	/// Reuses an AppstoreManager already in the scene, otherwise creates one on a new GameObject;
	/// Awake then keeps it across scene loads.
	/// </summary>
	public static void MakeAlive() {
		if (s_instance == null) {
			s_instance = FindObjectOfType(typeof(AppstoreManager)) as AppstoreManager;
			if (s_instance == null) {
				s_gameObject = new GameObject("AppstoreManager");
				s_instance = s_gameObject.AddComponent<AppstoreManager>();
			}
		}
	}

	public static void Init(string  secret) {
		AppstoreBinding.AppstoreInit(secret);
		MakeAlive();
	}

	public static bool CanMakePurchase() {
		return AppstoreBinding.CanMakePurchase();
	}

	public static bool ProductsListLoaded() {
		if(CanMakePurchase()) {
			return AppstoreBinding.ProductListLoaded();
		}
		else
		{
			return false;
		}
	}

	public static void LoadProductList(List< AppstoreItem > itemList) {
		// Skips the request when purchases are disabled or the list is already loaded, so repeated
		// calls do nothing.
		if(CanMakePurchase() && !ProductsListLoaded()) {
			AppstoreBinding.LoadProductList(itemList);
		}
	}

	/// <summary>
	/// Flags the purchase as in progress and logs in as a guest first. The store purchase itself
	/// starts only from OnGalnovoLiveBindGuestAccountResponse, after a successful login.
	/// </summary>
	public static void BuyProduct(AppstoreItem item) {
		GameStatus.InAppPurchasing = true;
		s_savedItem = item;
		
		Service.Get<ServerService>().LoginToGalnovoLiveAsGuest(1,new GalnovoAction(OnGalnovoLiveBindGuestAccountResponse));	
	}

	/// <summary>
	/// Throws if loadTransactionHistory has not run, because s_transactionHistory is still null.
	/// </summary>
	public static bool hasUnsentItems() {
		return s_transactionHistory[(int)STATUS.UNSENT].Count > 0;
	}

	public static void sendNextInUnsent() {
		if (s_transactionHistory[(int)STATUS.UNSENT].Count > 0) {
			// Resends one pending item for verification without buying again. The verification
			// handler then moves it to the sent map whatever the result, so repeated calls drain
			// the unsent map.
			AppstoreItem item = s_transactionHistory[(int)STATUS.UNSENT].Values.First();

			GameStatus.InAppPurchasing = true;
			s_savedItem = item;
			Service.Get<ServerService>().VerifyReceipt(item, new GalnovoAction(OnGalnovoLiveVerifyReceiptResponse));
		}
	}

	public void OnMarketReadyToUse(string localizedPriceDic) {
		if (marketPurchaseReadyToUse != null) {
			marketPurchaseReadyToUse(localizedPriceDic);
		}
	}
	
	public void OnMarketNotAvailable() {
		if (marketNotAvailable != null) {
			marketNotAvailable();
		}
	}
	
	public void OnMarketPurchaseDidSucceed(string result) {
		// The store reports the purchase as JSON, which is read straight into an AppstoreItem.
		AppstoreItem item = JsonReader.Deserialize< AppstoreItem >(result);
		
		// A transaction already in the sent map, or one with no transaction to key it by, is
		// reported as a failure instead of being verified again.
		if (isSent(item)) {
			OnMarketPurchaseDidFail(null);
		} else {
			// The item is recorded as unsent and saved before the server call. A purchase whose
			// verification never completes can then be resent later through sendNextInUnsent.
			addToUnsentList(item);
			s_savedItem = item;
			Service.Get<ServerService>().VerifyReceipt(item, new GalnovoAction(OnGalnovoLiveVerifyReceiptResponse));
		}
	}
	
	public void OnMarketPurchaseDidFail(string error) {
		GameStatus.InAppPurchasing = false;
		
		if (marketPurchaseDidFail != null) {
			marketPurchaseDidFail(error);
		}
	}
	
	public void OnMarketPurchaseCancelled(string status) {
		GameStatus.InAppPurchasing = false;
		
		if (marketPurchaseCancelled != null) {
			marketPurchaseCancelled();
		}
	}

	private static bool PlayerHasGalnovoLiveUserID()
	{
		Player player = GameLoader.Instance.GameStateManager.GamePlayer;

		return player != null && !string.IsNullOrEmpty(player.galnovoLiveUserID);
	}

	private static void OnGalnovoLiveBindGuestAccountResponse(object[] param)
	{
		// Expects the first parameter to be the HTTP response. Its body is parsed twice: loosely
		// for the status, then as a typed login response.
		HttpResponse response = param[0] as HttpResponse;
		var bindRespData = JsonReader.Deserialize<Dictionary<string, System.Object>>(response.ResponseData);
		if(bindRespData["status"].ToString().Equals("successful"))
		{
			D.Log("OnGalnovoLiveBindGuestAccountResponse success"); 
			GalnovoLiveLoginResponse loginRespData = JsonReader.Deserialize<GalnovoLiveLoginResponse>(response.ResponseData);

			// Update galnovo access info for new account
			loginRespData.UpdateGalnovoAccessInfo(NetworkType.Guest);

			GamePlayer gamePlayer = GameUtility.GetGamePlayer();

			// The new guest credentials are stored on the player and marked dirty before the store
			// purchase starts with the item saved by BuyProduct.
			gamePlayer.galnovoLiveUserID = loginRespData.game_user_id;
			gamePlayer.galnovoLiveToken = loginRespData.token;
			gamePlayer.IsDirty = true;

			if (s_savedItem != null) {
				AppstoreBinding.BuyProduct(s_savedItem);
			}
		}
		else
		{
			// On a failed login no purchase is started and listeners receive marketNotAvailable.
			D.Log("OnGalnovoLiveBindGuestAccountResponse failure"); 
			
			if (marketNotAvailable != null) {
				marketNotAvailable();
			}
		}
	}
	
	private static void OnGalnovoLiveVerifyReceiptResponse(object[] param) {

		HttpResponse response = param[0] as HttpResponse;
		var verifyData = JsonReader.Deserialize<Dictionary<string, System.Object>>(response.ResponseData);
		
		// Success needs both a successful status and a positive top-up amount. A "successful"
		// response with a top-up of 0 falls through to the ALREADY_VERIFIED check below.
		if (verifyData["status"].ToString().Equals("successful") &&
			Convert.ToInt32(verifyData["topup_amount"]) > 0
		) {
			// The local sent map decides the outcome here: a transaction already recorded as sent
			// is reported as failed even when the server accepts it.
			if (transactionAlreadySent(s_savedItem.PaymentTransaction.transactionIdentifier)) {
				if (marketPurchaseDidFail != null) {
					marketPurchaseDidFail("Verification failed!");
				}
			} else {
				if (marketPurchaseDidSucceed != null) {
					marketPurchaseDidSucceed(s_savedItem);
				}
			}
		}
		else if(Convert.ToInt32(verifyData["status_no"]) == (int)StatusCode.ALREADY_VERIFIED && !transactionAlreadySent(s_savedItem.PaymentTransaction.transactionIdentifier))
		{
			//Even if the topup amount is 0, an already verified receipt that is not in the local history is processed as success
			if (marketPurchaseDidSucceed != null) {
				marketPurchaseDidSucceed(s_savedItem);
			}
		}
		else
		{

			if (marketPurchaseDidFail != null) {
				marketPurchaseDidFail("Verification failed!");
			}
		}
		
		// Runs for every outcome, so a verified, rejected or duplicate transaction leaves the
		// unsent map and is not resent. The history file is rewritten each time.
		addToSentList(s_savedItem);
		s_savedItem = null;

		GameStatus.InAppPurchasing = false;

		//Reconnect to the account that is currently being played, so the account guest login that we used to make IAP does not cause issues
		Service.Get<ServerService>().Connect();
	}

	private static bool transactionAlreadySent(string transactionIdentifier) {
		return s_transactionHistory[(int)STATUS.SENT].ContainsKey(transactionIdentifier);
	}

	/// <summary>
	/// Counts a null item or a missing transaction as sent, so OnMarketPurchaseDidSucceed never
	/// looks up a null key.
	/// </summary>
	private static bool isSent(AppstoreItem item) {
		if (item == null || item.PaymentTransaction == null) {
			return true;
		}
		
		return s_transactionHistory[(int)STATUS.SENT].ContainsKey(item.PaymentTransaction.transactionIdentifier);
	}

	/// <summary>
	/// Moves the item from the unsent map to the sent map under its transaction identifier, then
	/// saves. Items without a transaction are ignored and nothing is written.
	/// </summary>
	private static void addToSentList(AppstoreItem item) {
		if (item.PaymentTransaction != null) {
			s_transactionHistory[(int)STATUS.SENT][item.PaymentTransaction.transactionIdentifier] = item;
			s_transactionHistory[(int)STATUS.UNSENT].Remove(item.PaymentTransaction.transactionIdentifier);
			
			saveTransactionHistory();
		}
	}

	private static void addToUnsentList(AppstoreItem item) {
		if (item.PaymentTransaction != null) {
			s_transactionHistory[(int)STATUS.UNSENT][item.PaymentTransaction.transactionIdentifier] = item;
			
			saveTransactionHistory();
		}
		
	}
	
	public static void loadTransactionHistory() {
		if (transactionLoaded)
			return;
		
		// Both maps are created before the file check, so a missing or empty file leaves empty
		// maps instead of null ones.
		s_transactionHistory = new Dictionary< string, AppstoreItem >[] { new Dictionary< string, AppstoreItem >(),
															new Dictionary< string, AppstoreItem >() };
		
		string filePath = LocalPath.GameStatePath;
		string fullPath = filePath + "thistory";
		
		if(EvbeDorUtilities.CheckForExists(filePath, "thistory")) {
			try {
				byte[] bytes = File.ReadAllBytes(fullPath);
				
				if ((bytes != null) && (bytes.Length > 0)) {
					
					string unpackedData = ZlibStream.UncompressString(bytes);
					// Reverses saveTransactionHistory: the bytes are decompressed, the text
					// decrypted, then parsed as a two-element JSON array of sent and unsent maps.
					var jsonObject = JsonReader.Deserialize< object[] >(EncryptionExtensions.Decrypt<EncryptionExtensions.Kind>(unpackedData));
					// Each element is read only when it parsed as a dictionary; otherwise that map
					// stays empty.
					if (jsonObject[0].GetType().Equals(typeof(Dictionary< string, object >))) {
						var sendHistory = (Dictionary< string, object >)jsonObject[0];
						
						foreach (KeyValuePair<string, System.Object> kvp in sendHistory)
						{
							var item = new AppstoreItem(new DictionaryExtended((Dictionary< string, object >)kvp.Value));
							s_transactionHistory[(int)STATUS.SENT].Add(kvp.Key, item);
						}
					}
					
					if (jsonObject[1].GetType().Equals(typeof(Dictionary< string, object >))) {
						var unsentHistory = (Dictionary< string, object >)jsonObject[1];
						
						foreach (KeyValuePair<string, System.Object> kvp in unsentHistory)
						{
							var item = new AppstoreItem(new DictionaryExtended((Dictionary< string, object >)kvp.Value));
							s_transactionHistory[(int)STATUS.UNSENT].Add(kvp.Key, item);
						}
					}
				}
			} catch (ZlibException ex) {
				// Only decompression errors are wrapped, with the zlib message. Decryption errors,
				// JSON errors and Add errors on duplicate keys propagate unchanged. Any of these
				// leaves transactionLoaded false, so a later call rebuilds the maps and tries
				// again.
				throw new System.SystemException("Invalid Data compression: " + ex.Message);
			}
		}

		transactionLoaded = true;
	}
	
	private static void saveTransactionHistory() {
		string filePath = LocalPath.GameStatePath;
		string fullPath = filePath + "thistory";
		
		Directory.CreateDirectory(filePath);

		// Rebuilds the two-element layout the loader expects, converting each item with ToDict.
		var transactionList = new Dictionary< string, object >[] { new Dictionary< string, object >(),
															   new Dictionary< string, object >() };

		foreach (KeyValuePair<string, AppstoreItem> kvp in s_transactionHistory[(int)STATUS.SENT])
		{
			transactionList[(int)STATUS.SENT].Add(kvp.Key, kvp.Value.ToDict());
		}

		foreach (KeyValuePair<string, AppstoreItem> kvp in s_transactionHistory[(int)STATUS.UNSENT])
		{
			transactionList[(int)STATUS.UNSENT].Add(kvp.Key, kvp.Value.ToDict());
		}

		// Serialized as JSON, then encrypted, then compressed: the exact order
		// loadTransactionHistory undoes.
		string jsonData = JsonWriter.Serialize(transactionList).Encrypt<EncryptionExtensions.Kind>();
		byte[] serializedData = ZlibStream.CompressString(jsonData);
		// FileMode.Create truncates any existing file, so each save replaces the whole history.
		using (FileStream fs = new FileStream(fullPath, FileMode.Create)) {
			
			try {
				IAsyncResult result = fs.BeginWrite(serializedData, 0, serializedData.Length
					, new AsyncCallback(OnWriteBytesComplete), fs);
			} catch (SystemException ex) {
				D.Log("Exception occoured while writing" + ex.Message);
			} finally {
				fs.Close();
			}
			
		}
	}

	/// <summary>
	/// Completion callback for BeginWrite; the stream arrives as the async state.
	/// </summary>
	private static void OnWriteBytesComplete(IAsyncResult AsyncResult) {
		FileStream fs = (FileStream)AsyncResult.AsyncState;
		fs.EndWrite(AsyncResult);
	}
}
