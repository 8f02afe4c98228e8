/*
 * Holds two public SlimDX Vector3 points, A and B, with no behavior.
 */
using SlimDX;

namespace ObriVia.Common.BoxViewer
{
    public class Line
    {
        public Vector3 A;
        public Vector3 B;
    }
}
