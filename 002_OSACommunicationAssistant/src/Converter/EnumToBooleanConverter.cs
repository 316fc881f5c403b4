/*
 * Binds a radio button to an enum: it is checked when the value has the name given as the
 * converter parameter, and checking it sets that value.
 */
using System.Globalization;
using System.Windows.Data;

namespace OSACommunicationAssistant.Converter
{
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value?.ToString() == parameter as string;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is true ? Enum.Parse(targetType, (string)parameter) : Binding.DoNothing;
    }
}
