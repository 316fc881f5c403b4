/*
 * Instrument stand-in (not the real analyser): a plain SCPI engine. *IDN? names the stand-in,
 * *RST clears, "HEADER value" stores a value that "HEADER?" answers, the trace query answers a
 * definite-length block of float32 values computed from the stored settings, and any other query
 * answers an error line.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Text;

namespace Instrument
{
    public class ScpiEngine
    {
        public const string Identity = "STAND-IN,OPTICAL SPECTRUM ANALYZER,0,1.0";
        public const string TraceQuery = ":TRACE:DATA:Y?";
        public const string PointsHeader = ":SENSE:SWEEP:POINTS";
        public const string CenterHeader = ":SENSE:WAVELENGTH:CENTER";
        public const string UnknownQuery = "-113,\"Undefined header\"";

        private readonly Dictionary<string, string> _settings = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The reply to one message, ending with a line feed, or null when it has none.
        /// </summary>
        public byte[]? Handle(string message)
        {
            message = message.Trim();
            if (message.Length == 0) return null;
            int space = message.IndexOf(' ');
            string header = space < 0 ? message : message[..space];
            string value = space < 0 ? string.Empty : message[(space + 1)..].Trim();
            lock (_settings)
            {
                if (header.Equals("*IDN?", StringComparison.OrdinalIgnoreCase)) return Line(Identity);
                if (header.Equals("*RST", StringComparison.OrdinalIgnoreCase))
                {
                    _settings.Clear();
                    return null;
                }
                if (header.Equals(TraceQuery, StringComparison.OrdinalIgnoreCase)) return Trace();
                if (header.EndsWith('?'))
                    return Line(_settings.TryGetValue(header[..^1], out var stored) ? stored : UnknownQuery);
                _settings[header] = value;
                return null;
            }
        }

        /// <summary>
        /// #&lt;digits&gt;&lt;length&gt; then one little-endian float32 per sweep point: center + index.
        /// </summary>
        private byte[] Trace()
        {
            int points = int.TryParse(_settings.GetValueOrDefault(PointsHeader), out var p) && p > 0 ? p : 8;
            double center = double.TryParse(_settings.GetValueOrDefault(CenterHeader), NumberStyles.Float, CultureInfo.InvariantCulture, out var c) ? c : 1550;
            var data = new byte[points * sizeof(float)];
            for (int i = 0; i < points; i++)
                BinaryPrimitives.WriteSingleLittleEndian(data.AsSpan(i * sizeof(float)), (float)(center + i));
            string length = data.Length.ToString(CultureInfo.InvariantCulture);
            return [.. Encoding.ASCII.GetBytes($"#{length.Length}{length}"), .. data, (byte)'\n'];
        }

        private static byte[] Line(string text) => Encoding.ASCII.GetBytes(text + "\n");
    }
}
