/*
 * Maps one ranking row from JSON keyed by single letters. Every value except the time stays a
 * string, and ToString prints only the position and boat name.
 */
using Newtonsoft.Json;

[JsonObject]
public class DataRanking
{
    [JsonProperty("f")]
    public string Country;

    [JsonProperty("P")]
    public string P;

    [JsonProperty("r")]
    public string Remaining;

    [JsonProperty("d")]
    public string Done;

    [JsonProperty("n")]
    public string BoatName;

    [JsonProperty("k")]
    public string Position;

    [JsonProperty("t")]
    public int TimeInSeconds;

    [JsonProperty("i")]
    public string Time2;

    public DataRanking()
    {

    }

    public override string ToString()
    {
        string strRes = string.Empty;

        strRes += "Position :" + Position + "\n";
        strRes += "BoatName :" + BoatName + "\n";

        return strRes;
    }
}
