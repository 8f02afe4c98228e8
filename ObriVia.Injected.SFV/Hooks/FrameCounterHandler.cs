/*
 * Hooks the frame counter function. FrameCounterCalled is raised before the original runs, and
 * then the original is called with the same address. Exceptions are logged instead of being passed
 * back into the native caller. An exception thrown before the original call means the original is
 * skipped for that call.
 */
using System;
using System.Runtime.InteropServices;
using ObriVia.Injected.SFV.Shared;

namespace ObriVia.Injected.SFV.Hooks;

public class FrameCounterHandler : BaseHook<FrameCounterHandler>
{
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
	private delegate void DFrameCounter(long val1);

	private static int _frameCounterValue;
	private static DFrameCounter? _frameCounter;

	public delegate void FrameCounterCalledEventHandler(FrameCounterEventArgs e);

	public static event FrameCounterCalledEventHandler? FrameCounterCalled;

	private static void FrameCounterHook(long address)
	{
		try
		{
			if (_frameCounter == null)
			{
				Communication.WriteLine("Creating FrameCounter function.");
				_frameCounter =
					Marshal.GetDelegateForFunctionPointer(new IntPtr(BytesAndAddresses.FrameCounterAddress),
						typeof(DFrameCounter)) as DFrameCounter;
			}

			FrameCounterEventArgs args;

			_frameCounterValue = 0;

			if (FrameCounterCalled != null)
			{
				// The counter handed to handlers is _frameCounterValue, which was set to 0 just
				// above.
				args = new FrameCounterEventArgs(address, _frameCounterValue);
				FrameCounterCalled(args);
			}

			_frameCounter?.Invoke(address);
		}
		catch (Exception e)
		{
			Communication.WriteLine(e);
		}
	}

	public FrameCounterHandler(object context) : base(context, BytesAndAddresses.FrameCounterAddress,
		new DFrameCounter(FrameCounterHook), "Frame Counter")
	{
	}
}

/// <summary>
/// Carries the hooked address and a counter value to FrameCounterCalled handlers.
/// </summary>
public class FrameCounterEventArgs : EventArgs
{
	public long Address { get; }

	public long FrameCounter { get; }

	public FrameCounterEventArgs(long address, long frameCounter)
	{
		Address = address;
		FrameCounter = frameCounter;
	}
}
