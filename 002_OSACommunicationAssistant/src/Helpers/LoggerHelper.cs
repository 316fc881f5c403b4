/*
 * The program's logger: NLog writing one file a day into the folder given, with the exception
 * details of an error and the name of the member that logs its start.
 */
using NLog;
using System.IO;
using System.Runtime.CompilerServices;

namespace OSACommunicationAssistant.Helpers
{
    internal class LoggerHelper
    {
        private readonly Logger _logger;

        private LoggerHelper(Logger logger)
        {
            _logger = logger;
        }

        public static LoggerHelper CreateLogger(string folder)
        {
            var factory = new LogFactory();
            factory.Setup().LoadConfiguration(builder => builder.ForLogger().WriteToFile(
                Path.Combine(folder, "${shortdate}.log"),
                "${longdate} ${level:uppercase=true} ${message}${onexception:${newline}${exception:format=tostring}}"));
            return new LoggerHelper(factory.GetLogger(typeof(LoggerHelper).Assembly.GetName().Name ?? nameof(LoggerHelper)));
        }

        public void ExceptionLog(Exception ex)
        {
            _logger.Error(ex, ex.Message);
        }

        public void MethodStartLog(LogLevel level, [CallerMemberName] string memberName = "")
        {
            _logger.Log(level, $"{memberName} start");
        }
    }
}
