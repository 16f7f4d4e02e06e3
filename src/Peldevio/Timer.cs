/*
 * Wraps System.Timers.Timer, forwarding its interval, AutoReset, Start and Stop, and re-raising
 * each tick as Elapsed with this wrapper as sender.
 */
using System;
using System.Timers;

namespace Peldevio
{
    /// <summary>
    /// A System.Timers.Timer that raises a plain EventHandler, with the timer itself as sender.
    /// </summary>
    public class Timer
    {
        public Timer()
        {
            iTimer = new System.Timers.Timer();
            iTimer.Elapsed += new ElapsedEventHandler(TimerElapsed);
        }

        public double Interval
        {
            get { return iTimer.Interval; }
            set { iTimer.Interval = value; }
        }

        public bool AutoReset
        {
            get { return iTimer.AutoReset; }
            set { iTimer.AutoReset = value; }
        }

        public event EventHandler Elapsed;

        public void Start()
        {
            iTimer.Start();
        }

        public void Stop()
        {
            iTimer.Stop();
        }

        private void TimerElapsed(object aSender, ElapsedEventArgs aArgs)
        {
            // Copied to a local so that a handler removed between the check and the call does not
            // cause a null call.
            EventHandler handler = Elapsed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private System.Timers.Timer iTimer;
    }
}
