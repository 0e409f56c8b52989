/*
 * Drives a purchase from the store to server credit while keeping a local history that stops one
 * transaction being credited twice. BuyProduct saves the item in s_savedItem, sets the purchasing
 * flag and calls the native store; results come back to the instance callbacks. On success the
 * purchase is merged with catalog data, rejected if its identifier is already sent, saved as
 * unsent, finished with the store, and sent for receipt verification. The verify response raises
 * the succeed or fail event, moves the item to the sent list, clears s_savedItem and the flag, and
 * reconnects to the server. loadTransactionHistory must run before any history method, because
 * they index an array that is null until then, and s_savedItem allows only one purchase in flight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using EvbeDor;
using JsonFx.Json;
using UnityExtensions;
using Ionic.Zlib;


public class AppstoreManager : MonoBehaviour
{
	private static AppstoreManager s_instance = null;
	private static GameObject s_gameObject = null;
	
	public AppstoreManager ()
	{
	}

	void Awake()
	{
		DontDestroyOnLoad(this);
	}
	
	public static void MakeAlive()
	{
		if(s_instance == null)
		{
			s_instance = FindObjectOfType(typeof(AppstoreManager)) as AppstoreManager;
			if(s_instance == null)
			{
				s_gameObject = new GameObject("AppstoreManager");
				s_instance = s_gameObject.AddComponent<AppstoreManager>();
			}
		}
	}

    public static event Action<string> marketPurchaseReadyToUse;
    public static event Action marketNotAvailable;
    public static event Action<AppstoreItem> marketPurchaseDidSucceed;
    public static event Action<string,AppstoreItem> marketPurchaseDidFail;
    public static event Action<AppstoreItem> marketPurchaseCancelled;

	/// <summary>
	/// The native binding is created before the component, so the object the static checks call
	/// into exists first.
	/// </summary>
	public static void Init(string secret)
    {
		AppstoreBinding.AppstoreInit (secret);

		MakeAlive();

	}

    public static bool CanMakePurchase()
    {
			
		return AppstoreBinding.CanMakePurchase();
    }

	public static bool ProductsListLoaded(){

		// Short-circuits, so the product list is only queried once purchases are possible.
		return CanMakePurchase() && AppstoreBinding.ProductListLoaded();
	}

	public static void LoadProductList(List<AppstoreItem> itemList)
	{
		
		// Does nothing at all when purchases are unavailable; no event is raised.
		if (CanMakePurchase()) {
			AppstoreBinding.LoadProductList(itemList);
		}
	}

	public static void BuyProduct(AppstoreItem item){

		// The flag stays set until the fail, cancel or verify-response path clears it.
		GameStatus.InAppPurchasing = true;
		s_savedItem = item;
		AppstoreBinding.BuyProduct(s_savedItem);
	}

	public void OnMarketReadyToUse(string localizedPriceDic)
	{
		if (marketPurchaseReadyToUse != null)
			marketPurchaseReadyToUse(localizedPriceDic);

	}
	
	public void OnMarketNotAvailable()
	{
		if (marketNotAvailable != null)
			marketNotAvailable();

	}
	
	public void OnMarketPurchaseDidSucceed(string result)
	{		
		AppstoreItem item = JsonReader.Deserialize<AppstoreItem>(result);
		
		string productId = item.productId;
		// The dictionary indexer throws if the store returns a productId that is missing from the
		// player's catalog.
		AppstoreItem local_item = GameUtility.GetGamePlayer().appStoreItemDict [productId];
		// Catalog values overwrite what the store reported, so ID, price and currency always come
		// from game data.
		item.ID = local_item.ID;
		item.itemId = local_item.itemId;
		item.currency = local_item.currency;
		item.price = local_item.price;
		item.locale = local_item.locale;

		//check if transaction already exists in transaction history, meaning this transaction is already sent
		if(isSent(item)){
			OnMarketPurchaseDidFail(null);
			return;
		}
		
		//add to list of unsent transactions
		addToUnsentList(item);
		s_savedItem = item;
		AppstoreBinding.FinishTransaction ();

		Service.Get<ServerService> ().VerifyReceipt (Service.Get<IAPService> ().FirstTimePromo, item, 0, new GalnovoAction (OnVerifyReceiptResponse));
		
	}
	
	public void OnMarketPurchaseDidFail(string error)
	{
		GameStatus.InAppPurchasing = false;
		if (marketPurchaseDidFail != null)
			marketPurchaseDidFail (error, s_savedItem);
	}
	
	public void OnMarketPurchaseCancelled(string status)
	{
		GameStatus.InAppPurchasing = false;
		if (marketPurchaseCancelled != null)
			marketPurchaseCancelled (s_savedItem);
	}
	
	private static bool PlayerHasGalnovoLiveUserID()
	{
		var player = GameLoader.Instance.GameStateManager.GamePlayer;
		return player != null && !String.IsNullOrEmpty(player.galnovoLiveUserID);
	}
	
	private static void OnVerifyReceiptResponse(object[] param)
	{
		// The callback's first parameter is the HTTP response; it is not null-checked.
		HttpResponse httpResponse = param[0] as HttpResponse;
		if(httpResponse.IsSuccess()){
		
			Dictionary<string,object> response = JsonReader.Deserialize<Dictionary<string,object>>(httpResponse.GetDecodedResponse());
			// Credit needs a topup_amount above 0; 0 or less raises no event but still falls
			// through to move the item to the sent list. A missing key throws.
			if(Convert.ToInt32(response["topup_amount"]) > 0)
			{
				//make sure transaction is not sent
				if(transactionAlreadySent(s_savedItem.PaymentTransaction.transactionIdentifier)){
					if (marketPurchaseDidFail != null)
						marketPurchaseDidFail ("Verification failed!", s_savedItem);
				}
				else if (marketPurchaseDidSucceed != null)
				{
					marketPurchaseDidSucceed(s_savedItem);
				}
			}
		}else {
			
			// The polling popup is hidden only on HTTP failure; each status maps to its own fail
			// message and popup text, and OK closes the topmost popup.
			Service.Get<PopupService>().HidePolling();

			if (httpResponse.Status == StatusCode.GALNOVO_LIVE_PAYMENT_ALREADY_CLAIMED || httpResponse.Status == StatusCode.PAYMENT_ALREADY_CLAIMED) {

				if (marketPurchaseDidFail != null)
					marketPurchaseDidFail ("Duplicate Payment!", s_savedItem);

				Service.Get<PopupService> ().ShowGeneralPopup (Text.Get ("PAYMENT_ERROR_TITLE"), Text.Get ("PAYMENT_ERROR_BODY_ALREADY_CLAIMED"), ErrorType.NORMAL,
					Text.Get ("BUTTON_OK"),
					new GalnovoAction (action => {
					Service.Get<PopupService> ().CloseTopestPopup (false);
				}),
					String.Empty);

			}

			else if (httpResponse.Status == StatusCode.PAYMENT_VERIFY_FAILED) {
				if (marketPurchaseDidFail != null)
					marketPurchaseDidFail ("Verification failed!", s_savedItem);

				Service.Get<PopupService> ().ShowGeneralPopup (Text.Get ("PAYMENT_ERROR_TITLE"), Text.Get ("PAYMENT_ERROR_BODY_VERIFICATION_ERROR"), ErrorType.NORMAL,
					Text.Get ("BUTTON_OK"),
					new GalnovoAction (action => {
					Service.Get<PopupService> ().CloseTopestPopup (false);
				}),
					String.Empty);

			}
			else if (httpResponse.Status == StatusCode.GALNOVO_LIVE_AUTHENTICATION_ERROR) {
				if (marketPurchaseDidFail != null)
					marketPurchaseDidFail ("Galnovo Live Authentication Error!", s_savedItem);
				Service.Get<PopupService> ().ShowGeneralPopup (Text.Get ("PAYMENT_ERROR_TITLE"), Text.Get ("PAYMENT_ERROR_BODY_GUMILIVE_AUTH_ERROR"), ErrorType.NORMAL,
					Text.Get ("BUTTON_OK"),
					new GalnovoAction (action => {
					Service.Get<PopupService> ().CloseTopestPopup (false);
				}),
					String.Empty);

			} 
			else if (httpResponse.Status == StatusCode.GALNOVO_LIVE_GENERAL_ERROR) {
				if (marketPurchaseDidFail != null)
					marketPurchaseDidFail ("Galnovo Live General Error!", s_savedItem);

				Service.Get<PopupService> ().ShowGeneralPopup (Text.Get ("PAYMENT_ERROR_TITLE"), Text.Get ("PAYMENT_ERROR_BODY_GUMILIVE_GENERAL_ERROR"), ErrorType.NORMAL,
					Text.Get ("BUTTON_OK"),
					new GalnovoAction (action => {
					Service.Get<PopupService> ().CloseTopestPopup (false);
				}),
					String.Empty);

			}

			else {
				if (marketPurchaseDidFail != null)
					marketPurchaseDidFail ("Unknown Error!", s_savedItem);

				Service.Get<PopupService> ().ShowGeneralPopup (Text.Get ("PAYMENT_ERROR_TITLE"), Text.Get ("PAYMENT_ERROR_BODY_UNKNOWN_ERROR"), ErrorType.NORMAL,
					Text.Get ("BUTTON_OK"),
					new GalnovoAction (action => {
					Service.Get<PopupService> ().CloseTopestPopup (false);
				}),
					String.Empty);

			}
		} 
	
			
		
		// Reached after success and every failure alike, so a verified or rejected transaction
		// leaves the unsent list and is never resubmitted.
		addToSentList(s_savedItem);
		s_savedItem = null;
		
		GameStatus.InAppPurchasing = false;

		// Connect to the server to refresh the player object so IAP checks will work properly.
		Service.Get<ServerService>().Connect();
	}
	
	private static bool transactionAlreadySent(string transactionIdentifier){
		// Throws if the history has not been loaded yet.
		return s_transactionHistory[(int)STATUS.SENT].ContainsKey(transactionIdentifier);
	}
	
	private static bool isSent(AppstoreItem item){
		if(item == null || item.PaymentTransaction == null || s_transactionHistory[(int)STATUS.SENT].ContainsKey(item.PaymentTransaction.transactionIdentifier))
			return true;
		else
			return false;
	}
	
	private static void addToSentList(AppstoreItem item){
		if(item.PaymentTransaction != null){
			// Indexer assignment overwrites an existing entry instead of throwing, and the whole
			// history is saved on every change.
			s_transactionHistory[(int)STATUS.SENT][item.PaymentTransaction.transactionIdentifier] = item;
			s_transactionHistory[(int)STATUS.UNSENT].Remove(item.PaymentTransaction.transactionIdentifier);
			saveTransactionHistory();
		}
	}
	
	private static void addToUnsentList(AppstoreItem item){
		if(item.PaymentTransaction != null){
			// Items without a transaction are not recorded, since they have no identifier to key
			// on.
			s_transactionHistory[(int)STATUS.UNSENT][item.PaymentTransaction.transactionIdentifier] = item;
			saveTransactionHistory();
		}
	}
			
	public static bool hasUnsentItems(){
		return s_transactionHistory[(int)STATUS.UNSENT].Count > 0;
	}

	public static void sendNextInUnsent(){
		
		if(s_transactionHistory[(int)STATUS.UNSENT].Count > 0){
			// Takes the first entry in dictionary enumeration order, which is not a guaranteed
			// order; only one item is sent per call, and the next must wait for its response
			// because s_savedItem is shared.
			AppstoreItem item = s_transactionHistory[(int)STATUS.UNSENT].First().Value;
			GameStatus.InAppPurchasing = true;
			s_savedItem = item;
			
			Service.Get<ServerService>().VerifyReceipt(Service.Get<IAPService>().FirstTimePromo, item, 0, new GalnovoAction(OnVerifyReceiptResponse));
		}
	}
	
	/// <summary>
	/// SENT = 0 and UNSENT = 1 index both the in-memory array and the stored array, so the file's
	/// slot order follows this enum.
	/// </summary>
	private enum STATUS:int{
		SENT,
		UNSENT
	};
	private static AppstoreItem s_savedItem = null;
	
	public static void loadTransactionHistory(){
		
		// Loads only once; a later call after success keeps the in-memory history.
		if(transactionLoaded)
		{
			return;
		}

		s_transactionHistory = new Dictionary<String, AppstoreItem>[2]
		{
			new Dictionary<String, AppstoreItem>(), //sent lists, to prevent duplication
			new Dictionary<String, AppstoreItem>() //unsent lists, to prevent duplication
		};
		
		string gameStatePath = LocalPath.GameStatePath;
		// Plain concatenation, so a path ".../state/" gives ".../state/thistory".
		string transactionsStoragePath = gameStatePath + "thistory";
		
		if(EvbeDorUtilities.CheckForExists(gameStatePath,"thistory"))
		{					
			//now we can get the bytes
			try
			{
				byte[] bytes = File.ReadAllBytes(transactionsStoragePath);
				if(bytes != null && bytes.Length > 0){
					// Reverses saveTransactionHistory: decompress, decrypt, then parse into a
					// two-slot array.
					string serializedList = GZipStream.UncompressString(bytes);
					var transactionStorage = JsonReader.Deserialize<object[]>(EncryptionExtensions.Decrypt(serializedList));
					// Each slot is loaded only if it was parsed as a string-keyed dictionary;
					// otherwise that list stays empty.
					if(transactionStorage[0].GetType().Equals(typeof(Dictionary<string, object>))){
						Dictionary<string,object> sentList = (Dictionary<string,object>)transactionStorage[0];
						
						foreach(KeyValuePair<string, object> item in sentList){
							AppstoreItem appstoreItem = new AppstoreItem(new DictionaryExtended((Dictionary<string,object>)item.Value));
							s_transactionHistory[(int)STATUS.SENT].Add(item.Key, appstoreItem);
						}
					}
					if(transactionStorage[1].GetType().Equals(typeof(Dictionary<string, object>))){
						Dictionary<string,object> unsentList = (Dictionary<string,object>)transactionStorage[1];
						
						foreach(KeyValuePair<string, object> item in unsentList){
							AppstoreItem appstoreItem = new AppstoreItem(new DictionaryExtended((Dictionary<string,object>)item.Value));
							s_transactionHistory[(int)STATUS.UNSENT].Add(item.Key, appstoreItem);
						}
					}
				}
				
			}
			catch(ZlibException e){
				throw new System.SystemException("Invalid Data compression: "+e.Message);
			}
			
		}
		
		// Set even when no file exists, leaving both lists empty.
		transactionLoaded = true;


	}
	
	private static void saveTransactionHistory(){
		string gameStatePath = LocalPath.GameStatePath;
		string transactionsStoragePath = gameStatePath + "thistory";
		
		// Creates the directory if needed, so the first save works on a fresh install.
		Directory.CreateDirectory(gameStatePath);
		
		Dictionary<string,object>[] transactions = new Dictionary<string, object>[2]{
			new Dictionary<string,object>(),
			new Dictionary<string,object>()
		};
		
		foreach(KeyValuePair<string, AppstoreItem> item in s_transactionHistory[(int)STATUS.SENT]){
			transactions[(int)STATUS.SENT].Add(item.Key, item.Value.ToDict());
		}
		
		foreach(KeyValuePair<string, AppstoreItem> item in s_transactionHistory[(int)STATUS.UNSENT]){
			transactions[(int)STATUS.UNSENT].Add(item.Key, item.Value.ToDict());
		}	
		
		// The stored data is JSON, then encrypted, then gzip-compressed, the reverse of the order
		// used in loadTransactionHistory.
		string bareText = EncryptionExtensions.Encrypt(
													JsonWriter.Serialize(transactions));
		
		var gzippedFileBytes = GZipStream.CompressString(bareText);				
		
		using(var fileStream = new FileStream(transactionsStoragePath, FileMode.OpenOrCreate))			
		{					
			try
			{
				// The stream is passed as the async state so OnWriteBytesComplete can end the
				// write on it.
				IAsyncResult AsyncResult = fileStream.BeginWrite(gzippedFileBytes, 0, gzippedFileBytes.Length, new AsyncCallback(OnWriteBytesComplete), fileStream);					
			}
			catch(SystemException ex)
			{
				D.Log("Exception occoured while writing" + ex.Message);					
			}
			finally	{
				fileStream.Close();				
			}			
		}
	}
	
	//write bytes callback
	private static void OnWriteBytesComplete(IAsyncResult AsyncResult)
	{			
		FileStream fileStream = (FileStream)AsyncResult.AsyncState;				
		fileStream.EndWrite(AsyncResult);				
	}
		
	/// <summary>
	/// Two dictionaries keyed by transaction identifier, indexed by STATUS; null until
	/// loadTransactionHistory runs.
	/// </summary>
	private static Dictionary<string, AppstoreItem>[] s_transactionHistory = null;
	
	private static bool transactionLoaded = false;
}
