/*
 * Each of the six levels, Trace through Fatal, has the same three overloads: plain text, a format
 * string with arguments, and text with an exception. AnalyzeMap and SLDFile log through it, and
 * DesignLogger implements it for designers.
 */
using System;

namespace Utilities
{
    /// <summary>
    /// The leveled log that every part writes through; Logger implements it.
    /// </summary>
    public interface ILogger
    {
        void Trace(string message);
        /// <summary>
        /// A call with a single Exception as the extra argument binds to the exception overload
        /// rather than this one, because Exception is the more specific parameter type.
        /// </summary>
        void Trace(string message, params object[] args);
        void Trace(string message, Exception exception);

        void Debug(string message);
        void Debug(string message, params object[] args);
        void Debug(string message, Exception exception);

        void Info(string message);
        void Info(string message, params object[] args);
        void Info(string message, Exception exception);

        void Warn(string message);
        void Warn(string message, params object[] args);
        void Warn(string message, Exception exception);

        void Error(string message);
        void Error(string message, params object[] args);
        void Error(string message, Exception exception);

        void Fatal(string message);
        void Fatal(string message, params object[] args);
        void Fatal(string message, Exception exception);
    }
}
