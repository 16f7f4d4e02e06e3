/*
 * Checks several base pieces of the control point: the UPnP time form, caches of list rows,
 * power-mode notices, and the parsers of AVTransport and RenderingControl events. The cache tests
 * run on Rows, a provider of numbered rows whose Fetches log records the start and size of every
 * block asked of it. From that log a test can tell which reads reached the provider and which a
 * cache answered. Two caches are stacked in one test, so a read that misses both shows up in the
 * log. The view given to a cache lets a test check the refreshes the cache reports.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Peldevio;
using Peldevio.Gui.Scenegraph;
using Peldevio.Topology;
using Xunit;
using Assert = Xunit.Assert;

namespace PeldevioTests
{
    public class BaseTests
    {
        /// <summary>
        /// Rows "Row 0" to "Row n-1", noting each block asked for.
        /// </summary>
        private class Rows : IListEntryProvider
        {
            public Rows(uint aCount)
            {
                iCount = aCount;
            }

            public uint Count
            {
                get { return iCount; }
            }

            /// <summary>
            /// Goes through Entries, so a single read is logged as "n+1". An index at or past Count
            /// gives an empty list, and the [0] then throws ArgumentOutOfRangeException.
            /// </summary>
            public IListable Entry(uint aIndex)
            {
                return Entries(aIndex, 1)[0];
            }

            public List<IListable> Entries(uint aStartIndex, uint aCount)
            {
                // Logged before the loop, so a block that starts past the last row is still
                // recorded even though it returns nothing.
                Fetches.Add(aStartIndex + "+" + aCount);
                List<IListable> rows = new List<IListable>();
                // Stops at whichever comes first, the block's end or the last row: with 50 rows,
                // Entries(47, 20) gives rows 47 to 49 only.
                for (uint i = aStartIndex; i < aStartIndex + aCount && i < iCount; i++)
                {
                    rows.Add(new TrackBasic("Row " + i));
                }
                return rows;
            }

            /// <summary>
            /// The list is ignored, and Rows never reports a change.
            /// </summary>
            public void SetList(IList aList)
            {
            }

            public List<string> Fetches = new List<string>();
            private uint iCount;
        }

        [Fact]
        public void TimeReadsAndWritesTheUpnpForm()
        {
            // 1:02:03 is 3600 + 120 + 3 = 3723 seconds. The next line shows that a fraction is
            // accepted but left out of the whole seconds.
            Assert.Equal(3723, new Time("1:02:03").SecondsTotal);
            Assert.Equal(3723, new Time("01:02:03.500").SecondsTotal);
            Assert.Equal("0:01:40", new Time(100).ToString());
            // 100000 seconds is 27 h (97200) + 46 min (2760) + 40 s, so hours are not wrapped at
            // 24.
            Assert.Equal("27:46:40", new Time(100000).ToString());
            // Minutes and seconds need two digits, minutes stop at 59, and empty text is refused.
            Assert.Throws<FormatException>(delegate { new Time("1:2:3"); });
            Assert.Throws<FormatException>(delegate { new Time("0:60:00"); });
            Assert.Throws<FormatException>(delegate { new Time(""); });
        }

        [Fact]
        public void TwoCachesFetchInBlocksAndReadAgainAfterARefresh()
        {
            Rows rows = new Rows(50);
            // The lower cache holds at most thirty of the fifty rows; the upper one is given no
            // size and reads through it.
            ListCache below = new ListCache(rows, 30);
            ListCache above = new ListCache(below);
            View view = new View();
            above.SetList(view);

            // The count passes down through both caches to the rows.
            Assert.Equal(50u, above.Count);
            Assert.Equal("Row 3", ((TrackBasic)above.Entry(3)).Track);
            Assert.Equal("Row 22", ((TrackBasic)above.Entry(22)).Track);
            // One block of twenty from row 3 answers both.
            Assert.Equal(new string[] { "3+20" }, rows.Fetches.ToArray());
            // The lower cache holds thirty rows: the next block drops the oldest ones.
            Assert.Equal("Row 30", ((TrackBasic)below.Entry(30)).Track);
            Assert.Equal("Row 3", ((TrackBasic)below.Entry(3)).Track);
            // The second read of row 3 reaches the rows as a third fetch of 3+20.
            Assert.Equal(new string[] { "3+20", "30+20", "3+20" }, rows.Fetches.ToArray());

            // Refresh tells the view once, and row 22 is then no longer served from either cache:
            // the next fetch the rows see is 22+20, a block starting at the row asked for.
            above.Refresh();
            Assert.Equal(1, view.Refreshes);
            Assert.Equal("Row 22", ((TrackBasic)above.Entry(22)).Track);
            Assert.Equal("22+20", rows.Fetches[3]);
            // A cache of no size still answers; a block stops at the end, and an index past the
            // end is asked for alone.
            ListCache none = new ListCache(rows, 0);
            Assert.Equal("Row 47", ((TrackBasic)none.Entry(47)).Track);
            // From row 47 only 50 - 47 = 3 rows remain, so the block is 47+3 rather than 47+20.
            Assert.Equal("47+3", rows.Fetches[4]);
            Assert.Null(none.Entry(60));
            Assert.Equal("60+1", rows.Fetches[rows.Fetches.Count - 1]);
        }

        [Fact]
        public void AThreadedCacheGivesAPlaceholderThenTheRowAfterItsRefresh()
        {
            // Five rows behind a cache that fills in later: the first read of a row is answered at
            // once with a placeholder whose title is empty.
            ListCacheThreadedNasDirectory cache = new ListCacheThreadedNasDirectory(new Rows(5));
            View view = new View();
            cache.SetList(view);

            ListableUpnpObject placeholder = Assert.IsType<ListableUpnpObject>(cache.Entry(2));
            Assert.Equal("", placeholder.Object.Title);
            // The real rows are read only after the view has seen a refresh from the cache.
            Helpers.WaitFor(delegate { return view.Refreshes > 0; });
            Assert.Equal("Row 2", ((TrackBasic)cache.Entry(2)).Track);
            // A block read after the fill gives real rows as well: row 4 is second in Entries(3,
            // 2).
            Assert.Equal("Row 4", ((TrackBasic)cache.Entries(3, 2)[1]).Track);
            cache.Dispose();
        }

        [Fact]
        public void PowerManagementRelaysEachPowerNotice()
        {
            List<PowerManagement.PowerModes> modes = new List<PowerManagement.PowerModes>();
            PowerManagement.PowerModeChangedEventHandler handler = delegate (object aSender, PowerManagement.PowerModeChangedEventArgs aArgs) { modes.Add(aArgs.Mode); };
            // The handler is on a static event, so it is attached before the instance is made and
            // taken off at the end. Left on, it would keep collecting modes raised after this
            // test.
            PowerManagement.PowerModeChanged += handler;
            PowerManagement powerManagement = new PowerManagement();
            // PowerModeEvent is private, so reflection stands in for the system's notices. If the
            // method were renamed, GetMethod would give null and the Invoke below would throw
            // NullReferenceException.
            MethodInfo notice = typeof(PowerManagement).GetMethod("PowerModeEvent", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (Microsoft.Win32.PowerModes mode in new Microsoft.Win32.PowerModes[] { Microsoft.Win32.PowerModes.Resume, Microsoft.Win32.PowerModes.Suspend, Microsoft.Win32.PowerModes.StatusChange })
            {
                // Each call passes a null sender and one Win32 mode, as the system would pass
                // them.
                notice.Invoke(powerManagement, new object[] { null, new Microsoft.Win32.PowerModeChangedEventArgs(mode) });
            }
            powerManagement.Dispose();
            PowerManagement.PowerModeChanged -= handler;

            // Each Win32 mode comes out as the PowerManagement mode of the same name, in the order
            // raised.
            Assert.Equal(new PowerManagement.PowerModes[] { PowerManagement.PowerModes.Resume, PowerManagement.PowerModes.Suspend, PowerManagement.PowerModes.StatusChange }, modes.ToArray());
        }

        [Fact]
        public void EventParsersReadTheValuesOfTheirInstanceOnly()
        {
            // Instance 1 comes first and is PAUSED_PLAYBACK. A parser for instance 0 must skip it
            // and read PLAYING from the second InstanceID.
            string avt = "<Event xmlns=\"urn:schemas-upnp-org:metadata-1-0/AVT/\"><InstanceID val=\"1\"><TransportState val=\"PAUSED_PLAYBACK\"/></InstanceID>" +
                "<InstanceID val=\"0\"><TransportState val=\"PLAYING\"/><CurrentTrackURI val=\"http://s/a\"/><CurrentTrackDuration val=\"0:03:00\"/></InstanceID></Event>";
            EventParserAvTransport avTransport = new EventParserAvTransport(0);
            Assert.True(avTransport.Parse(avt));
            Assert.Equal("PLAYING", avTransport.TransportState);
            Assert.Equal("http://s/a", avTransport.CurrentTrackURI);
            Assert.Equal("0:03:00", avTransport.CurrentTrackDuration);
            // Instance 0 has no CurrentTrackMetaData, and it reads as INVALID rather than as empty
            // text.
            Assert.Equal("INVALID", avTransport.CurrentTrackMetaData);
            // There is no InstanceID 2 in the event, so Parse returns false. The cut-off text on
            // the next line also gives false instead of throwing.
            Assert.False(new EventParserAvTransport(2).Parse(avt));
            Assert.False(avTransport.Parse("<Event"));

            EventParserRenderingControl rendering = new EventParserRenderingControl(0);
            // Only the Master channel counts: the LF volume of 10 is passed over for 42.
            Assert.True(rendering.Parse("<Event xmlns=\"urn:schemas-upnp-org:metadata-1-0/RCS/\"><InstanceID val=\"0\"><Volume channel=\"LF\" val=\"10\"/>" +
                "<Volume channel=\"Master\" val=\"42\"/><Mute channel=\"Master\" val=\"1\"/></InstanceID></Event>"));
            Assert.Equal("42", rendering.Volume);
            Assert.Equal("1", rendering.Mute);
            // An event that holds only another instance gives false, and so does text that is not
            // XML.
            Assert.False(rendering.Parse("<Event xmlns=\"urn:schemas-upnp-org:metadata-1-0/RCS/\"><InstanceID val=\"3\"/></Event>"));
            Assert.False(rendering.Parse("not xml"));
        }
    }
}
