/*
 * Holds two event delegates for subclasses to raise and subscribes a handler to both.
 */
using System;
using ObriVia.Common.Messages;
using ObriVia.Common.Utilities;

namespace ObriVia.Common
{
    [Serializable]
    public abstract class SF5InterfaceBase : MarshalByRefObject
    {
        protected TestEvent TestEventCalled;
        protected ToggleHitboxViewerEvent ToggleHitboxViewerEventCalled;

        public void SynchroniseToProxy(ISF5InterfaceHandler proxy)
        {
            // Calling again with the same proxy subscribes it twice, so each raise runs it twice.
            TestEventCalled += proxy.TestCalledProxyHandler;
            ToggleHitboxViewerEventCalled += proxy.ToggleHitboxViewerCalledProxyHandler;
        }
    }
}
