using Instrument;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OSACommunicationAssistant.Tests
{
    /// <summary>
    /// One instrument stand-in for the whole run, since its port mapper holds TCP 111.
    /// </summary>
    internal static class TestInstrument
    {
        public const string Password = "secret";

        private static readonly Lazy<StandIn> _instance = new(() =>
        {
            var instrument = new StandIn(0, 10001, Password);
            instrument.Start();
            return instrument;
        });

        public static StandIn Instance => _instance.Value;
    }
}
