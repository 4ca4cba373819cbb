/*
 * Holds an in-app product catalogue from a JSON response, not XML. Products turns the nested item
 * array into a non-null array. State and the localization lookups are built on Products, so an
 * empty catalogue counts as a failure.
 */
using System;

[Serializable]
public class ServiceResponseGetIAP : ServiceJSONResponseBase
{
	public string locSection;
	public DataGetIAPItems items;

	public DataGetIAPItem[] Products
	{
		// Falls back to an empty array, so Length and foreach work when the item list is missing.
		get { return (items.item != null ? items.item : new DataGetIAPItem[0]); }
	}

	public override string State
	{
		get
		{
			// An explicit base "KO" wins. Otherwise a base "OK" with zero products still reports
			// "KO".
			if (base.State == "KO")
				return "KO";
			else
				return (Products.Length > 0 ? "OK" : "KO");
		}
		set { base.State = value; }
	}

	public string GetTitleLocalizationTag(int productIndex)
	{
		// Builds the key by joining locSection and the item id, so "shop_" and "t1" give
		// "shop_t1". An index of -1 or Products.Length gives null.
		if (productIndex >= 0 && productIndex < Products.Length)
			return locSection + Products[productIndex].titleLocId;

		return null;
	}

	public string GetDescLocalizationTag(int productIndex)
	{
		if (productIndex >= 0 && productIndex < Products.Length)
			return locSection + Products[productIndex].descLocId;

		return null;
	}

	public override string ToString()
	{
		string s = base.ToString();
		s += "\n|_ Products, locSection : " + locSection;
		foreach (DataGetIAPItem prod in Products)
		{
			s += "\n|\t|_ id : " + prod.itemId;
			s += "\n|\t|\t|_ titleLocId : " + prod.titleLocId;
			s += "\n|\t|\t|_ descLocId : " + prod.descLocId;
			s += "\n|\t|\t|_ price : " + prod.price;
			s += "\n|\t|\t|_ nb_credits : " + prod.nb_credits;
			s += "\n|\t|\t|_ discount : " + prod.discount;
		}
		return s;
	}
}
