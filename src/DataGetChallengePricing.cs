/*
 * Carries a challenge's pricing read from XML: entry fee, first-place reward, two token counts and
 * a pricing identifier, all as integers. ToString prints each of the five fields on its own line.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable()]
public class DataGetChallengePricing : ServiceResponseBase
{
	[XmlElement("entry_fee")]
	public int EntryFee;

	[XmlElement("reward_first")]
	public int RewardFirst;

	[XmlElement("race_token")]
	public int RaceToken;

	[XmlElement("id_pricing")]
	public int IdPricing;

	[XmlElement("race_token_remaining")]
	public int RemainingTokens;

    public DataGetChallengePricing() {
    }

    public override string ToString() {
        string output = string.Empty;
        output += "EntryFee: " + EntryFee + "\n";
        output += "RewardFirst: " + RewardFirst + "\n";
        output += "RaceToken: " + RaceToken + "\n";
        output += "IdPricing: " + IdPricing + "\n";
        output += "RemainingTokens: " + RemainingTokens + "\n";
        return output;
    }
}
