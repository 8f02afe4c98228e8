/*
 * Shared lock objects; camera reads and writes synchronise on RenderLocker.
 */
#nullable enable

namespace ObriVia.Injected.SFV.Shared;

public static class Locks
{
	public static readonly object LogicLocker = new();

	public static readonly object RenderLocker = new();

	public static readonly object CameraLocker = new();
}
