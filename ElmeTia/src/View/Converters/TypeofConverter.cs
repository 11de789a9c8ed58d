/*
 * Binding converter that yields the runtime type of the bound value, or null for null, for one-way
 * use only; ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ElmeTia.View.Converters
{
    [ValueConversion(typeof(object), typeof(Type))]
    public class TypeofConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value?.GetType();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
