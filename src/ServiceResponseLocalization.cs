/*
 * Deserializes a localisation document: an application attribute plus part elements, each with an
 * id and txt entries. Each txt entry keeps its id attribute and its text content. Dispose works
 * downward from the root through parts to texts and clears every reference.
 */
using System;
using System.Xml.Serialization;

[XmlRoot("localisation")]
public class ServiceResponseLocalization : IDisposable
{
	[XmlAttributeAttribute("application")]
	public string Application;

	[XmlElementAttribute("part")]
	public LocalizationPart[] Parts;

	public void Dispose()
	{
		// A second Dispose finds Parts null and only resets Application.
		if (Parts != null)
		{
			foreach (LocalizationPart part in Parts)
				part.Dispose();
			Parts = null;
		}
		
		Application = null;
	}
}

public class LocalizationPart : IDisposable
{
	[XmlAttributeAttribute("id")]
	public string Id;

	[XmlElementAttribute("txt")]
	public LocalizationPartText[] Texts;

	public void Dispose()
	{
		if (Texts != null)
		{
			foreach (LocalizationPartText part in Texts)
				part.Dispose();
			Texts = null;
		}

		Id = null;
	}
}

public class LocalizationPartText : IDisposable
{
	[XmlAttributeAttribute("id")]
	public string Id;
	/// <summary>
	/// XmlText binds the element's inner text, not a child element, to this field.
	/// </summary>
	[XmlTextAttribute]
	public string TextMeshProUGUI;

	public void Dispose()
	{
		Id = null;
		TextMeshProUGUI = null;
	}
}
