/*
 * Hooks the hitbox calculation function. The original runs first with its four arguments, and then
 * CalculateHitboxCalled receives the same arguments. Handlers therefore always run after the
 * game's own call has returned.
 */
using System;
using System.Runtime.InteropServices;
using ObriVia.Injected.SFV.Shared;

namespace ObriVia.Injected.SFV.Hooks;

public class CalculateHitboxesHandler : BaseHook<CalculateHitboxesHandler>
{
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
	private delegate void DCalculateHitbox(long val1, long val2, long val3, int val4);

	private static DCalculateHitbox? _calculateHitbox;

	public delegate void CalculateHitboxCalledEventHandler(long val1, long val2, long val3, int val4);

	public static event CalculateHitboxCalledEventHandler? CalculateHitboxCalled;

	private static void CalculateHitboxHook(long val1, long val2, long val3, int val4)
	{
		// The delegate is created on the first call. If it cannot be created, the ?. call skips
		// the original but the event is still raised.
		if (_calculateHitbox == null)
		{
			Communication.WriteLine("Creating CalculateHitbox function.");
			_calculateHitbox =
				Marshal.GetDelegateForFunctionPointer(new IntPtr(BytesAndAddresses.CalculateHitboxAddress),
					typeof(DCalculateHitbox)) as DCalculateHitbox;
		}

		_calculateHitbox?.Invoke(val1, val2, val3, val4);

		CalculateHitboxCalled?.Invoke(val1, val2, val3, val4);
	}

	public CalculateHitboxesHandler(object context) : base(context, BytesAndAddresses.CalculateHitboxAddress,
		new DCalculateHitbox(CalculateHitboxHook), "Calculate Hitboxes")
	{
	}
}
