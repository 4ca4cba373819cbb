/*
 * Wraps an article listing from XML. ToString extends the base summary with credit usage and one
 * line per article.
 */
using System.Xml;
using System.Xml.Serialization;

[XmlRoot("result")]
public class ServiceResponseGetArticles : ServiceResponseBase
{
	[XmlElement("articles")]
	public DataGetArticlesArticles Data;

	// Methods
	public ServiceResponseGetArticles() : base() {}

	public override string ToString()
	{
		if (Data == null)
			return base.ToString();

		string	data = base.ToString()
		             + "\n|_ used credits : " + Data.UsedCredits
		             + ", bought article : " + Data.BoughtArticle;

		// A null article array counts as zero articles, so the output reads "articles : none".
		int		numArticles = Data.Articles == null ? 0 : Data.Articles.Length;
		if (numArticles == 0)
			return data + "\n|_ articles : none";

		data += "\n|_ articles";
		for (int i = 0; i < numArticles; ++i)
		{
			DataGetArticlesArticle	article = Data.Articles[i];
			// Null entries in the array are skipped rather than printed.
			if (article == null)
				continue;

			// PromoPercentageRatio is scaled by 100, so 0.25 prints as 25%. A negative price
			// prints as "unknown".
			data += "\n\t|_ id : " + article.Id
			      + ", loca name : " + article.LocaName
			      + ", loca sub name : " + article.LocaSubName
			      + ", loca desc : " + article.LocaDesc
			      + ", is full pack : " + article.IsFullPack
			      + ", promo percentage " + (article.PromoPercentageRatio * 100.0f) + "%"
			      + ", price in credits : "
			        + (article.PriceCredits < 0 ? "unknown" : article.PriceCredits + "")
			      + ", is for leg : " + article.IsForLeg;
		}

		return data;
	}
}
