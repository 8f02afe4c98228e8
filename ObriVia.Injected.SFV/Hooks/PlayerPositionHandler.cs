/*
 * Hooks a function that runs once per player. After the original runs, it reads that player's X
 * and Y position and side from fixed offsets. The values are cached in static fields, so each
 * PlayerPositionCalled event carries both players: one freshly read, the other from its last call.
 * Exceptions are logged instead of reaching the native caller.
 */
using System;
using System.Runtime.InteropServices;
using ObriVia.Common.Utilities;
using ObriVia.Injected.SFV.Shared;

namespace ObriVia.Injected.SFV.Hooks;

public class PlayerPositionHandler : BaseHook<PlayerPositionHandler>
{
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
	private delegate void DPlayerPosition(long val1);

	/// <summary>
	/// These hold the last values read for each player and stay 0 until that player's first call.
	/// </summary>
	private static float _p1PosX, _p2PosX, _p1PosY, _p2PosY;
	private static int _p1Side, _p2Side;

	public delegate void PlayerPositionCalledEventHandler(PlayerPositionEventArgs e);

	public static event PlayerPositionCalledEventHandler? PlayerPositionCalled;

	private static DPlayerPosition? _playerPosition;

	private static void PlayerPositionHook(long address)
	{
		try
		{
			if (_playerPosition == null)
			{
				Communication.WriteLine("Creating PlayerPosition function.");
				_playerPosition =
					Marshal.GetDelegateForFunctionPointer(new IntPtr(BytesAndAddresses.PlayerPositionAddress),
						typeof(DPlayerPosition)) as DPlayerPosition;
			}

			_playerPosition?.Invoke(address);

			// 0 selects player 1 and 1 selects player 2. Any other value updates nothing, but the
			// event is still raised with the cached values.
			int playerNum = Memory.ReadIntFromMemory(address + 0x250);

			if (playerNum == 0)
			{
				// Y is the float 4 bytes after X.
				_p1PosX = Memory.ReadFloatFromMemory(address + 0x6F0);
				_p1PosY = Memory.ReadFloatFromMemory(address + 0x6F4);

				_p1Side = Memory.ReadIntFromMemory(address + 0x7F4);
			}
			else if (playerNum == 1)
			{
				_p2PosX = Memory.ReadFloatFromMemory(address + 0x6F0);
				_p2PosY = Memory.ReadFloatFromMemory(address + 0x6F4);

				_p2Side = Memory.ReadIntFromMemory(address + 0x7F4);
			}

			// For example, after calls for P1 at X 1.5 and P2 at X -1.5, the next P1 call reports
			// both: P1 is re-read and P2 is still -1.5.
			if (PlayerPositionCalled != null)
			{
				var args = new PlayerPositionEventArgs(address, _p1PosX, _p2PosX, _p1PosY, _p2PosY, _p1Side, _p2Side);
				PlayerPositionCalled(args);
			}
		}
		catch (Exception e)
		{
			Communication.WriteLine(e);
		}
	}

	public PlayerPositionHandler(object context) : base(context, BytesAndAddresses.PlayerPositionAddress,
		new DPlayerPosition(PlayerPositionHook), "Player Position")
	{
	}
}

public class PlayerPositionEventArgs : EventArgs
{
	public long Address { get; }

	public float P1PosX { get; }

	public float P2PosX { get; }

	public float P1PosY { get; }

	public float P2PosY { get; }

	public int P1Side { get; }

	public int P2Side { get; }

	public PlayerPositionEventArgs(long address, float p1PosX, float p2PosX, float p1PosY, float p2PosY, int p1Side,
		int p2Side)
	{
		Address = address;

		P1PosX = p1PosX;
		P2PosX = p2PosX;

		P1PosY = p1PosY;
		P2PosY = p2PosY;

		P1Side = p1Side;
		P2Side = p2Side;
	}
}
