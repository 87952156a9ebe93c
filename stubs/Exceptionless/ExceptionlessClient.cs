// Stand-in for the Exceptionless error-report client (NuGet serves no Exceptionless here). It
// records the default data and the minimum log level; it sends nothing anywhere.
using System.Collections.Generic;
using Exceptionless.Logging;

namespace Exceptionless
{
    public class ExceptionlessClient
    {
        public static ExceptionlessClient Default { get; } = new ExceptionlessClient();

        public ExceptionlessConfiguration Configuration { get; } = new ExceptionlessConfiguration();
    }

    public class ExceptionlessConfiguration
    {
        public IDictionary<string, object> DefaultData { get; } = new Dictionary<string, object>();

        public LogLevel MinLogLevel { get; private set; }

        public void SetDefaultMinLogLevel(LogLevel minLogLevel)
        {
            MinLogLevel = minLogLevel;
        }
    }
}

namespace Exceptionless.Logging
{
    public enum LogLevel
    {
        Warn,
        Error
    }
}
