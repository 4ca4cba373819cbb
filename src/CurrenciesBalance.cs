/*
 * Holds counts of four currencies (credits, gold, tokens and stickers) as public int fields.
 * Constructors fill them from zeros, explicit values, a single currency type, backend GSData, a
 * loosely typed dictionary or another balance. Null input gives zeros. Add and Set change one or
 * all currencies, either in place or on a copy when shouldCopy is set. They return the changed
 * balance, so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Text;

using GameSparks.Core;

using UnityEngine;

[Serializable]
public class CurrenciesBalance {

	#region Public vars / properties

	public int NumCredits;
	public int NumGold;
	public int NumTokens;
    public int NumStickers;
    #endregion

    #region Constructors

    public CurrenciesBalance()
	{
		FromDefault();
	}

	/// <summary>
	/// The parameter order is credits, gold, stickers, tokens, which differs from the field order,
	/// so tokens and stickers are easy to swap at call sites.
	/// </summary>
	public CurrenciesBalance(int numCredits, int numGold, int numStickers, int numTokens)
	{
		NumCredits = numCredits;
		NumGold = numGold;
		NumStickers = numStickers;
		NumTokens = numTokens;
	}

    /// <summary>
    /// Sets only the matching currency; a type outside the four leaves every count at zero.
    /// </summary>
    public CurrenciesBalance(VirtualGoodType type, int amount) {
        NumCredits = 0;
        NumGold = 0;
        NumStickers = 0;
        NumTokens = 0;

        switch (type) {
            case VirtualGoodType.credits:
                NumCredits = amount;
                break;
            case VirtualGoodType.gold:
                NumGold = amount;
                break;
            case VirtualGoodType.stickers:
                NumStickers = amount;
                break;
            case VirtualGoodType.tokens:
                NumTokens = amount;
                break;
            default:
                break;
        }
    }

    public CurrenciesBalance(GSData data)
	{
		if (data == null)
		{
			FromDefault();
			return;
		}

		// Each key missing from the data reads as 0.
		NumCredits = data.GetInt("credits") ?? 0;
		NumGold = data.GetInt("gold") ?? 0;
		NumTokens = data.GetInt("tokens") ?? 0;
		NumStickers = data.GetInt("stickers") ?? 0;
	}

	/// <summary>
	/// The success flag from FromJsonDict is discarded, and a null dictionary simply gives zeros.
	/// </summary>
	public CurrenciesBalance(Dictionary<string, object> dictRoot)
	{
		FromJsonDict(dictRoot);
	}

	public CurrenciesBalance(CurrenciesBalance balance)
	{
		if (balance == null)
		{
			FromDefault();
			return;
		}

		NumCredits = balance.NumCredits;
		NumGold = balance.NumGold;
		NumStickers = balance.NumStickers;
		NumTokens = balance.NumTokens;
	}

	#endregion

	#region Accessors

    /// <summary>
    /// Types other than the four currencies report 0.
    /// </summary>
    public int GetCurrency(VirtualGoodType type) {
        if (type == VirtualGoodType.credits)
            return NumCredits;

        if (type == VirtualGoodType.gold)
            return NumGold;

        if (type == VirtualGoodType.tokens)
            return NumTokens;

        if (type == VirtualGoodType.stickers)
            return NumStickers;

        return 0;
    }

    #endregion

    #region Utils

    public void FromDefault()
	{
		NumCredits = 0;
		NumGold = 0;
		NumTokens = 0;
        NumStickers = 0;
    }

	/// <summary>
	/// Each value is parsed from its ToString text, so both 12 and "12" give 12. A missing key,
	/// null, "12.5" or a number outside int range gives 0. For example, {credits: 5, gold: "x"}
	/// yields credits 5, gold 0, tokens 0 and stickers 0. Returns false only for a null dictionary,
	/// and true even when every key is missing.
	/// </summary>
	public bool FromJsonDict(Dictionary<string, object> dictRoot)
	{
		if (dictRoot == null)
		{
			FromDefault();
			return false;
		}

		// Credits
		object result;
		int value;
		if (!dictRoot.TryGetValue("credits", out result) || result == null || !int.TryParse(result.ToString(), out value))
		{
			value = 0;
		}
		NumCredits = value;

		// Gold
		if (!dictRoot.TryGetValue("gold", out result) || result == null || !int.TryParse(result.ToString(), out value))
		{
			value = 0;
		}
		NumGold = value;

		// Tokens
		if (!dictRoot.TryGetValue("tokens", out result) || result == null || !int.TryParse(result.ToString(), out value))
		{
			value = 0;
		}
		NumTokens = value;

		// Stickers
		if (!dictRoot.TryGetValue("stickers", out result) || result == null || !int.TryParse(result.ToString(), out value))
		{
			value = 0;
		}
		NumStickers = value;

		return true;
	}

	#endregion

	#region Controller

	/// <summary>
	/// Without shouldCopy, this balance itself is changed and returned. With it, this balance stays
	/// untouched and a new one holds the sum. Amounts are not clamped, so credits 10 plus -15 gives
	/// -5.
	/// </summary>
	public CurrenciesBalance Add(CurrenciesBalance additionalBalance, bool shouldCopy = false)
	{
		var returnedBalance = shouldCopy ? new CurrenciesBalance(this) : this;
		returnedBalance.NumCredits += additionalBalance.NumCredits;
		returnedBalance.NumGold += additionalBalance.NumGold;
		returnedBalance.NumTokens += additionalBalance.NumTokens;
		returnedBalance.NumStickers += additionalBalance.NumStickers;
		return returnedBalance;
	}

    /// <summary>
    /// A type outside the four currencies returns the balance unchanged.
    /// </summary>
    public CurrenciesBalance Add(VirtualGoodType currencyType, int additionalAmount, bool shouldCopy = false) {
        var returnedBalance = shouldCopy ? new CurrenciesBalance(this) : this;

        switch (currencyType) {
            case VirtualGoodType.credits:
                returnedBalance.NumCredits += additionalAmount;
                break;
            case VirtualGoodType.gold:
                returnedBalance.NumGold += additionalAmount;
                break;
            case VirtualGoodType.stickers:
                returnedBalance.NumStickers += additionalAmount;
                break;
            case VirtualGoodType.tokens:
                returnedBalance.NumTokens += additionalAmount;
                break;
            default:
                break;
        }
        return returnedBalance;
    }

	/// <summary>
	/// Overwrites all four counts with those of newBalance, following the same copy rule as Add.
	/// </summary>
	public CurrenciesBalance Set(CurrenciesBalance newBalance, bool shouldCopy = false)
	{
		var returnedBalance = shouldCopy ? new CurrenciesBalance(this) : this;
		returnedBalance.NumCredits = newBalance.NumCredits;
		returnedBalance.NumGold = newBalance.NumGold;
		returnedBalance.NumTokens = newBalance.NumTokens;
		returnedBalance.NumStickers = newBalance.NumStickers;
		return returnedBalance;
	}

    public CurrenciesBalance Set(VirtualGoodType currencyType, int newAmount, bool shouldCopy = false) {
        var returnedBalance = shouldCopy ? new CurrenciesBalance(this) : this;

        switch (currencyType) {
            case VirtualGoodType.credits:
                returnedBalance.NumCredits = newAmount;
                break;
            case VirtualGoodType.gold:
                returnedBalance.NumGold = newAmount;
                break;
            case VirtualGoodType.stickers:
                returnedBalance.NumStickers = newAmount;
                break;
            case VirtualGoodType.tokens:
                returnedBalance.NumTokens = newAmount;
                break;
            default:
                break;
        }
        return returnedBalance;
    }

    #endregion

    #region To string

    /// <summary>
    /// Produces, for example, {credits : 1, gold : 2, stickers : 0, tokens : 3}.
    /// </summary>
    public override string ToString()
	{
		return new StringBuilder("{")
			.AppendFormat("credits : {0}, gold : {1}, stickers : {2}, tokens : {3}", NumCredits, NumGold, NumStickers, NumTokens)
			.Append("}")
			.ToString();
	}

	#endregion
}
