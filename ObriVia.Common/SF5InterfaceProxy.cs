using ObriVia.Common.Messages;
using ObriVia.Common.Utilities;

namespace ObriVia.Common
{
    public class SF5InterfaceProxy : SF5InterfaceBase, ISF5InterfaceHandler
    {
        /// <summary>
        /// We want this class to live forever, which means never expire this lease.
        /// </summary>
        /// <returns></returns>
        public override object InitializeLifetimeService()
        {
            // A null lease means remoting never expires this object.
            return null;
        }

        public void TestCalledProxyHandler(TestMessage testMessage)
        {
            // Re-raises the event locally. Does nothing when there are no subscribers.
            TestEventCalled?.Invoke(testMessage);
        }

        public void ToggleHitboxViewerCalledProxyHandler()
        {
            ToggleHitboxViewerEventCalled?.Invoke();
        }
    }
}
