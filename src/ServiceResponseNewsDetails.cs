/*
 * Turns a news item's HTML body into plain text and an image URL as the texte element is
 * deserialized. The text getter returns the processed text, so serializing writes plain text, not
 * the original HTML.
 */
using HtmlAgilityPack;
using RestSharp.Contrib;
using System;
using System.Xml.Serialization;
using UnityEngine;

[XmlRoot("result")]
public class ServiceResponseNewsDetails : ServiceResponseBase
{
	[XmlElement("titre")]
	public string Title;

	[XmlIgnore]
	public string rawText;

	[XmlElement("texte")]
	public string TextMeshProUGUI
	{
		get { return rawText; }
		set
		{
			Debug.Log("value: " + value);
			HtmlDocument doc = new HtmlDocument();
			doc.LoadHtml(value);

			HtmlNode docNode = doc.DocumentNode;

			var nodes = docNode.SelectNodes("//p");
			string currentText = String.Empty;
			if (nodes != null)
			{
				foreach (HtmlNode node in nodes)
				{
					// Each paragraph's entity-decoded text is followed by a blank line.
					currentText += HttpEncoder.HtmlDecode(node.InnerText) + "\n\n";
				}
			}
			// Trim removes the trailing blank lines, so paragraphs "A" and "B" become "A\n\nB".
			// With no p tags the result is an empty string.
			rawText = currentText.Trim();

			var imageNode = docNode.SelectSingleNode("//img");
			if (imageNode != null)
			{
				// Only the first img counts. A missing src gives null, and with no img ImageUrl
				// keeps its previous value.
				ImageUrl = imageNode.GetAttributeValue("src", null);
			}
		}
	}

	[XmlIgnore]
	public string ImageUrl;

	[XmlElement("date")]
	public string Date;

	[XmlIgnore]
	public DateTime? NewsDateTime { get { return TimeUtils.StringToDateTime(Date, "yyyy-MM-dd HH:mm:ss", "fr-FR"); } }

	public override string ToString()
	{
		string _string = string.Empty;
		_string += "Title: " + Title + "\n";
		_string += "TextMeshProUGUI: " + TextMeshProUGUI + "\n";
		_string += "Date: " + Date + "\n";
		_string += "Image: " + ImageUrl + "\n";
		return _string;
	}
}
