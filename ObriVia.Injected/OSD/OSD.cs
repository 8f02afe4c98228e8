/*
 * Draws the frame-data overlay. The hook handlers copy each player's reported values into fields,
 * and the Present handler draws from those fields on every frame. Three numbers are placed across
 * the upper part of the screen. A bar spans the horizontal gap between the players, and its colour
 * is chosen from their distance.
 */
namespace ObriVia.Injected.OSD
{
  using BoxViewer;
  using static Shared.Communication;
  using Hooks;
  using Utilities;
  using SlimDX;
  using SlimDX.Direct3D11;
  using System;
  using System.Drawing;

  class OSD
  {
    /// <summary>
    /// Set from the frame advantage hook and drawn unchanged.
    /// </summary>
    int _p1IASA;
    int _p2IASA;
    int _p1Advantage;
    int _p2Advantage;
    float _p1PosX;
    float _p2PosX;
    float _p1PosY;
    float _p2PosY;
    int _p1Side;
    int _p2Side;

    bool _active;

    public bool Active
    {
      get => _active;
      // Adds all four handlers together only on a false-to-true change and removes them together
      // only on true-to-false, so repeated sets never subscribe twice.
      set
      {
        if (!_active && value)
        {
          Interface.WriteConsole("Activating OSD");
          Hooks.Present.PresentCalled += Present_PresentCalled;
          Hooks.FrameAdvantage.FrameAdvantageCalled += FrameAdvantage_FrameAdvantageCalled;
          Hooks.PlayerPosition.PlayerPositionCalled += PlayerPosition_PlayerPositionCalled;
          Hooks.Charge.ChargeCalled += Charge_ChargeCalled;
        }

        if (_active && !value)
        {
          Interface.WriteConsole("Deactivating OSD");
          Hooks.Present.PresentCalled -= Present_PresentCalled;
          Hooks.FrameAdvantage.FrameAdvantageCalled -= FrameAdvantage_FrameAdvantageCalled;
          Hooks.PlayerPosition.PlayerPositionCalled -= PlayerPosition_PlayerPositionCalled;
          Hooks.Charge.ChargeCalled -= Charge_ChargeCalled;
        }

        _active = value;
      }
    }

    private void Charge_ChargeCalled(ChargeEventArgs chargeEventArgs)
    {
    }

    private void PlayerPosition_PlayerPositionCalled(PlayerPositionEventArgs e)
    {
      _p1PosX = e.P1PosX;
      _p2PosX = e.P2PosX;
      _p1PosY = e.P1PosY;
      _p2PosY = e.P2PosY;
      _p1Side = e.P1Side;
      _p2Side = e.P2Side;
    }

    /// <summary>
    /// val1 is not stored.
    /// </summary>
    private void FrameAdvantage_FrameAdvantageCalled(long val1, int p1Val, int p2Val, int p1Advantage, int p2Advantage)
    {
      _p1IASA = p1Val;
      _p2IASA = p2Val;
      _p1Advantage = p1Advantage;
      _p2Advantage = p2Advantage;
    }

    /// <summary>
    /// The advantage number uses StrikeHitBoxColor when _p1Advantage is negative and HurtBoxColor
    /// at zero or above.
    /// </summary>
    private void Present_PresentCalled(Device device, InputLayout layout, Viewport viewPort, SlimDX.Direct3D11.Buffer constantBuffer, Matrix worldViewProjection)
    {
      // Draw frame advantage data
      var advantageTextColor = _p1Advantage < 0 ? Drawing.StrikeHitBoxColor : Drawing.HurtBoxColor;
      var fontSize = 30;
      var advantageFontSize = 50;
      // X positions are five, six and seven twelfths of the width: at 1920 wide, P1's value sits
      // at 800, the advantage at 960 and P2's value at 1120, all at one fifth of the height.
      Drawing.DrawText(_p1IASA.ToString(), new Vector2(viewPort.Width / 12f * 5, viewPort.Height / 5), Drawing.TextColor, fontSize, device); 
      Drawing.DrawText(_p2IASA.ToString(), new Vector2(viewPort.Width / 12f * 7, viewPort.Height / 5), Drawing.TextColor, fontSize, device);
      Drawing.DrawText(_p1Advantage.ToString(), new Vector2(viewPort.Width / 12f * 6, viewPort.Height / 5), advantageTextColor, advantageFontSize, device); 

      // Distance bar
      Box frame = new Box{
        A = new Vector3(0, Math.Min(_p1PosY, _p2PosY) - 0.1f, Math.Min(_p1PosX, _p2PosX) + 0.1f),
        B = new Vector3(0, Math.Min(_p1PosY, _p2PosY), Math.Min(_p1PosX, _p2PosX) + 0.1f),
        C = new Vector3(0, Math.Min(_p1PosY, _p2PosY), Math.Max(_p1PosX, _p2PosX) - 0.1f),
        D = new Vector3(0, Math.Min(_p1PosY, _p2PosY) - 0.1f, Math.Max(_p1PosX, _p2PosX) - 0.1f),
      };

      // The gap is the absolute X difference. The bar above runs 0.1 down in Y from the lower
      // player's Y, and in Z from the smaller X plus 0.1 to the larger X minus 0.1, so game X is
      // drawn along Z.
      float separationDistance = Math.Max(_p1PosX, _p2PosX) - Math.Min(_p1PosX, _p2PosX);
      Color distanceColor = Drawing.ProximityBoxColor;
      // Below 1 uses StrikeHitBoxColor, above 2 uses HurtBoxColor, and 1 to 2 inclusive keeps
      // ProximityBoxColor, so a gap of 1.5 stays ProximityBoxColor.
      if (separationDistance < 1)
      {
        distanceColor = Drawing.StrikeHitBoxColor;
      }
      if (separationDistance > 2)
      {
        distanceColor = Drawing.HurtBoxColor;
      }


      Drawing.DrawBoxFilled(device, layout, frame, distanceColor);
      // The label is anchored 40% of the way from B to D; "##.00" always shows two decimals, so
      // 1.5 prints as 1.50 and 0.25 as .25.
      Drawing.DrawTextInGameSpace("Dist: " + separationDistance.ToString("##.00"), Vector3.Lerp(frame.B, frame.D, 0.4f), Drawing.TextColor, worldViewProjection, viewPort, 16, device);

      // Lines
      var leftLine = frame.A;
      // End markers start from the bar's A and D, shift in Y and push Z 0.1 further away from the
      // other end.
      leftLine.Y -= 0.05f;

      var topLine = frame.A;
      topLine.Y += 0.15f;

      var leftLine1 = frame.A;
      leftLine1.Y += 0.05f;
      leftLine1.Z = leftLine1.Z < frame.D.Z ? leftLine1.Z - 0.1f : leftLine1.Z + 0.1f;

      var rightLine = frame.D;
      rightLine.Y -= 0.05f;

      var bottomLine = frame.D;
      bottomLine.Y += 0.15f;

      var rightLine1 = frame.D;
      rightLine1.Y += 0.05f;
      rightLine1.Z = rightLine1.Z < frame.A.Z ? rightLine1.Z - 0.1f : rightLine1.Z + 0.1f;

      // C and D are the same point, so DrawBoxFilled's second triangle has no area and each marker
      // shows as a single triangle.
      Drawing.DrawBoxFilled(device, layout, new Box { A = leftLine, B = topLine, C = leftLine1, D = leftLine1 }, distanceColor);
      Drawing.DrawBoxFilled(device, layout, new Box { A = rightLine, B = bottomLine, C = rightLine1, D = rightLine1 }, distanceColor);
    }
  }
}
