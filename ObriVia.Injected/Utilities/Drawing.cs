/*
 * Renders overlay shapes and text through Direct3D 11. Each shape helper writes its vertices into
 * a DataStream as a float4 position followed by a Color4, which is 32 bytes per vertex. It then
 * copies them into a temporary vertex buffer and issues one draw on the device's immediate
 * context, using the caller's input layout. Text goes through a SpriteRenderer created on first
 * use and a cache of TextBlockRenderer objects keyed by font size, so the device given to the
 * first DrawText call must stay valid for later calls. The colour fields are shared defaults that
 * the overlay reads when it picks what to draw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ObriVia.Injected.Utilities
{
  using BoxViewer;
  using Shared;
  using SlimDX;
  using SlimDX.Direct3D11;
  using SpriteTextRenderer;
  using SpriteTextRenderer.SlimDX;
  using SlimDX.DirectWrite;

  public static class Drawing
  {
    /// <summary>
    /// Created on the first DrawText call and reused afterwards; every cached TextBlockRenderer is
    /// bound to this one instance.
    /// </summary>
    public static SpriteRenderer Sprite;
    /// <summary>
    /// Keyed by the exact float font size, so 30 and 30.5 get separate renderers; entries are never
    /// removed.
    /// </summary>
    private static readonly Dictionary<float, TextBlockRenderer> TextBlockRendererDictionary = new Dictionary<float, TextBlockRenderer>();

    /// <summary>
    /// Colours are ARGB with alpha first, so 170 here gives text about two-thirds opacity.
    /// </summary>
    public static Color TextColor = Color.FromArgb(170, 255, 255, 255);
    public static Color HurtBoxColor = Color.FromArgb(192, 50, 205, 50);
    public static Color ThrowHitBoxColor = Color.FromArgb(192, 50, 50, 205);
    public static Color ThrowHurtBoxColor = Color.FromArgb(192, 50, 50, 205);
    public static Color StrikeHitBoxColor = Color.FromArgb(128, 255, 0, 0);
    public static Color ProjectileHitBoxColor = Color.FromArgb(128, 255, 129, 0);
    public static Color ProjectileInvulnerableColor = Color.FromArgb(192, 255, 0, 0);
    public static Color StrikeInvulnerableColor = Color.FromArgb(192, 255, 255, 255);
    public static Color PhysicsBoxColor = Color.FromArgb(50, 255, 255, 0);
    public static Color ArmoredColor = Color.FromArgb(192, 128, 0, 128);
    public static Color ProximityBoxColor = Color.FromArgb(50, 255, 255, 0);
    public static Color HazardFillingColor = Color.FromArgb(30, 255, 56, 248);
    /// <summary>
    /// Uses the three-argument FromArgb, so unlike the others this colour is fully opaque.
    /// </summary>
    public static Color HazardLineColor = Color.FromArgb(250, 0, 255);

    public static void UpdateColors(
     Color? armoredColor = null,
     Color? hazardFillingColor = null,
     Color? hazardLineColor = null,
     Color? hurtBoxColor = null,

     Color? physicsBoxColor = null,
     Color? projectileHitBoxColor = null,
     Color? projectileInvulnerableColor = null,
     Color? proximityBoxColor = null,
     Color? strikeHitBoxColor = null,
     Color? strikeInvulnerableColor = null,
     Color? textColor = null,
     Color? throwHitBoxColor = null,
     Color? throwHurtBoxColor = null)
    {
    }

    /// <summary>
    /// Multiplies by pi/180, so 180 degrees gives about 3.1416.
    /// </summary>
    public static float DegreesToRadians(float degrees)
    { return (float)(Math.PI / 180) * degrees; }

    /// <summary>
    /// W is set to 1 so the position is a point, matching the float4 position that each vertex
    /// carries.
    /// </summary>
    public static Vector4 Vector3ToVector4(Vector3 inValue)
    { return new Vector4(inValue.X, inValue.Y, inValue.Z, 1); }

    /// <summary>
    /// Draws an outline by writing five vertices, A, B, C, D and A again, as a line strip;
    /// repeating A closes the loop, and without it the last edge would be missing.
    /// </summary>
    public static void DrawBox(Device device, InputLayout layout, Box box, Color4 color)
    {
      var context = device.ImmediateContext;
      // 32 bytes per vertex (16 for the float4 position plus 16 for the Color4), times five
      // vertices.
      using var vertices = new DataStream(32 * 5, true, true);
      vertices.Write(Vector3ToVector4(box.A));
      vertices.Write(color);
      vertices.Write(Vector3ToVector4(box.B));
      vertices.Write(color);
      vertices.Write(Vector3ToVector4(box.C));
      vertices.Write(color);
      vertices.Write(Vector3ToVector4(box.D));
      vertices.Write(color);
      vertices.Write(Vector3ToVector4(box.A));
      vertices.Write(color);
      // Rewinds the stream so the buffer constructor reads from the first vertex instead of from
      // the end of the written data.
      vertices.Position = 0;
      using (var boxBuffer = new Buffer(device, vertices, 32 * 5, ResourceUsage.Default, BindFlags.VertexBuffer, CpuAccessFlags.None, ResourceOptionFlags.None, 0))
      {
        context.InputAssembler.InputLayout = layout;
        context.InputAssembler.PrimitiveTopology = PrimitiveTopology.LineStrip;
        // Stride 32 must match the vertex format written above and the input layout passed in; any
        // mismatch would make the shader read colour bytes as position.
        context.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(boxBuffer, 32, 0));
        context.Draw(5, 0);
      }
    }

    /// <summary>
    /// Same vertex format as DrawBox, with two vertices drawn as one segment.
    /// </summary>
    public static void DrawLine(Device device, InputLayout layout, Vector3 start, Vector3 end, Color4 color)
    {
      var context = device.ImmediateContext;
      using var vertices = new DataStream(32 * 2, true, true);
      vertices.Write(Vector3ToVector4(start));
      vertices.Write(color);
      vertices.Write(Vector3ToVector4(end));
      vertices.Write(color);
      vertices.Position = 0;
      using (var boxBuffer = new Buffer(device, vertices, 32 * 2, ResourceUsage.Default, BindFlags.VertexBuffer, CpuAccessFlags.None, ResourceOptionFlags.None, 0))
      {
        context.InputAssembler.InputLayout = layout;
        context.InputAssembler.PrimitiveTopology = PrimitiveTopology.LineStrip;
        context.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(boxBuffer, 32, 0));
        context.Draw(2, 0);
      }
    }

    /// <summary>
    /// Fills the quad as a triangle list of six vertices, A-B-C and A-C-D, so the two triangles
    /// share the A-C diagonal.
    /// </summary>
    public static void DrawBoxFilled(Device device, InputLayout layout, Box box, Color4 color)
    {
      var context = device.ImmediateContext;
      using var vertices = new DataStream(32 * 6, true, true);
      vertices.Write(Vector3ToVector4(box.A));
      vertices.Write(color);
      vertices.Write(Vector3ToVector4(box.B));
      vertices.Write(color);
      vertices.Write(Vector3ToVector4(box.C));
      vertices.Write(color);
      vertices.Write(Vector3ToVector4(box.A));
      vertices.Write(color);
      vertices.Write(Vector3ToVector4(box.C));
      vertices.Write(color);
      vertices.Write(Vector3ToVector4(box.D));
      vertices.Write(color);
      vertices.Position = 0;
      using (var boxBuffer = new Buffer(device, vertices, 32 * 6, ResourceUsage.Default, BindFlags.VertexBuffer, CpuAccessFlags.None, ResourceOptionFlags.None, 0))
      {
        context.InputAssembler.InputLayout = layout;
        context.InputAssembler.PrimitiveTopology = PrimitiveTopology.TriangleList;
        context.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(boxBuffer, 32, 0));
        context.Draw(6, 0);
      }
    }

    /// <summary>
    /// Draws a filled, outlined box and then hatches it with lines spaced lineDistance apart. One
    /// walk goes from B along Z to C and then down Y to D. The other goes from B down Y to A and
    /// then along Z to D. The i-th point of each walk is joined to form one hatch segment.
    /// </summary>
    public static void DrawBoxWithPattern(
      Box box,
      Color4 mainColor,
      Color4 lineColor,
      float lineDistance,
      Device device,
      InputLayout layout)
    {
      var context = device.ImmediateContext;
      DrawBoxFilled(device, layout, box, mainColor);
      DrawBox(device, layout, box, lineColor);

      var pointsA = new List<Vector3>();
      var pointsB = new List<Vector3>();

      // Beginning to the middle
      var pos = box.B;
      // The loops compare only one coordinate, so Z must grow from B to C and Y must fall from C
      // to D, or the walk adds no points; lineDistance must be positive, or the loops never end.
      while (pos.Z < box.C.Z)
      {
        pointsA.Add(pos);
        pos.Z += lineDistance;
      }

      // Middle to the end
      pos = box.C;
      while (pos.Y > box.D.Y)
      {
        pointsA.Add(pos);
        pos.Y -= lineDistance;
      }

      // Middle to the beginning
      pos = box.B;
      while (pos.Y > box.A.Y)
      {
        pointsB.Add(pos);
        pos.Y -= lineDistance;
      }

      // End to the beginning
      pos = box.A;
      while (pos.Z < box.D.Z)
      {
        pointsB.Add(pos);
        pos.Z += lineDistance;
      }

      // With a Z span of 1.0 from B to C and lineDistance 0.25, the first walk adds points at
      // offsets 0, 0.25, 0.5 and 0.75; each pair is then drawn with its own two-vertex buffer and
      // draw call.
      for (int i = 0; i < pointsA.Count; i++)
      {
        using var vertices = new DataStream(32 * 2, true, true);
        vertices.Write(Vector3ToVector4(pointsB[i]));
        vertices.Write(lineColor);
        vertices.Write(Vector3ToVector4(pointsA[i]));
        vertices.Write(lineColor);
        vertices.Position = 0;
        using (var boxBuffer = new Buffer(device, vertices, 32 * 2, ResourceUsage.Default, BindFlags.VertexBuffer, CpuAccessFlags.None, ResourceOptionFlags.None, 0))
        {
          context.InputAssembler.InputLayout = layout;
          context.InputAssembler.PrimitiveTopology = PrimitiveTopology.LineList;
          context.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(boxBuffer, 32, 0));
          context.Draw(2, 0);
        }
      }
    }

    /// <summary>
    /// Projects a world position to screen pixels using the viewport size and a 0.1 to 100 depth
    /// range, then passes only X and Y of the result to DrawText.
    /// </summary>
    public static StringMetrics DrawTextInGameSpace(
      string text,
      Vector3 position,
      Color color,
      Matrix worldViewProjection,
      Viewport viewPort,
      float fontSize,
      Device device)
    {
      var playerPositionProjected = Vector3.Project(position, 0, 0, viewPort.Width, viewPort.Height, 0.1f, 100, worldViewProjection);
      return DrawText(text, new Vector2(playerPositionProjected.X, playerPositionProjected.Y), color, fontSize, device);
    }

    /// <summary>
    /// Centres text horizontally on position.X: the layout rectangle starts fontSize/2 to the left
    /// and is fontSize wide and high, so size 30 at X 400 spans 385 to 415.
    /// </summary>
    public static StringMetrics DrawText(
      string text,
      Vector2 position,
      Color color,
      float fontSize,
      Device device)
    {
      // The first call builds the sprite renderer and pre-creates bold Arial renderers for every
      // whole size from 20 to 65, so those sizes are never created mid-draw.
      if (Sprite == null)
      {
        Communication.Interface.WriteConsole("Creating sprite.");
        Sprite = new SpriteRenderer(device, 128);

        for (var i = 20; i <= 65; i++)
        {
          if (!TextBlockRendererDictionary.ContainsKey(i))
          {
            Communication.Interface.WriteConsole($"Creating TextBlockRenderer with font size {i}.");
            var blockRenderer = new TextBlockRenderer(Sprite, "Arial", FontWeight.Bold, FontStyle.Normal, FontStretch.Normal, i);
            TextBlockRendererDictionary.Add(i, blockRenderer);
          }
        }
      }

      // Any other size, such as the 16 used for in-game labels, is created on first use and then
      // cached.
      if (!TextBlockRendererDictionary.ContainsKey(fontSize))
      {
        Communication.Interface.WriteConsole($"Creating TextBlockRenderer with font size {fontSize}.");
        var blockRenderer = new TextBlockRenderer(Sprite, "Arial", FontWeight.Bold, FontStyle.Normal, FontStretch.Normal, fontSize);
        TextBlockRendererDictionary.Add(fontSize, blockRenderer);
      }

      return TextBlockRendererDictionary[fontSize].DrawString(text, new System.Drawing.Rectangle((int)(position.X - fontSize / 2), (int)position.Y, (int)fontSize, (int)fontSize), SpriteTextRenderer.TextAlignment.HorizontalCenter, color);
    }
  }
}
