/*
 * How the log detail window shows a reply: as text or as a matrix of bytes, hex or floats, and how
 * the floats are formatted.
 */
namespace OSACommunicationAssistant.ViewModels
{
    public enum DataDisplayType
    {
        Default,
        Auto,
        DecimalPoint,
        ScientificNotation
    }

    public enum MatrixDisplayType
    {
        ASCII,
        Decimal,
        Hex,
        Float
    }

    public class DataGridDisplaySetting
    {
        public DataDisplayType DisplayType { get; set; }
        public int DecimalPlaces { get; set; }
    }
}
