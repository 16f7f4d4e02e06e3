/*
 * Keeps the latest AV transport state for one instance ID, built up from event XML. The caller
 * constructs it with an instance ID and passes each event document to Parse. Parse finds the
 * InstanceID element whose val matches and copies the val attribute of each recognised child
 * element into a field. Fields not named in an event keep their previous value, and each starts as
 * "INVALID" until first seen. The properties only read those fields, so they reflect every
 * successful Parse so far.
 */
using System;
using System.Xml;

public sealed class EventParserAvTransport
{
    /// <summary>
    /// The ID is fixed for the object's life; Parse ignores InstanceID elements with any other val.
    /// </summary>
    public EventParserAvTransport(UInt32 aInstanceId)
    {
        iInstanceId = aInstanceId;
    }

    /// <summary>
    /// Returns the raw val text as it arrived. No value is checked against a list of states, so
    /// callers compare strings.
    /// </summary>
    public String TransportState
    {
        get
        {
            return (iTransportState);
        }
    }

    public String TransportStatus
    {
        get
        {
            return (iTransportStatus);
        }
    }

    public String CurrentMediaCategory
    {
        get
        {
            return (iCurrentMediaCategory);
        }
    }

    public String PlaybackStorageMedium
    {
        get
        {
            return (iPlaybackStorageMedium);
        }
    }

    /// <summary>
    /// Kept as text, not a number: the val is stored without parsing, so "INVALID" or any other
    /// string can appear here.
    /// </summary>
    public String NumberOfTracks
    {
        get
        {
            return (iNumberOfTracks);
        }
    }

    public String CurrentTrack
    {
        get
        {
            return (iCurrentTrack);
        }
    }

    public String CurrentTrackDuration
    {
        get
        {
            return (iCurrentTrackDuration);
        }
    }

    public String CurrentTrackURI
    {
        get
        {
            return (iCurrentTrackURI);
        }
    }

    public String AvTransportURI
    {
        get
        {
            return (iAVTransportURI);
        }
    }

    public String NextAvTransportURI
    {
        get
        {
            return (iNextAVTransportURI);
        }
    }

    public String CurrentTrackMetaData
    {
        get
        {
            return (iCurrentTrackMetaData);
        }
    }

    public String AVTransportURIMetaData
    {
        get
        {
            return (iAVTransportURIMetaData);
        }
    }

    public String NextAVTransportURIMetaData
    {
        get
        {
            return (iNextAVTransportURIMetaData);
        }
    }

    public String PossiblePlaybackStorageMedia
    {
        get
        {
            return (iPossiblePlaybackStorageMedia);
        }
    }

    public String CurrentPlayMode
    {
        get
        {
            return (iCurrentPlayMode);
        }
    }

    public String TransportPlaySpeed
    {
        get
        {
            return (iTransportPlaySpeed);
        }
    }

    public String CurrentTransportActions
    {
        get
        {
            return (iCurrentTransportActions);
        }
    }

    public String CurrentMediaDuration
    {
        get
        {
            return (iCurrentMediaDuration);
        }
    }

    // returns true if this object relates to iInstanceId, else returns false
    public bool Parse(String aXml)
    {
        // A fresh document is built on every call, so an earlier event leaves nothing behind
        // except the fields it already set.
        XmlDocument doc = new XmlDocument();
        // With no resolver, external entities and DTDs referenced by the event are not fetched
        // while loading.
        doc.XmlResolver = null;
        try
        {
            // Malformed or empty input throws XmlException here, and Parse returns false with
            // every field unchanged.
            doc.LoadXml(aXml);
        }
        catch (XmlException)
        {
            return false;
        }

        XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
        // Element names must be in this namespace. An event whose elements use no namespace, or
        // another one, matches no InstanceID, and Parse returns false. The val attributes are
        // looked up unprefixed, so they must carry no namespace.
        ns.AddNamespace("ns", "urn:schemas-upnp-org:metadata-1-0/AVT/");

        // look for instance id
        XmlNodeList instanceIds = doc.DocumentElement.SelectNodes("/ns:Event/ns:InstanceID", ns);
        // The path is absolute, so only InstanceID children of a root Event element count. For
        // example, with instance ID 0, an Event in this namespace holding <InstanceID
        // val="0"><TransportState val="PLAYING"/></InstanceID> sets TransportState to "PLAYING",
        // leaves the other fields as they were, and returns true.
        foreach (XmlNode instanceId in instanceIds)
        {
            XmlNodeList nl = instanceId.SelectNodes("@val", ns);
            // A missing or repeated val skips the element. A val that is not a valid unsigned
            // 32-bit number makes UInt32.Parse throw. That exception is not caught here, so it
            // leaves Parse.
            if (nl.Count == 1 && UInt32.Parse(nl[0].Value) == iInstanceId)
            {
                // Every block below follows one rule: the child element must appear exactly once
                // and carry exactly one val, otherwise the field is left alone. Two TransportState
                // elements in one event, for instance, change nothing.
                XmlNodeList list = instanceId.SelectNodes("ns:TransportState", ns);
                if (list.Count == 1)
                {
                    nl = list[0].SelectNodes("@val", ns);
                    if (nl.Count == 1)
                    {
                        iTransportState = nl[0].Value;
                    }
                }

                list = instanceId.SelectNodes("ns:TransportStatus", ns);
                if (list.Count == 1)
                {
                    nl = list[0].SelectNodes("@val", ns);
                    if (nl.Count == 1)
                    {
                        iTransportStatus = nl[0].Value;
                    }
                }

                list = instanceId.SelectNodes("ns:CurrentMediaCategory", ns);
                if (list.Count == 1)
                {
                    nl = list[0].SelectNodes("@val", ns);
                    if (nl.Count == 1)
                    {
                        iCurrentMediaCategory = nl[0].Value;
                    }
                }

                list = instanceId.SelectNodes("ns:PlaybackStorageMedium", ns);
                if (list.Count == 1)
                {
                    nl = list[0].SelectNodes("@val", ns);
                    if (nl.Count == 1)
                    {
                        iPlaybackStorageMedium = nl[0].Value;
                    }
                }

                list = instanceId.SelectNodes("ns:NumberOfTracks", ns);
                if (list.Count == 1)
                {
                    nl = list[0].SelectNodes("@val", ns);
                    if (nl.Count == 1)
                    {
                        iNumberOfTracks = nl[0].Value;
                    }
                }

                list = instanceId.SelectNodes("ns:CurrentTrack", ns);
                if (list.Count == 1)
                {
                    nl = list[0].SelectNodes("@val", ns);
                    if (nl.Count == 1)
                    {
                        iCurrentTrack = nl[0].Value;
                    }
                }

                list = instanceId.SelectNodes("ns:CurrentTrackDuration", ns);
                if (list.Count == 1)
                {
                    nl = list[0].SelectNodes("@val", ns);
                    if (nl.Count == 1)
                    {
                        iCurrentTrackDuration = nl[0].Value;
                    }
                }

                list = instanceId.SelectNodes("ns:CurrentTrackURI", ns);
                if (list.Count == 1)
                {
                    nl = list[0].SelectNodes("@val", ns);
                    if (nl.Count == 1 && nl[0].Value != iCurrentTrackURI)
                    {
                        iCurrentTrackURI = nl[0].Value;
                    }
                }

                list = instanceId.SelectNodes("ns:AVTransportURI", ns);
                if (list.Count == 1)
                {
                    nl = list[0].SelectNodes("@val", ns);
                    if (nl.Count == 1 && nl[0].Value != iAVTransportURI)
                    {
                        iAVTransportURI = nl[0].Value;
                    }
                }

                list = instanceId.SelectNodes("ns:NextAVTransportURI", ns);
                if (list.Count == 1)
                {
                    nl = list[0].SelectNodes("@val", ns);
                    if (nl.Count == 1 && nl[0].Value != iNextAVTransportURI)
                    {
                        iNextAVTransportURI = nl[0].Value;
                    }
                }

                // Metadata vals arrive as attribute text that the XML parser has already
                // unescaped. A metadata document sent escaped inside the attribute is therefore
                // stored as its unescaped text.
                list = instanceId.SelectNodes("ns:CurrentTrackMetaData", ns);
                if (list.Count == 1)
                {
                    nl = list[0].SelectNodes("@val", ns);
                    if (nl.Count == 1)
                    {
                        iCurrentTrackMetaData = nl[0].Value;
                    }
                }

                // The URI metadata fields are stored independently of their URIs, so one can
                // change in an event while the other keeps an older value.
                list = instanceId.SelectNodes("ns:AVTransportURIMetaData", ns);
                if (list.Count == 1)
                {
                    nl = list[0].SelectNodes("@val", ns);
                    if (nl.Count == 1)
                    {
                        iAVTransportURIMetaData = nl[0].Value;
                    }
                }

                list = instanceId.SelectNodes("ns:NextAVTransportURIMetaData", ns);
                if (list.Count == 1)
                {
                    nl = list[0].SelectNodes("@val", ns);
                    if (nl.Count == 1)
                    {
                        iNextAVTransportURIMetaData = nl[0].Value;
                    }
                }

                list = instanceId.SelectNodes("ns:PossiblePlaybackStorageMedia", ns);
                if (list.Count == 1)
                {
                    nl = list[0].SelectNodes("@val", ns);
                    if (nl.Count == 1)
                    {
                        iPossiblePlaybackStorageMedia = nl[0].Value;
                    }
                }

                list = instanceId.SelectNodes("ns:CurrentPlayMode", ns);
                if (list.Count == 1)
                {
                    nl = list[0].SelectNodes("@val", ns);
                    if (nl.Count == 1)
                    {
                        iCurrentPlayMode = nl[0].Value;
                    }
                }

                list = instanceId.SelectNodes("ns:TransportPlaySpeed", ns);
                if (list.Count == 1)
                {
                    nl = list[0].SelectNodes("@val", ns);
                    if (nl.Count == 1)
                    {
                        iTransportPlaySpeed = nl[0].Value;
                    }
                }

                // Stored as the whole val string; nothing here splits it into separate actions.
                list = instanceId.SelectNodes("ns:CurrentTransportActions", ns);
                if (list.Count == 1)
                {
                    nl = list[0].SelectNodes("@val", ns);
                    if (nl.Count == 1)
                    {
                        iCurrentTransportActions = nl[0].Value;
                    }
                }

                list = instanceId.SelectNodes("ns:CurrentMediaDuration", ns);
                if (list.Count == 1)
                {
                    nl = list[0].SelectNodes("@val", ns);
                    if (nl.Count == 1)
                    {
                        iCurrentMediaDuration = nl[0].Value;
                    }
                }

                // Returns after the first matching InstanceID, so a later InstanceID element with
                // the same val in the same event is never read.
                return (true);
            }
        }

        // Reached when no InstanceID has a single val equal to the instance ID, including when the
        // document has none at all; no field has changed.
        return (false);
    }
    
    /// <summary>
    /// Set by the constructor; this initializer is overwritten before Parse can run.
    /// </summary>
    private UInt32 iInstanceId = 0;
    /// <summary>
    /// "INVALID" marks a variable that no parsed event has supplied yet, and every field below
    /// starts with the same marker.
    /// </summary>
    private String iTransportState = "INVALID";
    private String iTransportStatus = "INVALID";
    private String iCurrentMediaCategory = "INVALID";
    private String iPlaybackStorageMedium = "INVALID";
    private String iNumberOfTracks = "INVALID";
    private String iCurrentTrack = "INVALID";
    private String iCurrentTrackDuration = "INVALID";
    private String iCurrentTrackURI = "INVALID";
    private String iAVTransportURI = "INVALID";
    private String iNextAVTransportURI = "INVALID";
    private String iCurrentTrackMetaData = "INVALID";
    private String iAVTransportURIMetaData = "INVALID";
    private String iNextAVTransportURIMetaData = "INVALID";
    private String iPossiblePlaybackStorageMedia = "INVALID";
    private String iCurrentPlayMode = "INVALID";
    private String iTransportPlaySpeed = "INVALID";
    private String iCurrentTransportActions = "INVALID";
    private String iCurrentMediaDuration = "INVALID";
}
