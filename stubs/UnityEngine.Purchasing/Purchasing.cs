// Stand-in for Unity IAP (UnityEngine.Purchasing), a billing service that is not rebuilt. The store
// initialises with the products the game configures and answers every purchase unpaid (PaymentDeclined);
// only a test's own call to FakeStore.PayNextPurchase makes one succeed, with the receipt the test gives;
// the receipts it delivered are kept for the purchase check of the GameSparks stand-in.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

	public class ProductDefinition
	{
		public ProductDefinition(string id, ProductType type) { this.id = id; storeSpecificId = id; this.type = type; }
		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }
	}

	public class ProductMetadata
	{
		public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
		{
			localizedPriceString = priceString; localizedTitle = title; localizedDescription = description;
			isoCurrencyCode = currencyCode; this.localizedPrice = localizedPrice;
		}
		public string localizedPriceString { get; private set; }
		public string localizedTitle { get; private set; }
		public string localizedDescription { get; private set; }
		public string isoCurrencyCode { get; private set; }
		public decimal localizedPrice { get; private set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata) { this.definition = definition; this.metadata = metadata; }
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		/// <summary>
		/// Always true in this stub, unlike Unity IAP, where it depends on what the store reports
		/// for the product.
		/// </summary>
		public bool availableToPurchase { get { return true; } }
		public string transactionID { get; internal set; }
		public string receipt { get; internal set; }
		public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
	}

	public class ProductCollection
	{
		readonly List<Product> m_products;
		internal ProductCollection(List<Product> products) { m_products = products; }
		public Product WithID(string id) { return m_products.FirstOrDefault(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
		public Product purchasedProduct { get; private set; }
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void InitiatePurchase(Product product, string payload);
	}

	public interface IStoreExtension { }
	public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }
	public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }
	public interface IStoreConfiguration { }
	public interface IGooglePlayConfiguration : IStoreConfiguration { void SetPublicKey(string key); }

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public static class AppleAppStore { public const string Name = "AppleAppStore"; }
	public static class GooglePlay { public const string Name = "GooglePlay"; }

	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		readonly Dictionary<string, string> m_ids = new Dictionary<string, string>();
		public void Add(string id, params string[] stores) { foreach (var s in stores) m_ids[s] = id; }
		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return m_ids.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public interface IPurchasingModule { }
	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ConfigurationBuilder : IGooglePlayConfiguration
	{
		internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
		public T Configure<T>() where T : IStoreConfiguration { return (T)(object)this; }
		public void SetPublicKey(string key) { }
		public ConfigurationBuilder AddProduct(string id, ProductType type) { m_products.Add(new ProductDefinition(id, type)); return this; }
		/// <summary>
		/// The store IDs are dropped, so storeSpecificId stays the product id, unlike Unity IAP,
		/// which takes the ID given for the current store.
		/// </summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs) { return AddProduct(id, type); }
	}

	public static class UnityPurchasing
	{
		/// <summary>Initialises the store on the next frame with the configured products.</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var store = new FakeStore(listener, builder.m_products);
			FakeStore.OnNextFrame(() => listener.OnInitialized(store, store));
		}
	}

	/// <summary>The store behind the stand-in: unpaid unless a test pays the next purchase.</summary>
	public sealed class FakeStore : IStoreController, IExtensionProvider, IAppleExtensions
	{
		static string s_nextReceipt;
		static readonly List<string> s_delivered = new List<string>();
		readonly IStoreListener m_listener;
		int m_transactions;

		internal FakeStore(IStoreListener listener, List<ProductDefinition> definitions)
		{
			m_listener = listener;
			products = new ProductCollection(definitions.Select(d => new Product(d, new ProductMetadata("", d.id, "", "", 0m))).ToList());
		}

		static FakeStore() { EngineLoop.OnReset += () => { s_nextReceipt = null; s_delivered.Clear(); }; }

		/// <summary>Test hook: the next purchase is paid, with this store receipt.</summary>
		public static void PayNextPurchase(string receipt) { s_nextReceipt = receipt; }

		/// <summary>The receipts of the purchases paid so far.</summary>
		public static IList<string> DeliveredReceipts { get { return s_delivered.AsReadOnly(); } }

		internal static void OnNextFrame(Action action)
		{
			int frame = Time.frameCount;
			Action run = null;
			run = () => { if (Time.frameCount <= frame) return; EngineLoop.OnFrame -= run; action(); };
			EngineLoop.OnFrame += run;
		}

		public ProductCollection products { get; private set; }
		public void InitiatePurchase(Product product) { InitiatePurchase(product, null); }
		public void InitiatePurchase(Product product, string payload)
		{
			string receipt = s_nextReceipt;
			s_nextReceipt = null;
			OnNextFrame(() =>
			{
				if (receipt == null) { m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
				product.receipt = receipt;
				s_delivered.Add(receipt);
				product.transactionID = "T" + (++m_transactions);
				// The returned PurchaseProcessingResult is dropped, unlike Unity IAP, where
				// Pending keeps the transaction open until ConfirmPendingPurchase.
				m_listener.ProcessPurchase(new PurchaseEventArgs(product));
			});
		}
		public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }
		/// <summary>
		/// Calls back true without replaying anything, unlike Unity IAP, which first passes each
		/// restored purchase to ProcessPurchase.
		/// </summary>
		public void RestoreTransactions(Action<bool> callback) { OnNextFrame(() => callback(true)); }
	}
}
