/*
 * Declares a logger taking a category, level, format string and arguments, plus settable accepted
 * levels.
 */
namespace CyneZo.Framework.Logging
{
    public interface ILogger
    {
        LogLevel AcceptLevels { get; set; }

        void WriteLog(string category, LogLevel level, string formatmessage, object[] args);
    }
}
