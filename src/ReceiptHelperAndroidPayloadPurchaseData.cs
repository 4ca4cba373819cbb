/// <summary>
/// Purchase data of a Google Play receipt: the JSON string held in the payload's "json" field.
/// </summary>
[System.Serializable]
public struct ReceiptHelperAndroidPayloadPurchaseData
{
	public bool autoRenewing;
	public string orderId;
	public string packageName;
	public string productId;
	public long purchaseTime;
	public int purchaseState;
	public string developerPayload;
	public string purchaseToken;
}
