/*
 * Drives the injected game through the shared fixture: each test switches one feature on through
 * the host's settings, plays frames until the change reaches the game, and checks the draw, text,
 * speech or camera lines the game printed. Every test in the "Injected" collection shares one game
 * and host, so each test turns its feature off again, mostly in a finally block, to leave the next
 * test with nothing active. Output is read in slices, because each play call returns only what was
 * printed since the previous call ended.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ObriVia.Common.Marshals;
using ObriVia.Common.Messages;
using ObriVia.Common.Utilities;
using SlimDX;
using Xunit;

namespace ObriVia.Tests
{
    /// <summary>
    /// The features, turned on and off from the host as a user does, seen in what the game prints.
    /// </summary>
    [Collection("Injected")]
    public class InjectedFeatureTests
    {
        /// <summary>
        /// Fixture that xunit hands to every test in the collection; its Host exposes the settings
        /// the tests flip.
        /// </summary>
        private readonly InjectedGame _game;

        public InjectedFeatureTests(InjectedGame game)
        {
            _game = game;
        }

        /// <summary>
        /// Formats a colour as # and eight hex digits of its ARGB value, alpha first, as colours
        /// appear in printed draw lines; opaque red gives #FFFF0000.
        /// </summary>
        private static string Hex(Color color) => $"#{color.ToArgb():X8}";

        /// <summary>
        /// Keeps the output from the last line starting "frame " onwards, so assertions see only
        /// the newest frame and not frames drawn before a setting took effect. If no such line
        /// exists, LastIndexOf gives -1 and Substring throws.
        /// </summary>
        private static string LastFrame(string output) => output.Substring(output.LastIndexOf("\nframe ", StringComparison.Ordinal));

        [Fact]
        public void BoxViewer_DrawsEachPlayersBoxesInTheHostsColours()
        {
            // The colour settings are read from the host, so the expected strings follow whatever
            // colours it currently holds.
            var hit = _game.Host.BoxViewerSettings.HitBoxColorSettings;
            var hurt = _game.Host.BoxViewerSettings.HurtBoxColorSettings;
            _game.Host.BoxViewerSettings.Active = true;
            try
            {
                // Playing past the step lets the activation reach the game, and checking only the
                // last frame means all boxes must appear in the same frame.
                var frame = LastFrame(_game.PlayPastStep());

                Assert.Contains($"draw TriangleList {Hex(hurt.Hurt)} (0.00, 0.00, -1.45) (0.00, 1.60, -1.45) (0.00, 1.60, -0.95)", frame);
                // The outline uses the hurt colour with its alpha replaced by 255, so a
                // translucent fill still gets an opaque edge.
                Assert.Contains($"draw LineStrip {Hex(Color.FromArgb(255, hurt.Hurt))} (0.00, 0.00, -1.45) (0.00, 1.60, -1.45)", frame);
                Assert.Contains($"draw TriangleList {Hex(hit.Strike)} (0.00, 1.10, -0.65) (0.00, 1.30, -0.65) (0.00, 1.30, 0.05)", frame);
                Assert.Contains($"draw TriangleList {Hex(hurt.ProjInvulnerable)} (0.00, 0.00, 0.95) (0.00, 1.60, 0.95) (0.00, 1.60, 1.45)", frame);
                // The hazard box is filled and hatched in the hazard colour.
                Assert.Contains($"draw TriangleList {Hex(hit.Hazard)} (0.00, 0.00, 0.50) (0.00, 0.20, 0.50) (0.00, 0.20, 0.80)", frame);
                // Only the colour of the hatch lines is checked, not their coordinates.
                Assert.Contains($"draw LineList {Hex(hit.Hazard)}", frame);
            }
            finally
            {
                _game.Host.BoxViewerSettings.Active = false;
            }
        }

        [Fact]
        public void ToggleFromTheHost_FlipsTheBoxViewer()
        {
            // Computed once so the same string serves both the presence and the absence check.
            var hurtColor = Hex(_game.Host.BoxViewerSettings.HurtBoxColorSettings.Hurt);
            _game.Host.BoxViewerSettings.Active = true;
            Assert.Contains($"draw TriangleList {hurtColor}", LastFrame(_game.PlayPastStep()));

            // Toggling must both change the host setting and stop the game drawing hurt boxes by
            // the next step.
            _game.Host.ToggleHitboxViewer();

            Assert.False(_game.Host.BoxViewerSettings.Active);
            Assert.DoesNotContain($"draw TriangleList {hurtColor}", LastFrame(_game.PlayPastStep()));
            // A second toggle shows the call flips the setting back rather than only switching it
            // off.
            _game.Host.ToggleHitboxViewer();
            Assert.True(_game.Host.BoxViewerSettings.Active);
            _game.Host.BoxViewerSettings.Active = false;
        }

        [Fact]
        public void OnScreenDisplay_DrawsRecoveryAdvantagePositionsAndDistance()
        {
            _game.Host.OnScreenDisplaySettings.Active = true;
            try
            {
                // The first play lets the setting take effect and drops earlier output; PlayUntil
                // then stops once player 2's timer text appears.
                _game.PlayPastStep();
                var output = _game.PlayUntil("text \"5\" at (731,201)");

                // Timers 3 and 5: the recovery values, and player 1's advantage of 2.
                Assert.Contains("text \"3\" at (518,201) size 30", output);
                Assert.Contains("text \"5\" at (731,201) size 30", output);
                Assert.Contains($"text \"2\" at (615,201) size 50 HorizontalCenter {Hex(Drawing.HurtBoxColor)}", output);
                Assert.Contains("text \"(-1.20,0.00)\" at (520,100) size 25", output);
                Assert.Contains("text \"(1.20,0.00)\" at (734,100) size 25", output);
                Assert.Contains("text \"Dist: 2.40\"", output);
                // The distance arrow runs along z, centred, and stops 0.10 short of each player:
                // players at ±1.20 give ends at ±1.10, with thickness from -0.05 to 0.05 in y.
                Assert.Contains($"draw TriangleList {Hex(Drawing.HurtBoxColor)} (0.00, -0.05, -1.10) (0.00, 0.05, -1.10) (0.00, 0.05, 1.10)", output);
            }
            finally
            {
                _game.Host.OnScreenDisplaySettings.Active = false;
            }
        }

        [Fact]
        public void OnScreenDisplay_ColoursTheAdvantageAndTheArrowByTheirValues()
        {
            _game.Host.OnScreenDisplaySettings.Active = true;
            try
            {
                _game.PlayPastStep();
                // Each PlayUntil returns only new output, so the three results are joined to keep
                // the frames at distance 0.50, at 1.50 and at advantage -3.
                var output = _game.PlayUntil("Dist: 0.50") + _game.PlayUntil("Dist: 1.50") + _game.PlayUntil("text \"-3\" at (615,201)");

                // A negative advantage is drawn in the strike colour, where the positive 2 above
                // used the hurt colour.
                Assert.Contains($"text \"-3\" at (615,201) size 50 HorizontalCenter {Hex(Drawing.StrikeHitBoxColor)}", output);
                // Under 1 apart the strike colour, from 1 to 2 the proximity colour.
                Assert.Contains($"draw TriangleList {Hex(Drawing.StrikeHitBoxColor)} (0.00, -0.05, -0.15) (0.00, 0.05, -0.15) (0.00, 0.05, 0.15)", output);
                // Same 0.10 inset: a distance of 1.50 gives half-length 0.75 - 0.10 = 0.65, and
                // 0.50 gives 0.15.
                Assert.Contains($"draw TriangleList {Hex(Drawing.ProximityBoxColor)} (0.00, -0.05, -0.65) (0.00, 0.05, -0.65) (0.00, 0.05, 0.65)", output);
            }
            finally
            {
                _game.Host.OnScreenDisplaySettings.Active = false;
            }
        }

        [Fact]
        public void TechToSpeech_SpeaksTheAdvantageAtTheEndOfEachExchange()
        {
            _game.Host.TechToSpeechSettings.Active = true;
            try
            {
                _game.PlayPastStep();

                // Waiting for "2" and then for "-3" checks both the values and the order in which
                // they are spoken.
                Assert.Contains("spoken \"2\"", _game.PlayUntil("spoken \"2\""));
                Assert.Contains("spoken \"-3\"", _game.PlayUntil("spoken \"-3\""));
            }
            finally
            {
                _game.Host.TechToSpeechSettings.Active = false;
            }
        }

        [Fact]
        public void Director_SpeaksTheMessageAndMovesTheCameraThroughTheInstructions()
        {
            _game.Host.DirectorSettings.Active = true;
            try
            {
                _game.PlayPastStep();
                _game.Host.Test(new TestMessage("Round one", new List<CameraInstruction>
                {
                    new CameraInstruction(new Vector3(0, 1, 0), new Vector3(0, 1, 4), 10, -90, 0, 40, 2),
                    new CameraInstruction(new Vector3(1, 1, 0), new Vector3(1, 1, 3), 20, -60, 2, 40, 2),
                    new CameraInstruction(new Vector3(2, 1, 0), new Vector3(2, 1, 2), 30, -30, 4, 20, 2)
                }));
                // Waits until camera control is reported on, then adds output up to the next frame
                // line.
                var output = _game.PlayUntil("Game Camera Control is enabled : True");
                output += _game.PlayUntil("\nframe ");

                Assert.Contains("spoken \"Round one\"", output);
                // Every value here is halfway between the first two instructions: target x 0.50
                // between 0 and 1, zoom 40, pitch 15 between 10 and 20, yaw -75 between -90 and
                // -60, roll 1.
                var first = output.IndexOf("camera target (0.50, 1.00, 0.00) position (0.50, 1.00, 3.50) zoom 40.00 pitch 15.00 yaw -75.00 roll 1.00", StringComparison.Ordinal);
                var middle = output.IndexOf("camera target (1.50, 1.00, 0.00) position (1.50, 1.00, 2.50) zoom 30.00 pitch 25.00 yaw -45.00 roll 3.00", StringComparison.Ordinal);
                var last = output.IndexOf("camera target (2.00, 1.00, 0.00) position (2.00, 1.00, 2.00) zoom 20.00 pitch 30.00 yaw -30.00 roll 4.00", StringComparison.Ordinal);
                // first >= 0 with strictly rising indices means all three lines were found in this
                // order; the full output is the failure message.
                Assert.True(first >= 0 && first < middle && middle < last, output);
                // The game's own camera comes back after the last instruction.
                Assert.Contains(", 1.00, 4.00) zoom 60.00", LastFrame(output));
            }
            finally
            {
                _game.Host.DirectorSettings.Active = false;
            }
        }

        [Fact]
        public void Director_FewerThanThreeInstructions_AreLoggedAndNotHandedOn()
        {
            _game.Host.DirectorSettings.Active = true;
            try
            {
                _game.PlayPastStep();
                _game.Host.Test(new TestMessage("Too few", new List<CameraInstruction>
                {
                    new CameraInstruction(new Vector3(0, 1, 0), new Vector3(0, 1, 4), null, null, null, 60, 2),
                    new CameraInstruction(new Vector3(1, 1, 0), new Vector3(1, 1, 3), null, null, null, 60, 2)
                }));
                // One step is enough for the injected side to receive the message and log its
                // handling.
                var output = _game.PlayPastStep();

                Assert.Contains("EXC Manager.cs_TestCalledProxyHandler", output);
                Assert.Contains("ArgumentOutOfRangeException", output);
                // Camera control is never reported as switched, because the message fails before
                // it is handed on.
                Assert.DoesNotContain("Game Camera Control is enabled : False", output);
            }
            finally
            {
                _game.Host.DirectorSettings.Active = false;
            }
        }
    }
}
