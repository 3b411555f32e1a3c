using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace synotro.Voice2Text.Converters
{
    /// <summary>
    /// True when the value is the enum member named by the parameter (for theme radio buttons).
    /// </summary>
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value?.ToString() == parameter as string;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? Enum.Parse(targetType, (string)parameter) : Binding.DoNothing;
    }
}
