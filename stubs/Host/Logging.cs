// Stand-in for the host program's logger and options API: messages and exceptions are written to
// standard error, and no option is set.
using System;

namespace ABB.Robotics.RobotStudio
{
    public enum LogMessageSeverity
    {
        Warning,
        Error,
    }

    public class LogMessage
    {
        public string Text { get; }
        public LogMessageSeverity Severity { get; }

        public LogMessage(string text, LogMessageSeverity severity)
        {
            Text = text;
            Severity = severity;
        }
    }

    public static class Logger
    {
        public static void AddMessage(LogMessage message)
        {
            Console.Error.WriteLine(message.Severity + ": " + message.Text);
        }
    }

    /// <summary>
    /// The user's settings of the host program; none is set here.
    /// </summary>
    public static class Options
    {
        public static object GetValue(string category, string key)
        {
            return null;
        }

        public static object GetDefaultValue(string category, string key)
        {
            return null;
        }
    }
}

namespace ABB.Robotics.RobotStudio.Diagnostics
{
    public static class ApplicationLogger
    {
        public static void LogException(Exception exception, bool notifyUser = true)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }

        public static void LogExceptionOnce(string message, Exception exception, bool notifyUser = true)
        {
            Console.Error.WriteLine(message + ": " + exception);
        }
    }
}
