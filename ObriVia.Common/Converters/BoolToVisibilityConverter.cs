/*
 * Converts true to Visible and false to Collapsed; ConvertBack returns true only for Visible.
 */
using System.Windows;

namespace ObriVia.Common.Converters
{
    public sealed class BoolToVisibilityConverter : BaseBooleanConverter<Visibility>
    {
        public BoolToVisibilityConverter() : base(Visibility.Visible, Visibility.Collapsed) { }
    }
}
