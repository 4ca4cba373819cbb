/*
 * Wraps a single info element holding one user's details. ToString formats it as an indented tree
 * covering name, position, skipper, web links and VSR data.
 */
using UnityEngine;
using System.Xml.Serialization;

[XmlRoot("result")]
public class ServiceResponseGetUserInfo : ServiceResponseBase
{
	[XmlElement("info")]
	public DataUserInfo Infos;

	public override string ToString()
	{
		string s = base.ToString();
		// ToString reads Infos and then its Position, Skipper and VSR members directly, so each
		// must be deserialized before it is called.
		s += "\n|_ name : " + this.Infos.Name;
		s += "\n\t|_ position : (lat : " + this.Infos.Position.Latitude + ", lon : " + this.Infos.Position.Longitude + ") @ " + this.Infos.Position.Date;
		s += "\n\t\t|_ speed : " + this.Infos.Position.Speed + ", dtf : " + this.Infos.Position.Dtf + ", rank : " + this.Infos.Position.Rank + ", ws : " + this.Infos.Position.Ws + ", twa : " + this.Infos.Position.Twa;
		s += "\n\t|_ skipper country : " + this.Infos.Skipper.Country + ", name : " + this.Infos.Skipper.Name;
		s += "\n\t|_ avatar url : " + this.Infos.AvatarUrl;
		s += "\n\t|_ facebook url : " + this.Infos.FacebookUrl;
		s += "\n\t|_ twitter url : " + this.Infos.TwitterUrl;
		s += "\n\t|_ sponsor image url : " + this.Infos.SponsorImgUrl;
		s += "\n\t|_ sponsor url : " + this.Infos.SponsorUrl;
		s += "\n\t|_ vsr :\n\t\t|_ position : " + this.Infos.VSR.CurrentPosition + ", previous : " + this.Infos.VSR.PreviousPosition + "\n\t\t|_ error : " + this.Infos.VSR.Error;

		return s;
	}
}
