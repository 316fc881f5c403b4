/*
 * Loads a font file into a private collection and returns its first family, without installing the
 * font system-wide.
 */
using System.Drawing.Text;

namespace OSACommunicationAssistant.Helpers
{
    internal class FontFamilyHelper
    {
        public static System.Drawing.FontFamily GetFontFamily(string fontPath)
        {
            var table = new PrivateFontCollection();
            table.AddFontFile(fontPath);
            return table.Families[0];
        }
    }
}
