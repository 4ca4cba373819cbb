/*
 * Holds the gold price and the duration of the next upgrade, with the duration also given in
 * minutes.
 */
using UnityEngine;

public struct NextUpgradeData {

    public NextUpgradeData (float priceGold, float durationSeconds) {
        NextPriceInGold = priceGold;
        NextDurationInSeconds = durationSeconds;
        // Minutes are derived once here; e.g. 90 seconds give 1.5.
        NextDurationInMinutes = durationSeconds / 60.0f;
    }

    public float NextPriceInGold { get; private set; }

    public float NextDurationInSeconds { get; private set; }
    
    public float NextDurationInMinutes { get; private set; }

    override public string ToString() {
        return string.Format("price (gold) : {0}, duration (seconds) : {1}, duration (minutes) : {2}",
            NextPriceInGold, NextDurationInSeconds, NextDurationInMinutes);
    }
}
