/*
 * Hooks the camera update function so the camera can be read every frame, rewritten or frozen.
 * Each hook call records the camera's base address and then runs or skips the original depending
 * on _deactivateCamera. It then takes a snapshot of the camera under RenderLocker and raises
 * CameraControlCalled. DisableGameUpdates and EnableGameUpdates decide whether the game's own
 * camera logic runs.
 */
using System;
using System.Runtime.InteropServices;
using ObriVia.Common.Marshals;
using ObriVia.Common.Utilities;
using ObriVia.Injected.SFV.Shared;
using SlimDX;

namespace ObriVia.Injected.SFV.Hooks;

public class CameraControlHandler : BaseHook<CameraControlHandler>
{
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
	private delegate int DCameraControl(long val1);

	private static DCameraControl? _cameraControl;

	private static CameraInfo _currentCameraInfo;
	private static bool _deactivateCamera;


	/// <summary>
	/// Zero until the first hook call; every address property below is an offset from it, so writes
	/// before that target low addresses.
	/// </summary>
	private static long _cameraInfoBaseAddress;

	/// <summary>
	/// The offsets are not in X, Y, Z order: Z comes before Y for both target and position.
	/// </summary>
	private static long TargetXAddress => _cameraInfoBaseAddress + 0x170;
	private static long TargetYAddress => _cameraInfoBaseAddress + 0x178;
	private static long TargetZAddress => _cameraInfoBaseAddress + 0x174;
	private static long PositionXAddress => _cameraInfoBaseAddress + 0x17C;
	private static long PositionYAddress => _cameraInfoBaseAddress + 0x184;
	private static long PositionZAddress => _cameraInfoBaseAddress + 0x180;
	private static long PitchAddress => _cameraInfoBaseAddress + 0x188;
	private static long YawAddress => _cameraInfoBaseAddress + 0x18C;
	private static long RollAddress => _cameraInfoBaseAddress + 0x190;
	private static long ZoomAddress => _cameraInfoBaseAddress + 0x194;

	/// <summary>
	/// Target and Position hold the raw floats divided by 100; Pitch, Yaw, Roll and Zoom are kept
	/// raw.
	/// </summary>
	public struct CameraInfo
	{
		public float Yaw;
		public float Pitch;
		public Vector3 Target;
		public float Roll;
		public float Zoom;
		public Vector3 Position;
	}

	public delegate void CameraControlCalledEventHandler(long address, CameraInfo currentCameraInfo);

	public static event CameraControlCalledEventHandler CameraControlCalled;

	private static int CameraControlHook(long address)
	{
		try
		{
			if (_cameraControl == null)
			{
				Communication.WriteLine("Creating CameraControl function.");
				_cameraControl =
					Marshal.GetDelegateForFunctionPointer(new IntPtr(BytesAndAddresses.CameraControlAddress),
						typeof(DCameraControl)) as DCameraControl;

				Communication.WriteLine("CameraControl function created.");
			}

			if (_cameraControl != null)
			{
				_cameraInfoBaseAddress = address;
				// When deactivated, the original is not called and 0 is returned, so the game's
				// camera update is skipped while the camera is still read and reported.
				var result = _deactivateCamera ? 0 : _cameraControl(_cameraInfoBaseAddress);

				lock (Locks.RenderLocker)
				{
					// The snapshot is taken under RenderLocker so it cannot interleave with the
					// writes in WriteCameraInstructionToMemory.
					_currentCameraInfo = GetCurrentCameraInfo();
				}

				CameraControlCalled?.Invoke(address, _currentCameraInfo);

				return result;
			}
		}
		catch (Exception e)
		{
			Communication.WriteLine(e);
		}

		// Reached when the delegate could not be created or when an exception was logged.
		return 0;
	}

	private static CameraInfo GetCurrentCameraInfo()
	{
		// Vector X is read from the Z address and vector Z from the X address, so a raw 250 at
		// TargetXAddress becomes Target.Z 2.5.
		return new CameraInfo
		{
			Target = new Vector3(Memory.ReadFloatFromMemory(TargetZAddress) / 100f,
				Memory.ReadFloatFromMemory(TargetYAddress) / 100f,
				Memory.ReadFloatFromMemory(TargetXAddress) / 100f),
			Position = new Vector3(Memory.ReadFloatFromMemory(PositionZAddress) / 100f,
				Memory.ReadFloatFromMemory(PositionYAddress) / 100f,
				Memory.ReadFloatFromMemory(PositionXAddress) / 100f),
			Pitch = Memory.ReadFloatFromMemory(PitchAddress),
			Yaw = Memory.ReadFloatFromMemory(YawAddress),
			Roll = Memory.ReadFloatFromMemory(RollAddress),
			Zoom = Memory.ReadFloatFromMemory(ZoomAddress)
		};
	}

	public static void WriteCameraInstructionToMemory(CameraInstruction cameraInstruction)
	{
		var position = cameraInstruction.Position;
		var target = cameraInstruction.Target;
		var pitch = cameraInstruction.Pitch;
		var yaw = cameraInstruction.Yaw;
		var roll = cameraInstruction.Roll;
		var zoom = cameraInstruction.Zoom;

		// Components the instruction leaves null fall back to this snapshot, so only the supplied
		// values change. The snapshot's X was read from the Z address and its Z from the X address,
		// so each goes back to the address it came from.
		var current = GetCurrentCameraInfo();

		lock (Locks.RenderLocker)
		{
			// Values are multiplied back by 100, and each vector component is written to the
			// address with the same axis name.
			Memory.WriteToMemory(PositionXAddress, (position?.X ?? current.Position.Z) * 100f);
			Memory.WriteToMemory(PositionYAddress, (position?.Y ?? current.Position.Y) * 100f);
			Memory.WriteToMemory(PositionZAddress, (position?.Z ?? current.Position.X) * 100f);

			Memory.WriteToMemory(TargetXAddress, (target?.X ?? current.Target.Z) * 100f);
			Memory.WriteToMemory(TargetYAddress, (target?.Y ?? current.Target.Y) * 100f);
			Memory.WriteToMemory(TargetZAddress, (target?.Z ?? current.Target.X) * 100f);

			// The angles and zoom are written unscaled, matching how they are read.
			Memory.WriteToMemory(PitchAddress, pitch ?? current.Pitch);
			Memory.WriteToMemory(YawAddress, yaw ?? current.Yaw);
			Memory.WriteToMemory(RollAddress, roll ?? current.Roll);
			Memory.WriteToMemory(ZoomAddress, zoom ?? current.Zoom);
		}
	}

	public static void DisableGameUpdates()
	{
		// Repeated calls do nothing, so the log line appears only when the state changes.
		if (_deactivateCamera)
		{
			return;
		}

		_deactivateCamera = true;

		Communication.WriteLine($"Game Camera Control is enabled : {!_deactivateCamera}");
	}

	public static void EnableGameUpdates()
	{
		if (!_deactivateCamera)
		{
			return;
		}

		_deactivateCamera = false;

		Communication.WriteLine($"Game Camera Control is enabled : {!_deactivateCamera}");
	}

	public CameraControlHandler(object context) : base(context, BytesAndAddresses.CameraControlAddress,
		new DCameraControl(CameraControlHook), "Camera Control")
	{
		// Each new handler starts with the game's camera logic active.
		_deactivateCamera = false;
	}
}
