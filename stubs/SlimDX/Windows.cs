/*
 * Stand-in for SlimDX.Windows and SlimDX.DirectWrite: the render window is a plain Windows Forms
 * form (it runs under Mono with an X display), and the font enums carry DirectWrite's values.
 */
using System.Windows.Forms;

namespace SlimDX.Windows
{
    public class RenderForm : Form
    {
    }
}

namespace SlimDX.DirectWrite
{
    public enum FontWeight
    {
        Normal = 400,
        Bold = 700
    }

    public enum FontStyle
    {
        Normal,
        Oblique,
        Italic
    }

    public enum FontStretch
    {
        Normal = 5
    }
}
