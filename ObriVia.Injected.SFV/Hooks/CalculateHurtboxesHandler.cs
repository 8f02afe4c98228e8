/*
 * Hooks the hurtbox calculation function. The original runs first with its four arguments, and
 * then CalculateHurtboxCalled receives the same arguments. Handlers therefore always run after the
 * game's own call has returned.
 */
using System;
using System.Runtime.InteropServices;
using ObriVia.Injected.SFV.Shared;

namespace ObriVia.Injected.SFV.Hooks;

public class CalculateHurtboxesHandler : BaseHook<CalculateHurtboxesHandler>
{
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
	private delegate void DCalculateHurtbox(long val1, long val2, long val3, int val4);

	private static DCalculateHurtbox? _calculateHurtbox;

	public delegate void CalculateHurtboxCalledEventHandler(long val1, long val2, long val3, int val4);

	public static event CalculateHurtboxCalledEventHandler? CalculateHurtboxCalled;

	private static void CalculateHurtboxHook(long val1, long val2, long val3, int val4)
	{
		// The delegate is created on the first call. If it cannot be created, the ?. call skips
		// the original but the event is still raised.
		if (_calculateHurtbox == null)
		{
			Communication.WriteLine("Creating CalculateHurtbox function.");
			_calculateHurtbox =
				Marshal.GetDelegateForFunctionPointer(new IntPtr(BytesAndAddresses.CalculateHurtboxAddress),
					typeof(DCalculateHurtbox)) as DCalculateHurtbox;
		}

		_calculateHurtbox?.Invoke(val1, val2, val3, val4);

		CalculateHurtboxCalled?.Invoke(val1, val2, val3, val4);
	}

	public CalculateHurtboxesHandler(object context) : base(context, BytesAndAddresses.CalculateHurtboxAddress,
		new DCalculateHurtbox(CalculateHurtboxHook), "Calculate Hurtbox")
	{
	}
}
