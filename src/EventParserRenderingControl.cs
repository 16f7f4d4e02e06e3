/*
 * Keeps the Master-channel mute and volume for one instance ID from rendering control event XML.
 * Parse copies matching vals into fields that otherwise keep their previous value, starting at
 * "INVALID", and returns true only when an InstanceID val matches.
 */
using System;
using System.Xml;

internal sealed class EventParserRenderingControl
{
    public EventParserRenderingControl(UInt32 aInstanceId)
    {
        iInstanceId = aInstanceId;
    }

    public String Mute
    {
        get
        {
            return (iMute);
        }
    }

    public String Volume
    {
        get
        {
            return (iVolume);
        }
    }

    // returns true if this object relates to iInstanceId, else returns false
    public bool Parse(String aXml)
    {
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        try
        {
            doc.LoadXml(aXml);
        }
        catch (XmlException)
        {
            return false;
        }

        XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
        // Only elements in the rendering control namespace match; events in any other namespace
        // return false.
        ns.AddNamespace("ns", "urn:schemas-upnp-org:metadata-1-0/RCS/");

        // look for instance id
        XmlNodeList instanceIds = doc.DocumentElement.SelectNodes("/ns:Event/ns:InstanceID", ns);
        foreach (XmlNode instanceId in instanceIds)
        {
            XmlNodeList nl = instanceId.SelectNodes("@val", ns);
            if (nl.Count == 1 && UInt32.Parse(nl[0].Value) == iInstanceId)
            {
                String channel;

                XmlNodeList list = instanceId.SelectNodes("ns:Mute", ns);
                // Several Mute elements are allowed here, one per channel. Only those with exactly
                // one channel attribute equal to "Master" and exactly one val count; other
                // channels are skipped. If Master appears twice, the later val wins.
                for (int i = 0; i < list.Count; i++)
                {
                    nl = list[i].SelectNodes("@channel", ns);
                    if (nl.Count == 1)
                    {
                        channel = nl[0].Value;
                        nl = list[i].SelectNodes("@val", ns);
                        // The channel comparison is exact and case-sensitive, so "master" does not
                        // match.
                        if (nl.Count == 1 && channel == "Master")
                        {
                            iMute = nl[0].Value;
                        }
                    }
                }

                list = instanceId.SelectNodes("ns:Volume", ns);
                for (int i = 0; i < list.Count; i++)
                {
                    nl = list[i].SelectNodes("@channel", ns);
                    if (nl.Count == 1)
                    {
                        channel = nl[0].Value;
                        nl = list[i].SelectNodes("@val", ns);
                        if (nl.Count == 1 && channel == "Master")
                        {
                            // Volume is stored as the val text, not parsed into a number.
                            iVolume = nl[0].Value;
                        }
                    }
                }

                return (true);
            }
        }

        return (false);
    }

    private UInt32 iInstanceId = 0;
    private String iMute = "INVALID";
    private String iVolume = "INVALID";
}
