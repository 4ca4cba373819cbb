/*
 * Holds store receipt fields and formats them as an indented tree for logging. The Android payload
 * is itself JSON: PayloadObject parses it into a signature and an inner json string, and JsonData
 * parses that again into purchase fields. So ToString on an Android receipt runs two JsonUtility
 * parses.
 */
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Structure helper for ios store.
/// </summary>
[System.Serializable]
public struct ReceiptHelperIOS
{
    public string Store;
    public string TransactionID;
    public string Payload;

    public override string ToString()
    {
        string res = "[RECEIPT]" + "\n|_ Store : " + Store + "\n|_ Transaction ID : " + TransactionID;
        res += "\n|_ Payload : " + Payload;

        return res;
    }
}

/// <summary>
/// Structure helper for android store.
/// </summary>
[System.Serializable]
public struct ReceiptHelperAndroid
{
    public string Store;
    public string TransactionID;
    public string Payload;

    // Extended datas.
    public ReceiptHelperAndroidPayload PayloadObject
    {
        // Parsed afresh on each access; JsonUtility fills the fields whose names match the JSON
        // keys.
        get { return JsonUtility.FromJson<ReceiptHelperAndroidPayload>(Payload); }
    }

    public override string ToString()
    {
        string res = "[RECEIPT]" + "\n|_ Store : " + Store + "\n|_ Transaction ID : " + TransactionID;
        ReceiptHelperAndroidPayload payloadAndroid = PayloadObject;
        // Read once into locals so each parse runs only once per call.
        ReceiptHelperAndroidPayloadPurchaseData jsonData = payloadAndroid.JsonData;

        res += "\n|_ Payload :";
        res += "\n|\t|_ signature : " + payloadAndroid.signature;
        res += "\n|\t|_ json :";
        res += "\n|\t|\t|_  autoRenewing : " + jsonData.autoRenewing;
        res += "\n|\t|\t|_  orderId : " + jsonData.orderId;
        res += "\n|\t|\t|_  packageName : " + jsonData.packageName;
        res += "\n|\t|\t|_  productId : " + jsonData.productId;
        res += "\n|\t|\t|_  purchaseTime : " + jsonData.purchaseTime;
        res += "\n|\t|\t|_  purchaseState : " + jsonData.purchaseState;
        res += "\n|\t|\t|_  developerPayload : " + jsonData.developerPayload;
        res += "\n|\t|\t|_  purchaseToken : " + jsonData.purchaseToken;

        return res;
    }

}

/// <summary>
/// Structure helper for the payload of android store receipt.
/// </summary>
[System.Serializable]
public struct ReceiptHelperAndroidPayload
{
    public string json;
    public string signature;

    public ReceiptHelperAndroidPayloadPurchaseData JsonData
    {
        // Same pattern one level down: the json string becomes the purchase fields printed by
        // ReceiptHelperAndroid.ToString.
        get { return JsonUtility.FromJson<ReceiptHelperAndroidPayloadPurchaseData>(json); }
    }
}
