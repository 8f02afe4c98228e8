/*
 * Delegates of game functions called outside the BaseHook handlers.
 */
using System.Runtime.InteropServices;

namespace ObriVia.Injected.SFV.Shared;

public static class Delegates
{
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
	public delegate void DCharge(long address);

	/// <summary>
	/// The game's charge function, created by the Charge hook on its first call.
	/// </summary>
	public static DCharge? Charge;
}
