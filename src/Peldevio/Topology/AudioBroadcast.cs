/*
 * Reads an audio item's broadcast fields (region, call sign, station id, band and channel number)
 * from an XML metadata element after the base AudioItem constructor has handled the same node. It
 * writes each value it stores to the console as it goes. The strings are kept as given, with the
 * channel number not parsed, and the properties expose or replace them.
 */
using System;
using System.Xml;

namespace Peldevio.Topology
{
    public class AudioBroadcast : AudioItem
    {
        // parameter variables
        private string iRegion = "";
        private string iRadioCallSign = "";
        private string iRadioStationId = "";
        private string iRadioBand = "";
        private string iChannelNr = "";


        /// <summary>
        /// The upnp prefix must be defined in aXmlNsMan, and each path matches only direct child
        /// elements of aXmlNode.
        /// </summary>
        public AudioBroadcast(XmlNode aXmlNode, XmlNamespaceManager aXmlNsMan)
            : base(aXmlNode, aXmlNsMan)
        {
            XmlNodeList regions = aXmlNode.SelectNodes("upnp:region", aXmlNsMan);

            if (regions != null)
            {
                foreach (XmlNode n in regions)
                {
                    // Each child with content overwrites iRegion, so with two region elements the
                    // second one's text is kept; an element with no child node is skipped.
                    if (n.FirstChild != null)
                    {
                        iRegion = n.FirstChild.Value;
                        // Each stored value is printed on its own line, so the console gets one
                        // line per matched element with content, in document order, across all
                        // five lookups.
                        Console.WriteLine(iRegion);
                    }
                }
            }

            XmlNodeList radioCallSigns = aXmlNode.SelectNodes("upnp:radioCallSign", aXmlNsMan);

            if (radioCallSigns != null)
            {
                foreach (XmlNode n in radioCallSigns)
                {
                    if (n.FirstChild != null)
                    {
                        iRadioCallSign = n.FirstChild.Value;
                        Console.WriteLine(iRadioCallSign);
                    }
                }
            }

            XmlNodeList radioStationIds = aXmlNode.SelectNodes("upnp:radioStationID", aXmlNsMan);
            if (radioStationIds != null)
            {
                foreach (XmlNode n in radioStationIds)
                {
                    if (n.FirstChild != null)
                    {
                        iRadioStationId = n.FirstChild.Value;
                        Console.WriteLine(iRadioStationId);
                    }
                }
            }

            XmlNodeList radioBands = aXmlNode.SelectNodes("upnp:radioBand", aXmlNsMan);
            if (radioBands != null)
            {
                foreach (XmlNode n in radioBands)
                {
                    if (n.FirstChild != null)
                    {
                        iRadioBand = n.FirstChild.Value;
                        Console.WriteLine(iRadioBand);
                    }
                }
            }

            // The channel number keeps its exact text, so "05" stays "05" rather than becoming the
            // number 5.
            XmlNodeList channelNr = aXmlNode.SelectNodes("upnp:channelNr", aXmlNsMan);
            if (channelNr != null)
            {
                foreach (XmlNode n in channelNr)
                {
                    if (n.FirstChild != null)
                    {
                        iChannelNr = n.FirstChild.Value;
                        Console.WriteLine(iChannelNr);
                    }
                }
            }

        }

        public string Region
        {
            get { return iRegion; }
            set { iRegion = value; }
        }

        public string RadioCallSign
        {
            get { return iRadioCallSign; }
            set { iRadioCallSign = value; }
        }

        public string RadioStationId
        {
            get { return iRadioStationId; }
            set { iRadioStationId = value; }
        }

        public string RadioBand
        {
            get { return iRadioBand; }
            set { iRadioBand = value; }
        }

        /// <summary>
        /// Any string, including null, can replace the parsed value here without checks.
        /// </summary>
        public string ChannelNr
        {
            get { return iChannelNr; }
            set { iChannelNr = value; }
        }
    }

}
