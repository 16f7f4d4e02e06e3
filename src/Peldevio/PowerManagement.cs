/*
 * Forwards operating system power-mode notifications from SystemEvents to handlers of a static
 * event, translating each mode into the class's own enum. Construction subscribes to
 * SystemEvents.PowerModeChanged and Dispose unsubscribes; in between, each notification is mapped
 * and raised with the original sender.
 */
using System;
using Microsoft.Win32;

namespace Peldevio
{
    public class PowerManagement : IDisposable
    {
        public enum PowerModes
        {
            Resume = 1,
            StatusChange = 2,
            Suspend = 3,
        }

        public class PowerModeChangedEventArgs : EventArgs
        {
            public PowerModeChangedEventArgs(PowerModes aMode)
            {
                iMode = aMode;
            }

            public PowerModes Mode
            {
                get
                {
                    return (iMode);
                }
            }

            private PowerModes iMode;
        }

        public delegate void PowerModeChangedEventHandler(object sender, PowerModeChangedEventArgs e);

        /// <summary>
        /// Static, so every undisposed instance raises it; two live instances deliver each change
        /// twice.
        /// </summary>
        public static event PowerModeChangedEventHandler PowerModeChanged;

        public PowerManagement()
        {
            SystemEvents.PowerModeChanged += new Microsoft.Win32.PowerModeChangedEventHandler(PowerModeEvent);
        }

        public void Dispose()
        {
            // A fresh delegate removes the earlier one because delegates compare by target and
            // method.
            SystemEvents.PowerModeChanged -= new Microsoft.Win32.PowerModeChangedEventHandler(PowerModeEvent);
        }

        private void PowerModeEvent(object aSender, Microsoft.Win32.PowerModeChangedEventArgs aArgs)
        {
            // Modes unmatched below are reported as StatusChange.
            PowerManagement.PowerModes lMode = PowerModes.StatusChange;
            switch (aArgs.Mode)
            {
                case Microsoft.Win32.PowerModes.Resume:
                    lMode = PowerModes.Resume;
                    break;
                case Microsoft.Win32.PowerModes.StatusChange:
                    lMode = PowerModes.StatusChange;
                    break;
                case Microsoft.Win32.PowerModes.Suspend:
                    lMode = PowerModes.Suspend;
                    break;
            }
            PowerModeChangedEventArgs lPMArgs = new PowerModeChangedEventArgs(lMode);
            // Copied to a local so an unsubscription on another thread cannot null it between
            // check and call.
            PowerModeChangedEventHandler lHandler = PowerModeChanged;
            if (lHandler != null)
            {
                lHandler(aSender, lPMArgs);
            }
        }
    }
}
