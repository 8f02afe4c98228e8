/*
 * Converts true to Collapsed and false to Visible, the inverse of the usual mapping.
 */
using System.Windows;

namespace ObriVia.Common.Converters
{
    public sealed class BoolToCollapsedConverter : BaseBooleanConverter<Visibility>
    {
        public BoolToCollapsedConverter() : base(Visibility.Collapsed, Visibility.Visible) { }
    }
}
