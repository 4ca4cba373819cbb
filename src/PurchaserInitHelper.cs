using UnityEngine.Purchasing;
using UnityEngine;

/// <summary>
/// Intializer helper for inapp purchase handling.
/// </summary>
public struct PurchaserInitHelper
{
	/// <summary>
	/// The product identifier.
	/// </summary>
	public string ProductId;
	/// <summary>
	/// The type of the product.
	/// </summary>
	public ProductType ProductType;
	/// <summary>
	/// Subscribe name on Apple store.
	/// </summary>
	public string SubscribeAppleName;
	/// <summary>
	/// Subscribe name on Google store.
	/// </summary>
	public string SubscribeGoogleName;

    /// <summary>
    /// Constructor with IDs and TYPE to set up.
    /// </summary>
	public PurchaserInitHelper(string productId, ProductType productType, string subscribeAppleName = null, string subscribeGoogleName = null)
	{
		// The subscription names are optional and default to null when they are not given.
		this.ProductId = productId;
		this.ProductType = productType;

		this.SubscribeAppleName = subscribeAppleName;
		this.SubscribeGoogleName = subscribeGoogleName;
	}
}
