/*
 * Holds a ranking list from a JSON service: the leg, an array of compact Ranking rows keyed by
 * single letters, and paging info. State is always "OK" whatever the content. Ranking exposes
 * typed views over its raw string fields by parsing them on every read.
 */
using System;
using System.Xml.Serialization;
using System.Globalization;

[Serializable]
public class ServiceJSONRankingList : ServiceJSONResponseBase
{
	// Attributes
	public DataRankingLeg leg;

	public Ranking[]	r;

	public DataRankingInfo info;

	public override string State
	{
		get
		{ return "OK"; }
	}

	[Serializable]
	public struct Ranking
	{
	    public string f;
	    public string P;
	    public string r;
	    public string d;
	    public string n;
	    public string k;
	    public int t;
	    public string i;


		public string	Country		{ get { return f; } }
		/// <summary>
		/// Parsing uses the invariant culture, so "1,234.5" reads as 1234.5. A failed parse leaves
		/// res at 0, so bad or missing text reads as 0.
		/// </summary>
		public float	Remaining	{ get { float res; float.TryParse(r, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out res); return res; } }
		public float	Done		{ get { float res; float.TryParse(d, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out res); return res; } }
		public string	Name		{ get { return n; } }
		/// <summary>
		/// Parses with the current culture, and a missing or invalid k gives 0.
		/// </summary>
		public int 		Position	{ get { int res; int.TryParse(k, out res); return res; } }
		public int 		Time	{ get { return t; } }

		// Methods
		public override string	ToString()
		{
			string		str = string.Empty;

			str += "Name: " + n + "\n";
			str += "Country: " + f + "\n";
			str += "Remaining: " + r + "\n";
			str += "Done: " + d + "\n";
			str += "Position: " + k + "\n";
			str += "TimeInSeconds: " + t + "\n";

			return str;
		}

		public bool isValid() 
		{
			// A null n still passes this check, because only the empty string is excluded.
			return (n != string.Empty && t != 0);
		}

	}

	// Methods
	public override string	ToString()
	{
		string	str = string.Empty;

		str += "RANKINGS \n";
		if (leg != null)
			str += "Leg " + leg.ToString();

		foreach (Ranking rank in r)
			str += rank.ToString() + "\n";

		str += "Info " + info.ToString();

		return str;
	}
}
