/*
 * Shows a float in scientific notation with as many decimal places as the converter parameter
 * says (8 when it names none).
 */
using System.Globalization;
using System.Windows.Data;

namespace OSACommunicationAssistant.Converter
{
    public class Float2FormattedScientificConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int digits = parameter is int places ? places : int.TryParse(parameter as string, out places) ? places : 8;
            return value is float number ? number.ToString("E" + digits, culture) : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }
}
