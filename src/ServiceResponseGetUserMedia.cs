/*
 * Reads a media item whose title and description can each come from two alternative elements.
 * Every getter returns a trimmed copy, and Title and Description prefer the media_* element,
 * falling back to the other one.
 */
using UnityEngine;
using System.Xml.Serialization;

[XmlRoot("result")]
public class ServiceResponseGetUserMedia : ServiceResponseBase
{

	[XmlElement("id")]
	public string VideoId;

	private string mediaTitle;
	private string otherTitle;
	private string mediaDescription;
	private string otherDescription;

	[XmlElement("media_title")]
	public string MediaTitle
	{
		// Getter is public so the serializer reads this element; a whitespace-only value trims
		// to empty and still wins over the other element.
		get { return mediaTitle != null ? mediaTitle.Trim() : null; }
		set { mediaTitle = value; }
	}
	[XmlElement("title")]
	public string OtherTitle
	{
		// Trimmed on read; null stays null.
		get { return otherTitle != null ? otherTitle.Trim() : null; }
		set { otherTitle = value; }
	}
	[XmlIgnore()]
	public string Title
	{
		// With media_title missing and title " Clip ", the result is "Clip". With both elements
		// missing, the result is null.
		get { return this.MediaTitle != null ? this.MediaTitle : this.OtherTitle; }
	}

	[XmlElement("media_description")]
	public string MediaDescription
	{
		get { return mediaDescription != null ? mediaDescription.Trim() : null; }
		set { mediaDescription = value; }
	}
	[XmlElement("description")]
	public string OtherDescription
	{
		get { return otherDescription != null ? otherDescription.Trim() : null; }
		set { otherDescription = value; }
	}
	[XmlIgnore()]
	public string Description
	{
		// Same fallback as Title: media_description first, then description.
		get { return this.MediaDescription != null ? this.MediaDescription : this.OtherDescription; }
	}

	[XmlElement("tiny_url")]
	public string VideoUrl;

}
