using System;
using System.Threading;
using ObriVia.Common.Marshals;
using ObriVia.Common.Messages;
using TestEvent = ObriVia.Common.Utilities.TestEvent;
using ToggleHitboxViewerEvent = ObriVia.Common.Utilities.ToggleHitboxViewerEvent;
using JetBrains.Annotations;

namespace ObriVia.Common
{
    /// <summary>
    /// Shared across processes by remoting. The settings members are readonly, so every client
    /// keeps pointing at the same objects.
    /// </summary>
    [Serializable]
    public class SF5Interface : SF5InterfaceBase
    {
        /// <summary>
        /// Active,
        /// </summary>
        public bool Active = false;

        /// <summary>
        /// PathToInjector,
        /// </summary>
        [PublicAPI]
        public readonly string PathToInjector = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// BoxViewerSettings, read via remoting. This member is instantiated in the constructor so that its reference remains the same.
        /// </summary>
        public readonly BoxViewerSettings BoxViewerSettings;

        /// <summary>
        /// OnScreenDisplaySettings,
        /// </summary>
        public readonly OnScreenDisplaySettings OnScreenDisplaySettings;

        /// <summary>
        /// SpeedControlSettings,
        /// </summary>
        public readonly SpeedControlSettings SpeedControlSettings;

        /// <summary>
        /// DirectorSettings,
        /// </summary>
        public readonly DirectorSettings DirectorSettings;

        /// <summary>
        /// TechToSpeech.
        /// </summary>
        public readonly TechToSpeechSettings TechToSpeechSettings;

        /// <summary>
        /// Creates the settings objects shared via remoting.
        /// </summary>
        public SF5Interface()
        {
            // Created once here, so every reference handed to a client stays valid for the life of
            // this object.
            BoxViewerSettings = new BoxViewerSettings();
            OnScreenDisplaySettings = new OnScreenDisplaySettings();
            SpeedControlSettings = new SpeedControlSettings();
            DirectorSettings = new DirectorSettings();
            TechToSpeechSettings = new TechToSpeechSettings();
        }

        /// <summary>
        /// WriteConsole,
        /// </summary>
        /// <param name="message">Message.</param>
        public void WriteConsole(string message)
        {
            var threadId = Thread.CurrentThread.ManagedThreadId.ToString();
            Console.WriteLine("[{0}] {1}", threadId, message);
        }


        /// <summary>
        /// WriteConsole with a format string and replacement values.
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="args"> Message.</param>
        public void WriteConsole(string format, params object[] args)
        {
            var threadId = Thread.CurrentThread.ManagedThreadId.ToString();
            Console.WriteLine("[{0}] {1}", threadId, string.Format(format, args));
        }

        /// <summary>
        /// WriteConsole with a format provider.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An object array that contains zero or more objects to format using <paramref name="format" />.</param>
        public void WriteConsole(IFormatProvider provider, string format, params object[] args)
        {
            var threadId = Thread.CurrentThread.ManagedThreadId.ToString();
            Console.WriteLine("[{0}] {1}", threadId, string.Format(provider, format, args));
        }

        /// <summary>
        /// WriteConsole with an object.
        /// </summary>
        /// <param name="message">The value to write.</param>
        public void WriteConsole(object message)
        {
            var threadId = Thread.CurrentThread.ManagedThreadId.ToString();
            Console.WriteLine("[{0}] {1}", threadId, message);
        }


        /// <summary>
        ///     Test,
        /// </summary>
        public void Test(TestMessage testMessage)
        {
            SafeInvokeTest(testMessage);
        }

        private void SafeInvokeTest(TestMessage testMessage)
        {
            // Nothing to do when there are no subscribers.
            if (TestEventCalled == null) return;

            TestEvent evt = null;

            // GetInvocationList returns a copy, so removing a handler inside the loop is allowed.
            // Each handler runs on its own, so one failure does not stop the rest.
            foreach (var d in TestEventCalled.GetInvocationList())
            {
                try
                {
                    evt = (TestEvent) d;
                    evt(testMessage);
                }
                catch (Exception)
                {
                    if (TestEventCalled != null)
                    {
                        // A handler that throws, such as one whose remote end has gone, is
                        // unsubscribed so later raises skip it.
                        TestEventCalled -= evt;
                    }
                }
            }
        }

        /// <summary>
        ///     Toggle Hitbox viewer.
        /// </summary>
        public void ToggleHitboxViewer()
        {
            SafeInvokeToggleHitboxViewer();
        }

        private void SafeInvokeToggleHitboxViewer()
        {
            if (ToggleHitboxViewerEventCalled == null) return;

            ToggleHitboxViewerEvent evt = null;

            foreach (var d in ToggleHitboxViewerEventCalled.GetInvocationList())
            {
                try
                {
                    evt = (ToggleHitboxViewerEvent) d;
                    evt();
                }
                catch (Exception)
                {
                    // Same removal rule as for the test event: a throwing handler is dropped.
                    ToggleHitboxViewerEventCalled -= evt;
                }
            }
        }
    }
}
