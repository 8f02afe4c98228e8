/*
 * Stand-in for SpriteTextRenderer (text through sprites on Direct3D 11), which no package registry
 * here serves. DrawString keeps each string with its rectangle, size and colour; Flush hands them
 * to the device's frame, which the swap chain's Present prints.
 */
using System;
using System.Collections.Generic;
using Rectangle = System.Drawing.Rectangle;
using global::SlimDX;
using global::SlimDX.DirectWrite;
using Device = global::SlimDX.Direct3D11.Device;

namespace SpriteTextRenderer
{
    [Flags]
    public enum TextAlignment
    {
        Left = 1,
        HorizontalCenter = 2,
        Right = 4,
        Top = 8,
        VerticalCenter = 16,
        Bottom = 32
    }

    public class StringMetrics
    {
    }
}

namespace SpriteTextRenderer.SlimDX
{
    public class SpriteRenderer
    {
        private readonly Device _device;
        private readonly List<string> _queued = new List<string>();

        public SpriteRenderer(Device device, int bufferSize)
        {
            _device = device;
        }

        internal void Queue(string line)
        {
            _queued.Add(line);
        }

        public void Flush()
        {
            foreach (var line in _queued)
            {
                _device.ImmediateContext.AddToFrame(line);
            }
            _queued.Clear();
        }
    }

    public class TextBlockRenderer
    {
        private readonly SpriteRenderer _sprite;
        private readonly float _fontSize;

        public TextBlockRenderer(SpriteRenderer sprite, string fontName, FontWeight fontWeight, FontStyle fontStyle, FontStretch fontStretch, float fontSize)
        {
            _sprite = sprite;
            _fontSize = fontSize;
        }

        public StringMetrics DrawString(string text, Rectangle rect, TextAlignment align, Color4 color)
        {
            _sprite.Queue($"text \"{text}\" at ({rect.X},{rect.Y}) size {_fontSize} {align} {color}");
            return new StringMetrics();
        }
    }
}
