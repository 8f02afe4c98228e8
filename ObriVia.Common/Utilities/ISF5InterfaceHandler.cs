/*
 * Declares two handler methods matching the TestEvent and ToggleHitboxViewerEvent delegate
 * signatures.
 */
using ObriVia.Common.Messages;

namespace ObriVia.Common.Utilities
{
    public interface ISF5InterfaceHandler
    {
        void TestCalledProxyHandler(TestMessage testMessage);
        void ToggleHitboxViewerCalledProxyHandler();
    }
}
