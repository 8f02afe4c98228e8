/*
 * Hooks the input function and runs the original first. The two players' input words are then read
 * at fixed offsets from its argument as InputEnum flags and passed to InputCalled handlers. If the
 * handlers' args report OverrideInput, those inputs are written back to memory and P2Input is
 * returned instead of the original result.
 */
using System;
using System.Runtime.InteropServices;
using ObriVia.Common.Utilities;
using ObriVia.Injected.SFV.Shared;

namespace ObriVia.Injected.SFV.Hooks;

public class InputHandler : BaseHook<InputHandler>
{
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
	private delegate int DInput(long val1);

	private static DInput? _input;

	/// <summary>
	/// A bit-flag set, so held buttons combine: Down plus Right reads as 2 | 8 = 10. Bits 12 and 13
	/// have no name.
	/// </summary>
	[Flags]
	public enum InputEnum
	{
		Nothing = 0,
		Up = 1 << 0,
		Down = 1 << 1,
		Left = 1 << 2,
		Right = 1 << 3,
		X = 1 << 4,
		Y = 1 << 5,
		A = 1 << 6,
		B = 1 << 7,
		LeftBumper = 1 << 8,
		RightBumper = 1 << 9,
		LeftTrigger = 1 << 10,
		RightTrigger = 1 << 11,
		Start = 1 << 14,
		Back = 1 << 15
	}

	public delegate void InputCalledEventHandler(InputEventArgs e);

	public static event InputCalledEventHandler? InputCalled;

	private static int InputHook(long address)
	{
		if (_input == null)
		{
			Communication.WriteLine("Creating Input function.");
			_input = Marshal.GetDelegateForFunctionPointer(new IntPtr(BytesAndAddresses.InputFunctionAddress),
				typeof(DInput)) as DInput;
		}

		var result = _input(address);

		// P2's word sits 4 bytes after P1's.
		long p1Input = address + 0x11C;
		long p2Input = address + 0x120;

		// Memory is read only when at least one handler is attached.
		if (InputCalled != null)
		{
			var args = new InputEventArgs(address, (InputEnum) Memory.ReadIntFromMemory(p1Input),
				(InputEnum) Memory.ReadIntFromMemory(p2Input));
			InputCalled(args);

			if (args.OverrideInput)
			{
				Memory.WriteToMemory(p1Input, (uint) args.P1Input);
				Memory.WriteToMemory(p2Input, (uint) args.P2Input);

				return (int) args.P2Input;
			}
		}

		return result;
	}

	public InputHandler(object context) : base(context, BytesAndAddresses.InputFunctionAddress,
		new DInput(InputHook), "Input")
	{
	}
}

public class InputEventArgs : EventArgs
{
	public bool OverrideInput { get; set; }

	public long Address { get; }

	public InputHandler.InputEnum P1Input { get; set; }

	public InputHandler.InputEnum P2Input { get; set; }

	public InputEventArgs(long address, InputHandler.InputEnum p1Input, InputHandler.InputEnum p2Input)
	{
		OverrideInput = false;

		Address = address;
		P1Input = p1Input;
		P2Input = p2Input;
	}
}
