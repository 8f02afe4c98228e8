/*
 * Hooks a game function and runs the original first. It then reads two timer values at fixed
 * offsets from the function's argument. FrameAdvantageCalled receives both raw values and each
 * player's derived advantage.
 */
using System;
using System.Runtime.InteropServices;
using ObriVia.Common.Utilities;
using ObriVia.Injected.SFV.Shared;

namespace ObriVia.Injected.SFV.Hooks;

public class FrameAdvantageHandler : BaseHook<FrameAdvantageHandler>
{
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
	private delegate int DFrameAdvantage(long address);

	private static DFrameAdvantage? _frameAdvantage;

	public delegate void FrameAdvantageCalledEventHandler(long address, int p1Val, int p2Val, int p1Advantage,
		int p2Advantage);

	public static event FrameAdvantageCalledEventHandler? FrameAdvantageCalled;

	private static int FrameAdvantageHook(long address)
	{
		var result = 0;

		// The native delegate is built on the first call and reused afterwards; if it cannot be
		// built, 0 is returned and no event is raised.
		if (_frameAdvantage == null)
		{
			Communication.WriteLine("Creating FrameAdvantage function.");
			_frameAdvantage =
				Marshal.GetDelegateForFunctionPointer(new IntPtr(BytesAndAddresses.FrameAdvantageAddress),
					typeof(DFrameAdvantage)) as DFrameAdvantage;
		}

		if (_frameAdvantage == null)
		{
			return result;
		}

		result = _frameAdvantage(address);

		var p1TimerAddress = address + 0xC0 + 0x34;
		var p2TimerAddress = p1TimerAddress + 0x38;

		var p1Val = Memory.ReadIntFromMemory(p1TimerAddress);
		var p2Val = Memory.ReadIntFromMemory(p2TimerAddress);

		// A value of -1 gives -1000 for that player; otherwise it is the other timer minus its
		// own, so P1 3 and P2 5 give P1 +2 and P2 -2.
		var p1Advantage = p1Val == -1 ? -1000 : -p1Val + p2Val;
		var p2Advantage = p2Val == -1 ? -1000 : -p2Val + p1Val;

		FrameAdvantageCalled?.Invoke(address, p1Val, p2Val, p1Advantage, p2Advantage);

		// The original's result is passed back unchanged to the game's caller.
		return result;
	}

	public FrameAdvantageHandler(object context) : base(context, BytesAndAddresses.FrameAdvantageAddress,
		new DFrameAdvantage(FrameAdvantageHook), "Frame Advantage")
	{
	}
}
