/*
 * Reads the msgId of a sent message and appends it in ToString.
 */
using System.Xml.Serialization;

[XmlRoot("result")]
public class ServiceResponseSendMessage : ServiceResponseBase
{
    [XmlElement("msgId")]
    public int MsgId;

    public override string ToString()
    {
        return base.ToString() + "\n|_ message id : " + MsgId;
    }
}
