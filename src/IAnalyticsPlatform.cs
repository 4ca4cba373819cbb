using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Interface for analytics platform (firebase, mixpanel, heap, ...).
/// Useful to track user behaviour.
/// </summary>
public interface IAnalyticsPlatform {
	void Initialize();
	// user
	void SetUserId(string userId);
	void SetUserData (string dataKey, object dataValue);
	void SetUserData(Dictionary<string, object> data);
	// tutorial
	void Tutorial(int tutorialStep);
	/// <summary>
	/// Two Tutorial overloads exist; a literal int picks the step overload, a TutorialGlobalState
	/// picks the global one.
	/// </summary>
	void Tutorial(TutorialGlobalState tutorialEvent);
	// user
	void LevelUp(int newLevel, Dictionary<string, object> parameters = null);
	// generic events
	void SendEvent(string eventName, Dictionary<string, object> parameters = null);
	// payment & IAP
	void RealPayment(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode);
	/// <summary>
	/// purchasePrice is an int here while RealPayment takes a float price; virtual purchases are
	/// counted in whole units.
	/// </summary>
	void InAppPurchase(string purchaseId, string purchaseType, int purchaseAmount, int purchasePrice, string purchaseCurrency );
}
