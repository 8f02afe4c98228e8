/*
 * Draws each player's hitboxes and hurtboxes over the frame. The box hooks hand over, as val1, the
 * address of a list of boxes: an int count, then count entries of 20 bytes, each the X and Y of
 * the box's lower left corner, its width and its height (floats) and its kind (int). A hitbox's
 * kind is the index of its colour in HitBoxColorSettings, a hurtbox's in HurtBoxColorSettings.
 * Each list is copied when its hook fires, keyed by its address, and drawn on every Present in the
 * overlay's plane, game X on the Z axis and Y up: hurtboxes first, hitboxes over them.
 */
using System.Collections.Generic;
using System.Drawing;
using ObriVia.Common.BoxViewer;
using ObriVia.Common.Utilities;
using ObriVia.Injected.SFV.Hooks;
using ObriVia.Injected.SFV.Shared;
using SlimDX;
using SlimDX.Direct3D11;

namespace ObriVia.Injected.SFV.Features.BoxViewer
{
    class BoxViewer
    {
        private const int EntrySize = 20;
        private const int HazardKind = 5;
        private const float HazardLineDistance = 0.1f;

        readonly Dictionary<long, List<KeyValuePair<Box, int>>> _hitboxes = new Dictionary<long, List<KeyValuePair<Box, int>>>();
        readonly Dictionary<long, List<KeyValuePair<Box, int>>> _hurtboxes = new Dictionary<long, List<KeyValuePair<Box, int>>>();

        bool _active;
        /// <summary>
        /// Subscribes on a false-to-true change and unsubscribes on true-to-false; the boxes kept
        /// are dropped when it turns off.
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
                    Communication.WriteLine("Activating Box Viewer");
                    CalculateHitboxesHandler.CalculateHitboxCalled += CalculateHitboxes_CalculateHitboxCalled;
                    CalculateHurtboxesHandler.CalculateHurtboxCalled += CalculateHurtboxes_CalculateHurtboxCalled;
                    PresentHandler.PresentCalled += Present_PresentCalled;
                }
                if (_active && !value)
                {
                    Communication.WriteLine("Deactivating Box Viewer");
                    CalculateHitboxesHandler.CalculateHitboxCalled -= CalculateHitboxes_CalculateHitboxCalled;
                    CalculateHurtboxesHandler.CalculateHurtboxCalled -= CalculateHurtboxes_CalculateHurtboxCalled;
                    PresentHandler.PresentCalled -= Present_PresentCalled;
                    lock (Locks.LogicLocker)
                    {
                        _hitboxes.Clear();
                        _hurtboxes.Clear();
                    }
                }
                _active = value;
            }
        }

        private void CalculateHitboxes_CalculateHitboxCalled(long val1, long val2, long val3, int val4)
        {
            ReadBoxes(_hitboxes, val1);
        }

        private void CalculateHurtboxes_CalculateHurtboxCalled(long val1, long val2, long val3, int val4)
        {
            ReadBoxes(_hurtboxes, val1);
        }

        /// <summary>
        /// Copies the list at the address, replacing the copy taken from it before.
        /// </summary>
        private static void ReadBoxes(Dictionary<long, List<KeyValuePair<Box, int>>> lists, long address)
        {
            var boxes = new List<KeyValuePair<Box, int>>();
            var count = Memory.ReadIntFromMemory(address);
            for (var i = 0; i < count; i++)
            {
                var entry = address + 4 + i * EntrySize;
                var x = Memory.ReadFloatFromMemory(entry);
                var y = Memory.ReadFloatFromMemory(entry + 4);
                var width = Memory.ReadFloatFromMemory(entry + 8);
                var height = Memory.ReadFloatFromMemory(entry + 12);
                // A is the lower left corner, B the upper left, C the upper right, D the lower
                // right, as DrawBoxWithPattern walks them.
                var box = new Box
                {
                    A = new Vector3(0, y, x),
                    B = new Vector3(0, y + height, x),
                    C = new Vector3(0, y + height, x + width),
                    D = new Vector3(0, y, x + width)
                };
                boxes.Add(new KeyValuePair<Box, int>(box, Memory.ReadIntFromMemory(entry + 16)));
            }

            lock (Locks.LogicLocker)
            {
                lists[address] = boxes;
            }
        }

        private void Present_PresentCalled(Device device, InputLayout layout, Viewport viewPort, Buffer constantBuffer, Matrix worldViewProjection)
        {
            lock (Locks.LogicLocker)
            {
                foreach (var boxes in _hurtboxes.Values)
                {
                    foreach (var box in boxes)
                    {
                        DrawBox(device, layout, box.Key, HurtBoxColor(box.Value));
                    }
                }
                foreach (var boxes in _hitboxes.Values)
                {
                    foreach (var box in boxes)
                    {
                        if (box.Value == HazardKind)
                            Drawing.DrawBoxWithPattern(box.Key, (Color4)Drawing.HazardFillingColor, (Color4)Drawing.HazardLineColor, HazardLineDistance, device, layout);
                        else
                            DrawBox(device, layout, box.Key, HitBoxColor(box.Value));
                    }
                }
            }
        }

        /// <summary>
        /// A filled box with an opaque outline of the same colour.
        /// </summary>
        private static void DrawBox(Device device, InputLayout layout, Box box, Color color)
        {
            Drawing.DrawBoxFilled(device, layout, box, (Color4)color);
            Drawing.DrawBox(device, layout, box, (Color4)Color.FromArgb(255, color));
        }

        /// <summary>
        /// In the order of HitBoxColorSettings: Strike, Projectile, Grab, Unk1, Proximity, Hazard.
        /// </summary>
        private static Color HitBoxColor(int kind)
        {
            switch (kind)
            {
                case 0: return Drawing.StrikeHitBoxColor;
                case 1: return Drawing.ProjectileHitBoxColor;
                case 2: return Drawing.ThrowHitBoxColor;
                case 4: return Drawing.ProximityBoxColor;
                case HazardKind: return Drawing.HazardFillingColor;
                default: return Drawing.UnknownColor;
            }
        }

        /// <summary>
        /// In the order of HurtBoxColorSettings: ProjInvulnerable, HitInvulnerable, Hurt, Grab,
        /// Unk3, Unk4, Unk5.
        /// </summary>
        private static Color HurtBoxColor(int kind)
        {
            switch (kind)
            {
                case 0: return Drawing.ProjectileInvulnerableColor;
                case 1: return Drawing.StrikeInvulnerableColor;
                case 2: return Drawing.HurtBoxColor;
                case 3: return Drawing.ThrowHurtBoxColor;
                case 4: return Drawing.PhysicsBoxColor;
                case 5: return Drawing.ArmoredColor;
                default: return Drawing.UnknownColor;
            }
        }
    }
}
