/*
 * Declares two serializable callback signatures: one takes a TestMessage, one takes no arguments.
 */
using ObriVia.Common.Messages;
using System;

namespace ObriVia.Common.Utilities
{
    [Serializable]
    public delegate void TestEvent(TestMessage testMessage);
    [Serializable]
    public delegate void ToggleHitboxViewerEvent();
}
