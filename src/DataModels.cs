using UnityEngine;

#region IAPItem 
/// <summary>
/// Models the data for a specific IAP as received from the serverside JS engine.
/// </summary>
[System.Serializable]
public struct DataGetIAPItem {
	/// <summary>
	/// The id corresponding to the item in the different stores (e.g: Apple).
	/// </summary>
	public string itemId;
	/// <summary>
	/// Title.
	/// </summary>
	public string titleLocId;
	/// <summary>
	/// Description.
	/// </summary>
	public string descLocId;
	/// <summary>
	/// Price.
	/// </summary>
	public float price;
	/// <summary>
	/// The amount of virtual credits retributed.
	/// </summary>
	public int nb_credits;
	/// <summary>
	/// When applicable, the percentage of discount.
	/// </summary>
	public int discount;
}

/// <summary>
/// Models the data received from the serverside JS engine and containing 
/// information on the different IAP items available.
/// </summary>
[System.Serializable]
public struct DataGetIAPItems {
	/// <summary>
	/// Serialized field name must match the key in the received data; renaming it leaves the array
	/// null after parsing.
	/// </summary>
	public DataGetIAPItem[] item;
}
#endregion
