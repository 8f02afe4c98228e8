/*
 * Hooks the charge function through the Delegates.Charge field and runs it. It then reads five
 * charge slots for the player the argument belongs to and raises ChargeCalled with both players'
 * latest lists. Each call replaces only one player's list. The other list is whatever that
 * player's last call stored, or null before any such call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ObriVia.Common.Utilities;
using ObriVia.Injected.SFV.Shared;

namespace ObriVia.Injected.SFV.Hooks;

public static class Charge
{
	public delegate void ChargeCalledEventHandler(ChargeEventArgs e);

	public static event ChargeCalledEventHandler? ChargeCalled;

	public static void ChargeHook(long address)
	{
		if (Delegates.Charge == null)
		{
			Communication.WriteLine("Creating Charge function.");
			Delegates.Charge = Marshal.GetDelegateForFunctionPointer(new IntPtr(BytesAndAddresses.ChargeAddress),
				typeof(Delegates.DCharge)) as Delegates.DCharge;
		}

		Delegates.Charge(address);

		// A zero at offset 0x28C marks player 1; any other value is treated as player 2.
		int player = Memory.ReadIntFromMemory(address + 0x28C) == 0 ? 1 : 2;

		if (player == 1)
		{
			_p1Charges = new List<int>();

			// The slots are 0x10 apart, from 0x3A8 up to 0x3E8, which gives five entries.
			for (int i = 0x3A8; i < 0x3F8; i += 0x10)
			{
				int value = Memory.ReadIntFromMemory(address + i);

				if (value > 0)
				{
					// Positive raw values are divided by 0xFFFF using integer division, so 0x1FFFE
					// gives 2; zero or negative values give 0.
					_p1Charges.Add(value / 0xFFFF);
				}
				else
				{
					_p1Charges.Add(0);

				}
			}
		}
		else
		{
			_p2Charges = new List<int>();

			for (int i = 0x3A8; i < 0x3F8; i += 0x10)
			{
				int value = Memory.ReadIntFromMemory(address + i);

				if (value > 0)
				{
					_p2Charges.Add(value / 0xFFFF);

				}
				else
				{
					_p2Charges.Add(0);

				}
			}
		}

		if (ChargeCalled != null)
		{
			ChargeEventArgs args = new ChargeEventArgs(address, _p1Charges, _p2Charges);

			ChargeCalled(args);
		}
	}

	public static bool HasEventListeners()
	{
		return ChargeCalled != null;
	}

	private static List<int> _p1Charges;
	private static List<int> _p2Charges;
}

public class ChargeEventArgs : EventArgs
{
	public long Address { get; private set; }

	public List<int> P1Charges { get; private set; }
	public List<int> P2Charges { get; private set; }

	public ChargeEventArgs(long address, List<int> p1Charges, List<int> p2Charges)
	{
		this.Address = address;
		this.P1Charges = p1Charges;
		this.P2Charges = p2Charges;
	}
}
