/*
 * Reads an embedded resource of this assembly as text.
 */
using System.IO;
using System.Reflection;

namespace OSACommunicationAssistant.Helpers
{
    internal class EmbeddedResourceHelper
    {
        /// <summary>
        /// resourceName must be the full manifest name. A missing resource returns null rather than
        /// throwing, and an empty string is returned only when the assembly is null.
        /// </summary>
        public static string ReadJsonFromResource(string resourceName)
        {
            var assembly = Assembly.GetExecutingAssembly();
            if (assembly != null)
            {
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                    {
                        return null;
                    }
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
            return string.Empty;
        }
    }
}
