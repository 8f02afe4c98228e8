/*
 * Maps a bool to one of two values of type T for WPF bindings and maps back, so subclasses only
 * supply the pair.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace ObriVia.Common.Converters
{
    public class BaseBooleanConverter<T> : IValueConverter
    {
        public T True { get; set; }
        public T False { get; set; }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, non-bool values and false all yield False.
            return (value is bool && (bool)value) ? True : False;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns true only for a T equal to True under the default comparer, so null or
            // another type gives false.
            return value is T && EqualityComparer<T>.Default.Equals((T)value, True);
        }

        public BaseBooleanConverter(T trueValue, T falseValue)
        {
            True = trueValue;
            False = falseValue;
        }
    }
}
