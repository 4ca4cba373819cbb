/*
 * A 3D point read from x, y and z attributes. It converts to a Unity Vector3 by narrowing each
 * double to float.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace AlvaRen.Common.Config
{
  public class XmlVector3D
  {
    [XmlAttribute("x")]
    public double x;

    [XmlAttribute("y")]
    public double y;

    [XmlAttribute("z")]
    public double z;

    public XmlVector3D() { }

    public Vector3 ToUnityVector3()
    {
      return new Vector3((float)x, (float)y, (float)z);
    }
  }
}
