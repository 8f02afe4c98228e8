/*
 * Two independent flags on a MarshalByRefObject; other processes change this instance's values
 * through a remoting proxy.
 */
using System;

namespace ObriVia.Common.Utilities
{
    public class BoxViewerSettings : MarshalByRefObject
    {
        public BoxViewerSettings()
        {
            Console.WriteLine("Creating BoxViewerSettings.");
        }

        public bool Active { get; set; }

        /// <summary>
        /// Not tied to Active; changing Active leaves it as set.
        /// </summary>
        public bool TextEnabled { get; set; }
    }
}
