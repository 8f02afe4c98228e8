/*
 * Lets a converter subclass be used as a XAML markup extension that provides itself.
 */
using System;
using System.Windows.Markup;

namespace ObriVia.Common.Converters
{
    public abstract class BaseConverter : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
