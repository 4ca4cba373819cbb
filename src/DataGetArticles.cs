/*
 * Maps an articles reply. The root element carries credit and purchase counts as attributes,
 * followed by a flat list of article elements. Each article keeps its raw attribute strings and
 * adds parsed read-only views that fall back to defaults.
 */
using System;
using System.Xml.Serialization;

[Serializable()]
public class DataGetArticlesArticle {
	[XmlAttribute("id")]
	public int Id;
	
	[XmlAttribute("nameLoc")]
	public string LocaName;

	[XmlAttribute("subnameLoc")]
	public string LocaSubName;

	[XmlAttribute("descLoc")]
	public string LocaDesc;

	[XmlAttribute("isFullPack")]
	public string IsFullPackStr;

	/// <summary>
	/// Any positive integer counts as a full pack, so "2" is true. Null, "0" and unparsable text
	/// such as "yes" give false.
	/// </summary>
	[XmlIgnoreAttribute]
	public bool IsFullPack { get {
		int v = 0;
		if(IsFullPackStr == null) {
			return false;
		}
		if(! int.TryParse(IsFullPackStr, out v)) {
			return false;
		}
		return v > 0;
	} }
	
	[XmlAttribute("promo")]
	public string PromoPercentageStr;

	/// <summary>
	/// Turns a whole-number percentage into a ratio, so "25" becomes 0.25. Null or unparsable text
	/// yields 0.
	/// </summary>
	[XmlIgnoreAttribute]
	public float PromoPercentageRatio { get {
		int v = 0;
		if(PromoPercentageStr == null) {
			return 0f;
		}
		if(! int.TryParse(PromoPercentageStr, out v)) {
			return 0f;
		}
		return v * 0.01f;
	} }
	
	[XmlAttribute("price")]
	public string PriceCreditsStr;

	/// <summary>
	/// Returns -1 as a no-price marker for full packs and for missing or unparsable text. Otherwise
	/// it returns the parsed value, so "125" gives 125 unless isFullPack is positive.
	/// </summary>
	[XmlIgnoreAttribute]
	public int PriceCredits { get {
		if(IsFullPack) {
			return -1;
		}
		int v = 0;
		if(PriceCreditsStr == null) {
			return -1;
		}
		if(! int.TryParse(PriceCreditsStr, out v)) {
			return -1;
		}
		return v;
	} }
	
	[XmlAttribute("isLegFor")]
	public int IsForLeg = 0;

	public DataGetArticlesArticle() {
	}
}

[Serializable()]
public class DataGetArticlesArticles {
	// <articles credits_used="125" articles_bought="1">

	[XmlAttribute("credits_used")]
	public int UsedCredits;
	
	[XmlAttribute("articles_bought")]
	public int BoughtArticle;
	
	/// <summary>
	/// XmlElement on an array puts the article children directly under the root, with no wrapper
	/// element.
	/// </summary>
	[XmlElement("article")]
	public DataGetArticlesArticle[] Articles;

	public DataGetArticlesArticles() {
	}
}
