/*
 * Holds four public SlimDX Vector3 points, A to D, with no behavior.
 */
using SlimDX;

namespace ObriVia.Common.BoxViewer
{
    public class Box
    {
        public Vector3 A;
        public Vector3 B;
        public Vector3 C;
        public Vector3 D;
    }
}
