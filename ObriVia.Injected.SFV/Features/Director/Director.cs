/*
 * Moves the game camera through the host's camera instructions. While active and holding
 * instructions it takes over on each camera update: the game's own camera logic is switched off
 * and, frame by frame over each instruction's Duration, the camera is blended from that
 * instruction to the next and written to the game's memory. After the last instruction, or when
 * it is turned off, the game's camera logic comes back. The instructions are guarded by
 * Locks.RenderLocker.
 */
using System.Collections.Generic;
using System.Linq;
using ObriVia.Common.Marshals;
using ObriVia.Injected.SFV.Hooks;
using ObriVia.Injected.SFV.Shared;

namespace ObriVia.Injected.SFV.Features.Director
{
    class Director
    {
        List<CameraInstruction> _instructions;
        int _instruction;
        long _frame;

        bool _active;
        /// <summary>
        /// Subscribes on a false-to-true change and unsubscribes on true-to-false, which also hands
        /// the camera back to the game.
        /// </summary>
        public bool Active
        {
            get
            {
                return _active;
            }
            set
            {
                if (!_active && value)
                {
                    Communication.WriteLine("Activating Director");
                    CameraControlHandler.CameraControlCalled += CameraControl_CameraControlCalled;
                }
                if (_active && !value)
                {
                    Communication.WriteLine("Deactivating Director");
                    CameraControlHandler.CameraControlCalled -= CameraControl_CameraControlCalled;
                    CameraControlHandler.EnableGameUpdates();
                }
                _active = value;
            }
        }

        /// <summary>
        /// Replaces the instructions; the next camera update starts from the first one.
        /// </summary>
        public void SetInstructions(List<CameraInstruction> instructions)
        {
            lock (Locks.RenderLocker)
            {
                _instructions = instructions.Select(Copy).ToList();
                _instruction = 0;
                _frame = 0;
            }
        }

        /// <summary>
        /// The host's instructions are remote objects, whose nullable fields can only be read
        /// whole, so each is copied into a local instruction.
        /// </summary>
        private static CameraInstruction Copy(CameraInstruction instruction)
        {
            var target = instruction.Target;
            var position = instruction.Position;
            return new CameraInstruction(target.GetValueOrDefault(), position.GetValueOrDefault(), instruction.Pitch, instruction.Yaw, instruction.Roll, instruction.Zoom, instruction.Duration)
            {
                Target = target,
                Position = position
            };
        }

        /// <summary>
        /// Frame f of an instruction lasting Duration frames writes the blend at f / Duration
        /// towards the next instruction, so its last frame lands on the next one.
        /// </summary>
        private void CameraControl_CameraControlCalled(long address, CameraControlHandler.CameraInfo currentCameraInfo)
        {
            lock (Locks.RenderLocker)
            {
                if (_instructions == null)
                    return;

                if (_instruction >= _instructions.Count - 1)
                {
                    _instructions = null;
                    CameraControlHandler.EnableGameUpdates();
                    return;
                }

                CameraControlHandler.DisableGameUpdates();

                var from = _instructions[_instruction];
                var to = _instructions[_instruction + 1];
                _frame++;
                CameraControlHandler.WriteCameraInstructionToMemory(InterpolationHelper.Lerp(from, to, (float)_frame / from.Duration, 1));

                if (_frame >= from.Duration)
                {
                    _instruction++;
                    _frame = 0;
                }
            }
        }
    }
}
