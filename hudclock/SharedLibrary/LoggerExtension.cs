using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace SharedLibrary
{
    public static class LoggerExtension
    {
        /// <summary>
        /// A thread safe logging function. Second parameter is a string, not format string
        /// </summary>
        /// <param name="logger">The logger</param>
        /// <param name="logType">The log</param>
        /// <param name="message">The message</param>
        public static void Output(this ILogger logger, EnumLogType logType, string message)
        {
            // The message is passed as an argument to "{0}", so braces inside it never act as
            // format placeholders.
            logger.Log(logType, "{0}", message);
        }
    }
}
