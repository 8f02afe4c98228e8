/*
 * Hooks the player status function. It runs the original, raises PlayerStatusCalled with the same
 * pointer, and returns the original's result unchanged.
 */
using System;
using System.Runtime.InteropServices;
using ObriVia.Common.Utilities;
using ObriVia.Injected.SFV.Shared;
using SlimDX;

namespace ObriVia.Injected.SFV.Hooks;

public class PlayerStatusHandler : BaseHook<PlayerStatusHandler>
{
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
	public delegate int DPlayerStatus(long address);

	public delegate void PlayerStatusCalledEventHandler(long address);

	public static event PlayerStatusCalledEventHandler? PlayerStatusCalled;

	private static DPlayerStatus? _playerStatus;

	private static int PlayerStatusHook(long ptr)
	{
		if (_playerStatus == null)
		{
			Communication.WriteLine("Creating PlayerStatus function.");
			_playerStatus =
				Marshal.GetDelegateForFunctionPointer(new IntPtr(BytesAndAddresses.PlayerStatusAddress),
					typeof(DPlayerStatus)) as DPlayerStatus;

			Communication.WriteLine("PlayerStatus function created.");
		}

		// If the delegate could not be created, 0 is returned without calling the game's function
		// or raising the event.
		if (_playerStatus == null)
		{
			return 0;
		}

		var result = _playerStatus(ptr);

		// Handlers receive only the raw pointer, not a PlayerStatusEventArgs.
		PlayerStatusCalled?.Invoke(ptr);

		return result;
	}

	public PlayerStatusHandler(object context) : base(context, BytesAndAddresses.PlayerStatusAddress,
		new DPlayerStatus(PlayerStatusHook), "Player Status")
	{
	}
}

public class PlayerStatusEventArgs : EventArgs
{
	public Vector2 Position { get; }
	public int JumpState { get; }
	public int VGauge { get; }
	public int VGaugeMax { get; }
	public nint ScriptId { get; }

	public PlayerStatusEventArgs(long address)
	{
		
	}
}
