/*
 * A 2D point read from x and y attributes, with a JSON-like text form.
 */
using System;
using System.Xml.Serialization;
using System.Text;

namespace AlvaRen.Common.Config
{
  public class XmlVector2D
  {
    [XmlAttribute("x")]
    public double x;

    [XmlAttribute("y")]
    public double y;

    public XmlVector2D() { }

    public override String ToString()
    {
      StringBuilder sb = new StringBuilder("{ ");
      // AppendFormat uses the current culture, so the decimal separator in the output depends on
      // it.
      sb.AppendFormat("\"x\" : {0}, \"y\" : {1}", this.x, this.y);

      return sb.Append(" }").ToString();
    }
  }
}
