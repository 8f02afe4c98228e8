/*
 * Wraps the game's camera update. After the routine runs, the hook reads position, angles, roll
 * and field of view from the structure at the passed address into a CameraInfo, stored under the
 * shared render lock. It then raises CameraControlCalled with that snapshot. Present subscribes to
 * this event on its first frame and copies each snapshot for building its view and projection
 * matrices.
 */
using System;
using System.Runtime.InteropServices;
using ObriVia.Injected.Shared;
using ObriVia.Injected.Utilities;

namespace ObriVia.Injected.Hooks
{
    /// <summary>
    /// A hook class for hooking the CameraControl update routine.
    /// </summary>
    public static class CameraControl
    {
        /// <summary>
        /// Handler for the <see cref="CameraControlCalled"/> event.
        /// </summary>
        /// <param name="address">The camera data structure address.</param>
        /// <param name="currentCameraInfo">Information about the current camera.</param>
        public delegate void CameraControlCalledEventHandler(Int64 address, CameraInfo currentCameraInfo);

        /// <summary>
        /// Event for when the CameraControl function is called.
        /// </summary>
        public static event CameraControlCalledEventHandler CameraControlCalled;


        /// <summary>
        /// Latest snapshot, replaced as a whole on each call inside Locks.RenderLocker, so a reader
        /// holding the lock never sees half an update.
        /// </summary>
        private static CameraInfo _currentCameraInfo = new CameraInfo();

        /// <summary>
        /// Data structure for holding camera information.
        /// </summary>
        public struct CameraInfo
        {
            /// <summary>
            /// The camera angle on the x-axis (in degrees)
            /// </summary>
            public float AngleX;
            /// <summary>
            /// The camera angle on the y-axis (in degrees)
            /// </summary>
            public float AngleY;
            /// <summary>
            /// Camera Position
            /// </summary>
            public SlimDX.Vector3 Position;
            /// <summary>
            /// The camera angle on the z-axis (in degrees)
            /// </summary>
            public float Roll;
            /// <summary>
            /// The field of view of the camera (in degrees)
            /// </summary>
            public float Zoom;
        }

        /// <summary>
        /// The CameraControl function hook.
        /// </summary>
        /// <param name="address1">The camera data structure address.</param>
        /// <returns>The value returned by the original function.</returns>
        public static Int32 CameraControlHook(Int64 address1)
        {
            // The delegate is made once on first use and shared through Delegates.
            if (Delegates.CameraControl == null)
            {
                Delegates.CameraControl =
                    Marshal.GetDelegateForFunctionPointer(
                        new IntPtr(BytesAndAddresses.CameraControlAddress), typeof(Delegates.DCameraControl)) as Delegates.DCameraControl;
            }
            // The routine runs first, so the structure already holds this update's camera values
            // when it is read.
            Int32 retVal = Delegates.CameraControl(address1);
            
            // Pass data to present.
            lock (Locks.RenderLocker)
            {
                // Position components are divided by 100 and reordered: X from 0x170, Y from
                // 0x174, Z from 0x16C. A raw X of 250 becomes 2.5. Angles and Zoom are copied
                // unscaled, and Present treats them as degrees.
                _currentCameraInfo = new CameraInfo()
                {
                    Position =
                        new SlimDX.Vector3(Memory.ReadFloatFromMemory(address1 + 0x170)/100f,
                            Memory.ReadFloatFromMemory(address1 + 0x174)/100f,
                            Memory.ReadFloatFromMemory(address1 + 0x16C)/100f),
                    AngleY = Memory.ReadFloatFromMemory(address1 + 0x178),
                    AngleX = Memory.ReadFloatFromMemory(address1 + 0x17C),
                    Roll = Memory.ReadFloatFromMemory(address1 + 0x180),
                    Zoom = Memory.ReadFloatFromMemory(address1 + 0x184)
                };
            }
            
            if (CameraControlCalled != null)
            {
                // CameraInfo is a struct, so each handler receives its own copy and can keep it
                // without taking a lock.
                CameraControlCalled(address1, _currentCameraInfo);
            }

            // Listeners cannot change the routine's result; it is returned as is.
            return retVal;
        }

        /// <summary>
        /// Determines if this hook has any <see cref="CameraControlCalled"/> event handlers.
        /// </summary>
        /// <returns>True if we've received any event handlers; otherwise, false.</returns>
        public static bool HasEventListeners()
        {
            return CameraControlCalled != null;
        }
    }
}
