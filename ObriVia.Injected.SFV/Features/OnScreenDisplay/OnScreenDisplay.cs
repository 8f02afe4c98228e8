/*
 * Draws a per-frame overlay from game state collected by hook callbacks. The frame-advantage,
 * frame-counter and player-position handlers each store their latest values in fields. The Present
 * handler reads those fields to draw text and a distance arrow over the frame. Nothing is drawn
 * until Active is set true, which subscribes all four handlers; setting it false unsubscribes
 * them. The fields are written and read without locking, so each frame shows whatever values were
 * stored last. A player's X position becomes the Z axis of a game-space vector, and Y stays Y.
 */
using ObriVia.Injected.SFV.Hooks;
using ObriVia.Injected.SFV.Shared;
using SlimDX;
using SlimDX.Direct3D11;
using System;
using System.Drawing;
using Utilities = ObriVia.Common.Utilities;

namespace ObriVia.Injected.SFV.Features.OnScreenDisplay
{
    class OnScreenDisplay
    {
        /// <summary>
        /// Latest per-player recovery values from the frame-advantage hook, drawn under each
        /// player; the _prev fields hold the values from the report before.
        /// </summary>
        int _p1IASA;
        int _p2IASA;
        int _prevP1IASA;
        int _prevP2IASA;
        int _p1Advantage;

        float _p1PosX;
        float _p2PosX;
        float _p1PosY;
        float _p2PosY;

        long _frameCounter;

        bool _active;
        /// <summary>
        /// Subscribes only on a false-to-true change and unsubscribes only on true-to-false, so
        /// setting the same value twice never adds or removes a handler twice.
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
                    Communication.WriteLine("Activating On Screen Display");
                    PresentHandler.PresentCalled += Present_PresentCalled;
                    FrameAdvantageHandler.FrameAdvantageCalled += FrameAdvantage_FrameAdvantageCalled;
                    FrameCounterHandler.FrameCounterCalled += FrameCounter_FrameCounterCalled;
                    PlayerPositionHandler.PlayerPositionCalled += PlayerPosition_PlayerPositionCalled;
                }
                if (_active && !value)
                {
                    Communication.WriteLine("Deactivating On Screen Display");
                    PresentHandler.PresentCalled -= Present_PresentCalled;
                    FrameAdvantageHandler.FrameAdvantageCalled -= FrameAdvantage_FrameAdvantageCalled;
                    FrameCounterHandler.FrameCounterCalled -= FrameCounter_FrameCounterCalled;
                    PlayerPositionHandler.PlayerPositionCalled -= PlayerPosition_PlayerPositionCalled;
                }
                _active = value;
            }
        }

        /// <summary>
        /// Counts frame-counter events and wraps. When the count reaches 60001 it is reset to 0 and
        /// then incremented, so the shown count cycles from 1 to 60001.
        /// </summary>
        private void FrameCounter_FrameCounterCalled(FrameCounterEventArgs e)
        {
            if (_frameCounter > 60000)
                _frameCounter = 0;
            _frameCounter++;
        }

        /// <summary>
        /// Copies both players' positions for the next Present to draw.
        /// </summary>
        private void PlayerPosition_PlayerPositionCalled(PlayerPositionEventArgs e)
        {
            _p1PosX = e.P1PosX;
            _p2PosX = e.P2PosX;
            _p1PosY = e.P1PosY;
            _p2PosY = e.P2PosY;
        }

        /// <summary>
        /// Only P1's advantage is kept; it is drawn as the single advantage figure. The current
        /// recovery values are shifted into the _prev fields before being overwritten, which keeps
        /// one report of history.
        /// </summary>
        private void FrameAdvantage_FrameAdvantageCalled(long address, int p1Val, int p2Val, int p1Advantage, int p2Advantage)
        {
            _p1Advantage = p1Advantage;
            _prevP1IASA = _p1IASA;
            _p1IASA = p1Val;
            _prevP2IASA = _p2IASA;
            _p2IASA = p2Val;
        }

        private void Present_PresentCalled(SlimDX.Direct3D11.Device device, SlimDX.Direct3D11.InputLayout layout, SlimDX.Direct3D11.Viewport viewPort, SlimDX.Direct3D11.Buffer constantBuffer,
           SlimDX.Matrix worldViewProjection)
        {
            // Negative P1 advantage is drawn in the strike-hitbox color; zero or positive
            // advantage uses the hurtbox color.
            Color advantageTextColor = _p1Advantage < 0 ? Utilities.Drawing.StrikeHitBoxColor : Utilities.Drawing.HurtBoxColor;
            int baseFontSize = 30;
            int distanceFontSize = 25;
            int advantageFontSize = 50;

            // Text is placed in twelfths of the viewport width and hundredths of its height. On a
            // 1920x1080 viewport, units is 10.8. P1's recovery lands at (800, 302.4), the
            // advantage at (960, 302.4) and P2's recovery at (1120, 302.4). The frame counter sits
            // at (960, 21.6) and the positions at y 151.2.
            float units = viewPort.Height / 100.0f;
            Utilities.Drawing.DrawText(_p1IASA.ToString(), new Vector2((viewPort.Width / 12.0f) * 5, units * 28), Utilities.Drawing.TextColor, baseFontSize, device);
            Utilities.Drawing.DrawText(_p2IASA.ToString(), new Vector2((viewPort.Width / 12.0f) * 7, units * 28), Utilities.Drawing.TextColor, baseFontSize, device);
            Utilities.Drawing.DrawText(_p1Advantage.ToString(), new Vector2((viewPort.Width / 12.0f) * 6, units * 28), advantageTextColor, advantageFontSize, device);
            Utilities.Drawing.DrawText(_frameCounter.ToString(), new Vector2((viewPort.Width / 12.0f) * 6, units * 2), Utilities.Drawing.TextColor, baseFontSize, device);
            Utilities.Drawing.DrawText(string.Format("({0:#0.00},{1:#0.00})", _p1PosX, _p1PosY), new Vector2((viewPort.Width / 12.0f) * 5, units * 14), Utilities.Drawing.TextColor, distanceFontSize, device);
            Utilities.Drawing.DrawText(string.Format("({0:#0.00},{1:#0.00})", _p2PosX, _p2PosY), new Vector2((viewPort.Width / 12.0f) * 7, units * 14), Utilities.Drawing.TextColor, distanceFontSize, device);

            // Both arrow ends sit at the lower of the two Y positions, with the smaller X on the
            // left, so the arrow always runs left to right whichever side each player is on.
            Vector3 p1 = new Vector3(0, Math.Min(_p1PosY, _p2PosY), Math.Min(_p1PosX, _p2PosX));
            Vector3 p2 = new Vector3(0, Math.Min(_p1PosY, _p2PosY), Math.Max(_p1PosX, _p2PosX));
            // This is the absolute X gap between the players; Y plays no part in it.
            float distance = Math.Max(_p1PosX, _p2PosX) - Math.Min(_p1PosX, _p2PosX);

            // A gap under 1 uses the strike color and a gap over 2 uses the hurtbox color. From 1
            // to 2 inclusive the proximity color stays; for example, a gap of 1.5 keeps it.
            Color proximityBoxColor = Utilities.Drawing.ProximityBoxColor;
            if (distance < 1)
                proximityBoxColor = Utilities.Drawing.StrikeHitBoxColor;
            if (distance > 2)
                proximityBoxColor = Utilities.Drawing.HurtBoxColor;

            // p1 and p2 were built with the same Y, so the difference is zero and cameraY equals
            // that shared lower Y.
            var cameraY = Math.Min(p1.Y, p2.Y) + Math.Abs(p1.Y - p2.Y);
            DrawHorizontalArrow(device, layout, p1.Z, p2.Z, cameraY, proximityBoxColor);
            // The label is anchored 40% of the way from the left end to the right end and
            // projected to the screen through worldViewProjection.
            Utilities.Drawing.DrawTextInGameSpace("Dist: " + distance.ToString("#0.00"), Vector3.Lerp(p1, p2, 0.4f), Utilities.Drawing.TextColor, worldViewProjection, viewPort, 16, device);
        }

        /// <summary>
        /// Builds a double-headed arrow in the game's Y/Z plane from three filled quads. The first
        /// is a 0.1-high bar inset by 0.1 from each end. A head at each end fills that 0.1 gap. In
        /// each head, A is the midpoint of B and D, so the quad collapses into a triangle whose tip
        /// C lies exactly on the given X. If the two points are less than 0.2 apart, the bar's
        /// inset ends pass each other.
        /// </summary>
        private void DrawHorizontalArrow(Device device, InputLayout layout, float pointXLeft, float pointXRight, float pointY, Color color)
        {
            Common.BoxViewer.Box line = new Common.BoxViewer.Box();
            line.A = new Vector3(0, pointY - 0.05f, pointXLeft + 0.1f);
            line.B = new Vector3(0, pointY + 0.05f, pointXLeft + 0.1f);
            line.C = new Vector3(0, pointY + 0.05f, pointXRight - 0.1f);
            line.D = new Vector3(0, pointY - 0.05f, pointXRight - 0.1f);

            Common.BoxViewer.Box triangleLeft = new Common.BoxViewer.Box();
            triangleLeft.A = new Vector3(0, pointY, pointXLeft + 0.1f);
            triangleLeft.B = new Vector3(0, pointY + 0.1f, pointXLeft + 0.1f);
            triangleLeft.C = new Vector3(0, pointY, pointXLeft);
            triangleLeft.D = new Vector3(0, pointY - 0.1f, pointXLeft + 0.1f);

            Common.BoxViewer.Box triangleRight = new Common.BoxViewer.Box();
            triangleRight.A = new Vector3(0, pointY, pointXRight - 0.1f);
            triangleRight.B = new Vector3(0, pointY + 0.1f, pointXRight - 0.1f);
            triangleRight.C = new Vector3(0, pointY, pointXRight);
            triangleRight.D = new Vector3(0, pointY - 0.1f, pointXRight - 0.1f);

            Utilities.Drawing.DrawBoxFilled(device, layout, line, (Color4)color);
            Utilities.Drawing.DrawBoxFilled(device, layout, triangleLeft, (Color4)color);
            Utilities.Drawing.DrawBoxFilled(device, layout, triangleRight, (Color4)color);
        }

        /// <summary>
        /// Vertical counterpart of DrawHorizontalArrow with the axes swapped. A 0.1-wide bar runs
        /// from pointYTop+0.1 to pointYBottom-0.1, and a triangular head at each end has its tip at
        /// the given Y. The heads point outward when pointYTop is the smaller value.
        /// </summary>
        public void DrawVerticalArrow(Device device, InputLayout layout, float pointYTop, float pointYBottom, float pointX, Color color)
        {
            Common.BoxViewer.Box line = new Common.BoxViewer.Box();
            line.A = new Vector3(0, pointYTop + 0.1f, pointX - 0.05f);
            line.B = new Vector3(0, pointYTop + 0.1f, pointX + 0.05f);
            line.C = new Vector3(0, pointYBottom - 0.1f, pointX + 0.05f);
            line.D = new Vector3(0, pointYBottom - 0.1f, pointX - 0.05f);

            Common.BoxViewer.Box triangleTop = new Common.BoxViewer.Box();
            triangleTop.A = new Vector3(0, pointYTop + 0.1f, pointX);
            triangleTop.B = new Vector3(0, pointYTop + 0.1f, pointX + 0.1f);
            triangleTop.C = new Vector3(0, pointYTop, pointX);
            triangleTop.D = new Vector3(0, pointYTop + 0.1f, pointX - 0.1f);

            Common.BoxViewer.Box triangleBottom = new Common.BoxViewer.Box();
            triangleBottom.A = new Vector3(0, pointYBottom - 0.1f, pointX);
            triangleBottom.B = new Vector3(0, pointYBottom - 0.1f, pointX + 0.1f);
            triangleBottom.C = new Vector3(0, pointYBottom, pointX);
            triangleBottom.D = new Vector3(0, pointYBottom - 0.1f, pointX - 0.1f);

            Utilities.Drawing.DrawBoxFilled(device, layout, line, (Color4)color);
            Utilities.Drawing.DrawBoxFilled(device, layout, triangleTop, (Color4)color);
            Utilities.Drawing.DrawBoxFilled(device, layout, triangleBottom, (Color4)color);
        }
    }
}
