/*
 * Implements every ILogger level the same way: the level name in brackets, a space, then the
 * message, handed to System.Diagnostics.Debug.WriteLine, for example [WARN] low disk. The params
 * overloads format the message with string.Format before writing it. The exception overloads add
 * the exception's ToString on a new line. Nothing is kept beyond the debug output.
 */
using System;
using Utilities;

namespace GalriTia.Design
{
    /// <summary>
    /// Logger for the views opened in a designer: entries go to the debug output, never to a file.
    /// </summary>
    public class DesignLogger : ILogger
    {
        #region Trace
        public void Trace(string message)
        {
            Write("TRACE", message);
        }

        public void Trace(string message, params object[] args)
        {
            // string.Format throws FormatException when the message names a placeholder with no
            // matching argument, such as {1} with only one argument.
            Write("TRACE", string.Format(message, args));
        }

        public void Trace(string message, Exception exception)
        {
            // A null exception adds nothing after the newline, because string concatenation treats
            // null as empty.
            Write("TRACE", message + Environment.NewLine + exception);
        }
        #endregion Trace

        #region Debug
        public void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public void Debug(string message, params object[] args)
        {
            Write("DEBUG", string.Format(message, args));
        }

        public void Debug(string message, Exception exception)
        {
            Write("DEBUG", message + Environment.NewLine + exception);
        }
        #endregion Debug

        #region Info
        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Info(string message, params object[] args)
        {
            Write("INFO", string.Format(message, args));
        }

        public void Info(string message, Exception exception)
        {
            Write("INFO", message + Environment.NewLine + exception);
        }
        #endregion Info

        #region Warn
        public void Warn(string message)
        {
            Write("WARN", message);
        }

        public void Warn(string message, params object[] args)
        {
            Write("WARN", string.Format(message, args));
        }

        public void Warn(string message, Exception exception)
        {
            Write("WARN", message + Environment.NewLine + exception);
        }
        #endregion Warn

        #region Error
        public void Error(string message)
        {
            Write("ERROR", message);
        }

        public void Error(string message, params object[] args)
        {
            Write("ERROR", string.Format(message, args));
        }

        public void Error(string message, Exception exception)
        {
            Write("ERROR", message + Environment.NewLine + exception);
        }
        #endregion Error

        #region Fatal
        public void Fatal(string message)
        {
            Write("FATAL", message);
        }

        public void Fatal(string message, params object[] args)
        {
            Write("FATAL", string.Format(message, args));
        }

        public void Fatal(string message, Exception exception)
        {
            Write("FATAL", message + Environment.NewLine + exception);
        }
        #endregion Fatal

        private static void Write(string level, string message)
        {
            // Debug.WriteLine is conditional on the DEBUG symbol, so in a build without DEBUG
            // these calls are removed and nothing is written.
            System.Diagnostics.Debug.WriteLine("[" + level + "] " + message);
        }
    }
}
