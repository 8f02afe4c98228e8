using System.Collections.Generic;
using System.Drawing;
using ObriVia.Common.BoxViewer;
using JetBrains.Annotations;
using SlimDX;
using SlimDX.Direct3D11;
using SpriteTextRenderer;
using SpriteTextRenderer.SlimDX;


namespace ObriVia.Common.Utilities
{
    /// <summary>
    /// Every vertex written here is a Vector4 position followed by a Color4, 16 + 16 = 32 bytes,
    /// which matches the 32-byte stride in each vertex buffer binding.
    /// </summary>
    public static class Drawing
    {
        public static SpriteRenderer Sprite;
        
        /// <summary>
        /// Purple - Armored Flag
        /// </summary>
        public static Color ArmoredColor = Color.FromArgb(192, 128, 0, 128);
        /// <summary>
        /// Red - Strike HitBox
        /// </summary>
        public static Color StrikeHitBoxColor = Color.FromArgb(128, 255, 0, 0);
        /// <summary>
        /// Orange - Projectile HitBox
        /// </summary>
        public static Color ProjectileHitBoxColor = Color.FromArgb(128, 255, 129, 0);
        /// <summary>
        /// Purple - Reflect Projectile HitBox
        /// </summary>
        public static Color ReflectProjectileBoxColor = Color.FromArgb(192, 128, 0, 128);
        /// <summary>
        /// Darkish Blue - Throw HitBox
        /// </summary>
        public static Color ThrowHitBoxColor = Color.FromArgb(192, 50, 50, 205);
        /// <summary>
        /// Darkish Blue - Throw HurtBox
        /// </summary>
        public static Color ThrowHurtBoxColor = Color.FromArgb(192, 50, 50, 205);
        /// <summary>
        /// Yellow - Proximity Box
        /// </summary>
        public static Color ProximityBoxColor = Color.FromArgb(50, 255, 255, 0);
        /// <summary>
        /// Pink - Hazard Outline
        /// </summary>
        public static Color HazardLineColor = Color.FromArgb(250, 0, 255);
        /// <summary>
        /// Very Light Pink - Hazard Filling
        /// </summary>
        public static Color HazardFillingColor = Color.FromArgb(30, 255, 56, 248);
        /// <summary>
        /// Green - HurtBox
        /// </summary>
        public static Color HurtBoxColor = Color.FromArgb(192, 50, 205, 50);
        /// <summary>
        /// White - Strike Invulnerable
        /// </summary>
        public static Color StrikeInvulnerableColor = Color.FromArgb(192, 255, 255, 255);
        /// <summary>
        /// Red - Projectile Invulnerable
        /// </summary>
        public static Color ProjectileInvulnerableColor = Color.FromArgb(192, 255, 0, 0);
        /// <summary>
        /// Aqua - Parry Hurtbox
        /// </summary>
        public static Color ParryHurtBoxColor = Color.Aqua;
        /// <summary>
        /// Yellow - Physics Box (generate when two hurtboxes of different players collide)
        /// </summary>
        public static Color PhysicsBoxColor = Color.FromArgb(50, 255, 255, 0);
        /// <summary>
        /// Light Aqua - An unknown box
        /// </summary>
        public static Color UnknownColor = Color.FromArgb(64, 255, 255);
        /// <summary>
        /// White - Text
        /// </summary>
        public static Color TextColor = Color.FromArgb(170, 255, 255, 255);

        public static void UpdateColors(Color? armoredColor = null, Color? hazardFillingColor = null, Color? hazardLineColor = null, Color? hurtBoxColor = null, Color? physicsBoxColor = null, Color? projectileHitBoxColor = null, Color? projectileInvulnerableColor = null, Color? proximityBoxColor = null, Color? strikeHitBoxColor = null, Color? strikeInvulnerableColor = null, Color? textColor = null, Color? throwHitBoxColor = null, Color? throwHurtBoxColor = null)
        {
            // Each colour given replaces its field; a colour left out keeps the one in use.
            ArmoredColor = armoredColor ?? ArmoredColor;
            HazardFillingColor = hazardFillingColor ?? HazardFillingColor;
            HazardLineColor = hazardLineColor ?? HazardLineColor;
            HurtBoxColor = hurtBoxColor ?? HurtBoxColor;
            PhysicsBoxColor = physicsBoxColor ?? PhysicsBoxColor;
            ProjectileHitBoxColor = projectileHitBoxColor ?? ProjectileHitBoxColor;
            ProjectileInvulnerableColor = projectileInvulnerableColor ?? ProjectileInvulnerableColor;
            ProximityBoxColor = proximityBoxColor ?? ProximityBoxColor;
            StrikeHitBoxColor = strikeHitBoxColor ?? StrikeHitBoxColor;
            StrikeInvulnerableColor = strikeInvulnerableColor ?? StrikeInvulnerableColor;
            TextColor = textColor ?? TextColor;
            ThrowHitBoxColor = throwHitBoxColor ?? ThrowHitBoxColor;
            ThrowHurtBoxColor = throwHurtBoxColor ?? ThrowHurtBoxColor;
        }

        /// <summary>
        /// Converts a float of degrees to radians.
        /// </summary>
        /// <param name="degrees">Value in degrees.</param>
        /// <returns>Value in radians.</returns>
        public static float DegreesToRadians(float degrees)
        {
            // For example, 180 degrees gives about 3.14159 radians.
            return (float) (System.Math.PI / 180) * degrees;
        }

        /// <summary>
        /// Converts a Vector3 to a Vector4 with a trailing 1.
        /// </summary>
        /// <param name="inValue">Input Vector3.</param>
        /// <returns>Output Vector4.</returns>
        public static Vector4 Vector3ToVector4(Vector3 inValue)
        {
            // W = 1 marks the vector as a point, so a matrix's translation applies to it.
            return new Vector4(inValue.X, inValue.Y, inValue.Z, 1);
        }

        /// <summary>
        /// Draws the outline of a box with desired colour.
        /// </summary>
        /// <param name="device">DX11 device.</param>
        /// <param name="layout">DX11 InputLayout.</param>
        /// <param name="box">Box(A-D) model.</param>
        /// <param name="color">Color of the box.</param>
        public static void DrawBox(Device device, InputLayout layout, Box box, Color4 color)
        {
            var context = device.ImmediateContext;

            // Five 32-byte vertices: 5 * 32 = 160 bytes.
            using var stream = new DataStream(160, true, true);

            stream.Write(Vector3ToVector4(box.A));
            stream.Write(color);
            stream.Write(Vector3ToVector4(box.B));
            stream.Write(color);
            stream.Write(Vector3ToVector4(box.C));
            stream.Write(color);
            stream.Write(Vector3ToVector4(box.D));
            stream.Write(color);
            // A is written again so the line strip returns to the first corner and closes the
            // outline.
            stream.Write(Vector3ToVector4(box.A));
            stream.Write(color);

            // Rewind so the buffer is filled starting from the first vertex.
            stream.Position = 0;

            // The buffer is disposed at the end of the block, so every call builds a new one.
            using (var vertices = new Buffer(device, stream, 160, ResourceUsage.Default, BindFlags.VertexBuffer, CpuAccessFlags.None, ResourceOptionFlags.None, 0))
            {
                context.InputAssembler.InputLayout = layout;
                context.InputAssembler.PrimitiveTopology = PrimitiveTopology.LineStrip;
                context.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(vertices, 32, 0));

                context.Draw(5, 0);
            }
        }

        /// <summary>
        /// Draws a line from point A to point B with a desired colour.
        /// </summary>
        /// <param name="device">DX11 device.</param>
        /// <param name="layout">DX11 InputLayout.</param>
        /// <param name="start">Start point.</param>
        /// <param name="end">End point.</param>
        /// <param name="color">Color of the line.</param>
        public static void DrawLine(Device device, InputLayout layout, Vector3 start, Vector3 end, Color4 color)
        {
            var context = device.ImmediateContext;

            // Two 32-byte vertices: 2 * 32 = 64 bytes.
            using var stream = new DataStream(64, true, true);

            stream.Write(Vector3ToVector4(start));
            stream.Write(color);
            stream.Write(Vector3ToVector4(end));
            stream.Write(color);

            stream.Position = 0;

            using (var vertices = new Buffer(device, stream, 64, ResourceUsage.Default, BindFlags.VertexBuffer, CpuAccessFlags.None, ResourceOptionFlags.None, 0))
            {
                context.InputAssembler.InputLayout = layout;
                context.InputAssembler.PrimitiveTopology = PrimitiveTopology.LineStrip;
                context.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(vertices, 32, 0));

                context.Draw(2, 0);
            }
        }

        /// <summary>
        /// Draws a plane with desired color
        /// </summary>
        /// <param name="device">DX11 device.</param>
        /// <param name="layout">DX11 InputLayout.</param>
        /// <param name="box">Box(A-D) model.</param>
        /// <param name="color">Color of the box.</param>
        public static void DrawBoxFilled(Device device, InputLayout layout, Box box, Color4 color)
        {
            var context = device.ImmediateContext;

            // Six 32-byte vertices, 192 bytes. They form the triangles A-B-C and A-C-D, which
            // together cover the quad.
            using var stream = new DataStream(192, true, true);

            stream.Write(Vector3ToVector4(box.A));
            stream.Write(color);
            stream.Write(Vector3ToVector4(box.B));
            stream.Write(color);
            stream.Write(Vector3ToVector4(box.C));
            stream.Write(color);
            stream.Write(Vector3ToVector4(box.A));
            stream.Write(color);
            stream.Write(Vector3ToVector4(box.C));
            stream.Write(color);
            stream.Write(Vector3ToVector4(box.D));
            stream.Write(color);

            stream.Position = 0;

            using (var vertices = new Buffer(device, stream, 192, ResourceUsage.Default, BindFlags.VertexBuffer, CpuAccessFlags.None, ResourceOptionFlags.None, 0))
            {
                context.InputAssembler.InputLayout = layout;
                context.InputAssembler.PrimitiveTopology = PrimitiveTopology.TriangleList;
                context.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(vertices, 32, 0));

                context.Draw(6, 0);
            }
        }

        /// <summary>
        /// Draws a box that outlines and has a pattern inside.
        /// </summary>
        /// <param name="box">Box(A-D) model.</param>
        /// <param name="mainColor">Main color.</param>
        /// <param name="lineColor">Line color.</param>
        /// <param name="lineDistance">Distance between the lines.</param>
        /// <param name="device">DX11 device.</param>
        /// <param name="layout">DX11 InputLayout.</param>
        public static void DrawBoxWithPattern(Box box, Color4 mainColor, Color4 lineColor, float lineDistance, Device device, InputLayout layout)
        {
            var context = device.ImmediateContext;

            // The filling is drawn first, so the outline and stripes stay on top of it.
            DrawBoxFilled(device, layout, box, mainColor);

            DrawBox(device, layout, box, lineColor);

            var pointsA = new List<Vector3>();
            var pointsB = new List<Vector3>();

            // lineDistance must be greater than zero, or these walks never end. pointsA steps from
            // B towards C along Z, then from C towards D along Y.
            for (Vector3 pointA = box.B; pointA.Z < box.C.Z; pointA.Z += lineDistance)
            {
                pointsA.Add(pointA);
            }
            for (Vector3 pointA = box.C; pointA.Y > box.D.Y; pointA.Y -= lineDistance)
            {
                pointsA.Add(pointA);
            }

            // pointsB steps from B towards A along Y, then from A towards D along Z. Each stripe
            // joins the i-th point of both walks.
            for (Vector3 pointB = box.B; pointB.Y > box.A.Y; pointB.Y -= lineDistance)
            {
                pointsB.Add(pointB);
            }
            for (Vector3 pointB = box.A; pointB.Z < box.D.Z; pointB.Z += lineDistance)
            {
                pointsB.Add(pointB);
            }

            // Each stripe is its own two-vertex LineList draw with a new 64-byte buffer.
            for (int i = 0; i < pointsA.Count; i++)
            {
                using var stream = new DataStream(64, true, true);

                stream.Write(Vector3ToVector4(pointsB[i]));
                stream.Write(lineColor);
                stream.Write(Vector3ToVector4(pointsA[i]));
                stream.Write(lineColor);

                stream.Position = 0;

                using (var vertices = new Buffer(device, stream, 64, ResourceUsage.Default, BindFlags.VertexBuffer, CpuAccessFlags.None, ResourceOptionFlags.None, 0))
                {
                    context.InputAssembler.InputLayout = layout;
                    context.InputAssembler.PrimitiveTopology = PrimitiveTopology.LineList;
                    context.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(vertices, 32, 0));

                    context.Draw(2, 0);
                }
            }
        }

        /// <summary>
        /// Keyed by font size. A renderer is built once for each size and kept for the life of the
        /// process.
        /// </summary>
        [CanBeNull]
        private static readonly Dictionary<float, TextBlockRenderer> TextBlockRendererDictionary = new Dictionary<float, TextBlockRenderer>();

        /// <summary>
        /// Draws text in gamespace relative to it's 3D position.
        /// </summary>
        /// <param name="text">The text itself.</param>
        /// <param name="position">The 3D position.</param>
        /// <param name="color">Color of the text</param>
        /// <param name="worldViewProjection">World View Projection Matrix.</param>
        /// <param name="viewPort">Viewport</param>
        /// <param name="fontSize">The size of the test.</param>
        /// <param name="device">DX11 device.</param>
        public static StringMetrics DrawTextInGameSpace(string text, Vector3 position, Color color, Matrix worldViewProjection, Viewport viewPort, float fontSize, Device device)
        {
            // The depth range is given as 0.1 to 100. Only X and Y of the result are used to place
            // the text.
            var screenPosition = Vector3.Project(position, 0, 0, viewPort.Width, viewPort.Height, 0.1f, 100.0f, worldViewProjection);

            return DrawText(text, new Vector2(screenPosition.X, screenPosition.Y), color, fontSize, device);
        }

        /// <summary>
        /// Draws 2D flat text.
        /// </summary>
        /// <param name="text">The text itself.</param>
        /// <param name="position">The 2D position.</param>
        /// <param name="color">Color of the text.</param>
        /// <param name="fontSize">The size of the test.</param>
        /// <param name="device">DX11 device.</param>
        public static StringMetrics DrawText(string text, Vector2 position, Color color, float fontSize, Device device)
        {
            // The sprite renderer is created once, using the device from the first call. Later
            // calls reuse it whatever device they pass.
            if (Sprite == null)
            {
                Sprite = new SpriteRenderer(device, 128);

                // Sizes 20 to 65 inclusive (46 renderers) are built up front. Each int key is
                // stored as a float.
                for (int i = 20; i <= 65; i++)
                {
                    if (!TextBlockRendererDictionary.ContainsKey(i))
                    {
                        var blockRenderer = new TextBlockRenderer(Sprite, "Arial", SlimDX.DirectWrite.FontWeight.Bold, SlimDX.DirectWrite.FontStyle.Normal, SlimDX.DirectWrite.FontStretch.Normal, i);
                        TextBlockRendererDictionary.Add(i, blockRenderer);
                    }
                }

            }

            // Any other size, including fractional ones, gets its own renderer the first time it
            // is requested.
            if (TextBlockRendererDictionary.ContainsKey(fontSize) == false)
            {
                var blockRenderer = new TextBlockRenderer(Sprite, "Arial", SlimDX.DirectWrite.FontWeight.Bold, SlimDX.DirectWrite.FontStyle.Normal, SlimDX.DirectWrite.FontStretch.Normal, fontSize);
                TextBlockRendererDictionary.Add(fontSize, blockRenderer);
            }

            // The box is fontSize wide and starts half a size to the left of X, which centres it.
            // For size 20 at X = 300 it spans 290 to 310.
            return TextBlockRendererDictionary[fontSize].DrawString(text, new Rectangle((int)(position.X - (fontSize / 2f)), (int)position.Y, (int)fontSize, (int)fontSize), TextAlignment.HorizontalCenter, (Color4)color);
        }
    }
}
