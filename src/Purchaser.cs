/*
 * Wraps Unity IAP as a PlayerPrefs-backed singleton that configures products, starts purchases and
 * reports results through one-shot callbacks. Setup builds the product catalogue and starts
 * asynchronous initialization, and OnInitialized or OnInitializeFailed then resolves the stored
 * init callback. BuyProductByID stores a result callback, and ProcessPurchase or OnPurchaseFailed
 * resolves it later. ProcessPurchase also records each receipt's payload and signature in a
 * delimited string under KEY_PAYLOADS, and OnReceiptVerified removes a matching entry once it has
 * been verified.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using System.Collections.Generic;

public class Purchaser : PlayerPrefsManager<Purchaser>, IStoreListener
{
	// special prefs for Android wrong receipt
	public const string KEY_PAYLOADS = "obraren_payloads";
	/// <summary>
	/// Ends each stored receipt entry, so the saved string is a run of "json****signature;;;;"
	/// items.
	/// </summary>
	public const string PLAYLOADS_STRING_SEPARATOR = ";;;;";
	public const string PLAYLOADS_STRING_SIGNATURE_SEPARATOR = "****";

	/// <summary>
	/// Static, so every instance shares one store connection; both fields stay null until
	/// OnInitialized runs.
	/// </summary>
	private static IStoreController m_StoreController;
	private static IExtensionProvider m_StoreExtensionProvider;

	public static IStoreController StoreController { get{ return m_StoreController; } }
	public static IExtensionProvider StoreExtensionProvider { get{ return m_StoreExtensionProvider; } }


	//-----------------------------------------------------------------------------------------------------------------
	// INIT
	private Action<bool> m_initCallback;

	/// <summary>
	/// The callback fires exactly once: immediately if already initialized or given no products,
	/// otherwise from OnInitialized or OnInitializeFailed.
	/// </summary>
	public void Setup (List<PurchaserInitHelper> productsData, Action<bool> callback = null)
	{
		m_initCallback = callback;

		if ( IsInitialized() ) {
			_OnInit (true);
			return;
		}

		// A null list is treated the same as an empty one and reports failure.
		int len = (productsData == null) ? 0 : productsData.Count;

		if (len == 0) {
			Debug.LogError("[Purchaser][Init] No products passed");
			_OnInit (false);
			return;
		}

		var builder = ConfigurationBuilder.Instance (StandardPurchasingModule.Instance());
		builder
			.Configure<IGooglePlayConfiguration>()
			.SetPublicKey("YOUR_GOOGLE_PLAY_PUBLIC_KEY");

		PurchaserInitHelper productData;
		for (int i=0; i < len; ++i)
		{
			productData = productsData[i];

			// Only these three product types are registered; products with any other type are
			// silently left out of the catalogue.
			if (productData.ProductType == ProductType.Consumable || productData.ProductType == ProductType.NonConsumable)
			{
				builder.AddProduct( productData.ProductId, productData.ProductType );
			}
			else if (productData.ProductType == ProductType.Subscription)
			{
				// Subscriptions are registered with separate Apple and Google product names,
				// mapped to each store's name.
				builder.AddProduct( productData.ProductId,
					productData.ProductType,
					new IDs(){ {productData.SubscribeAppleName, AppleAppStore.Name}, {productData.SubscribeGoogleName, GooglePlay.Name}
				});
			}
		}

		// Initialization is asynchronous; control returns here before the store answers.
		UnityPurchasing.Initialize (this, builder);
	}
	//-----------------------------------------------------------------------------------------------------------------
	public bool IsInitialized()
	{
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}
	//-----------------------------------------------------------------------------------------------------------------
	public bool BuyProductByID (string productId, Action<PurchaseEventArgs, PurchaseProcessResult> callback, string developerPayload = null) 
	{
		// The callback is stored before any check so that the failure branches below can also
		// report through it.
		m_processCallback = callback;

		if (IsInitialized ()) 
		{
			Product product = m_StoreController.products.WithID (productId);

			// A product that is not in the configured catalogue comes back null and takes the
			// failure branch.
			if (product != null && product.availableToPurchase) 
			{
				Debug.LogFormat ("Purchasing product asynchronously: '{0}'", product.definition.id);

				if (developerPayload != null) {
					m_StoreController.InitiatePurchase (product, developerPayload);
				} else {
					// Returning true only means the purchase was started; the outcome arrives
					// later through ProcessPurchase or OnPurchaseFailed.
					m_StoreController.InitiatePurchase (product);
				}

				// result/postprocessing - see ProcessPurchase + OnPurchaseFailed
				return true;
			} 
			else 
			{
				Debug.LogError ("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
				_OnPurchaseProcess (PurchaseProcessResult.Failure);
				return false;
			}
		} 
		else 
		{
			Debug.LogError ("BuyProductID FAIL. Not initialized.");
			_OnPurchaseProcess (PurchaseProcessResult.Failure);
			return false;
		}
	}
	//-----------------------------------------------------------------------------------------------------------------
	public void RestorePurchases ()
	{
		if (!this.IsInitialized()) 
		{
			Debug.LogError ("RestorePurchases FAIL. Not initialized.");
			return;
		}

		// Restoring purchases is attempted only on iOS and macOS players; other platforms just log
		// an error.
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer ) 
		{
			Debug.Log("RestorePurchases started ...");

			var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions> ();

			// The result flag only reports whether the restore request ran, not which products
			// were restored.
			apple.RestoreTransactions ((result) => {

				Debug.LogFormat("RestorePurchases continuing: {0}. If no further messages, no purchases available to restore.", result);

			});
		} 
		else 
		{
			Debug.LogErrorFormat("RestorePurchases FAIL. Not supported on this platform. Current = {0}", Application.platform);
		}
	}
	//-----------------------------------------------------------------------------------------------------------------
	// METHODS TO IMPLEMENT INTERFACE
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log("OnInitialized: PASS");

		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;

		_OnInit (true);
	}
	//-----------------------------------------------------------------------------------------------------------------
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.LogFormat("OnInitializeFailed InitializationFailureReason: {0}", error);
		_OnInit (false);
	}
	//-----------------------------------------------------------------------------------------------------------------
	private Action< PurchaseEventArgs, PurchaseProcessResult> m_processCallback;

	/// <summary>
	/// Every call returns Complete, whether the product was valid or not, and reports Success with
	/// the event args or Failure without them.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		var validProduct = args != null &&  
			args.purchasedProduct != null && 
			args.purchasedProduct.definition != null &&
			args.purchasedProduct.definition.id != null &&
			args.purchasedProduct.definition.id.Length > 0;

		Debug.LogFormat("Processing product with id : {0}", 
			validProduct ? args.purchasedProduct.definition.id : "unknown (ERROR)"
		);

		// wrong purchases receipts handling for Android
		string payloads = GetString (KEY_PAYLOADS, string.Empty);
		string receipt = string.Empty;

		ReceiptHelperAndroid androidReceipt = JsonUtility.FromJson<ReceiptHelperAndroid>(args.purchasedProduct.receipt);
		ReceiptHelperAndroidPayload payloadData = androidReceipt.PayloadObject;

		// Builds an entry in the stored format, for example json "J" and signature "S" give
		// "J****S;;;;".
		receipt =  payloadData.json + PLAYLOADS_STRING_SIGNATURE_SEPARATOR + payloadData.signature + PLAYLOADS_STRING_SEPARATOR;

		// no such receipt stored yet
		if (!payloads.Contains( receipt )) 
		{
			SetString (KEY_PAYLOADS, payloads + receipt);
			Save();
		}




		// The receipt entry is saved before the result is reported, so it is stored even when
		// validProduct is false.
		if(validProduct)
		{
			_OnPurchaseProcess( PurchaseProcessResult.Success, args );
		}
		else
		{
			_OnPurchaseProcess( PurchaseProcessResult.Failure );
		}

		return PurchaseProcessingResult.Complete;
	}
	//-----------------------------------------------------------------------------------------------------------------
	public void OnReceiptVerified (string receipt, string signature = null) {

		// A null or empty receipt leaves the stored list unchanged.
		if (receipt == null || receipt.Length == 0)
			return;

		string payloads = GetString (KEY_PAYLOADS, string.Empty);
		string item = receipt;
		// A receipt without a signature matches only entries stored as "receipt;;;;", not ones
		// that carry a signature.
		item += (signature != null && signature.Length > 0 ) ? PLAYLOADS_STRING_SIGNATURE_SEPARATOR + signature + PLAYLOADS_STRING_SEPARATOR : PLAYLOADS_STRING_SEPARATOR;

		// Only the first occurrence is removed; for "A****s;;;;B****t;;;;" and ("B","t") the index
		// is 10 and the end index 20, giving "A****s;;;;".
		int index = payloads.IndexOf (item);

		// not found - just return
		if (index < 0)
			return;

		int nextIndex = index + item.Length;
		// When the matched item runs to the end of the string, nothing follows it and the tail is
		// empty.
		string after = (nextIndex < payloads.Length) ? payloads.Substring (nextIndex) : string.Empty;
		string before = payloads.Substring(0, index);

		// and replace
		SetString (KEY_PAYLOADS, before + after);
		Save();
	}
	//-----------------------------------------------------------------------------------------------------------------
	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		Debug.LogFormat("Error buying product with id : {0}, for reason : {1}", product.definition.id, failureReason.ToString());
		// Reported as StoreFailure, which lets callers tell a store-side failure from the local
		// Failure results.
		_OnPurchaseProcess( PurchaseProcessResult.StoreFailure );
	}
	//-----------------------------------------------------------------------------------------------------------------

	static Action<bool> ok;

	//-----------------------------------------------------------------------------------------------------------------
	// extended methods

	protected override void OnLoad ()
	{
	}
	//-----------------------------------------------------------------------------------------------------------------
	protected override void OnSave ()
	{
	}
	//-----------------------------------------------------------------------------------------------------------------
	private void _OnInit (bool success)
	{
		// The callback is called once and then cleared, so a later init result only reaches a
		// callback passed to a new Setup.
		if (m_initCallback != null) {
			m_initCallback (success);
			m_initCallback = null;
		}
	}
	//-----------------------------------------------------------------------------------------------------------------
	private void _OnPurchaseProcess (PurchaseProcessResult result = PurchaseProcessResult.Failure, PurchaseEventArgs args = null)
	{
		if (m_processCallback != null) {
            // Arguments are passed as (args, result); args is null on every failure path.
            m_processCallback(args, result);
			m_processCallback = null;
		}
	}
	//-----------------------------------------------------------------------------------------------------------------
}
