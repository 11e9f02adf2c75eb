using System;

namespace DL500.Utilities
{
    /// <summary>Holds logging routines.</summary>
    public static class Log
    {

        /// <summary>Creates a debug log entry.</summary>
        /// <param name="message">Body message.</param>
        [System.Diagnostics.Conditional("LOG")]
        public static void Debug(object message)
        {
        }

        /// <summary>Creates a debug log entry.</summary>
        /// <param name="message">Body message.</param>
        /// <param name="exception">Exception to be logged.</param>
        [System.Diagnostics.Conditional("LOG")]
        public static void Debug(object message, Exception exception)
        {
        }

        /// <summary>Creates a debug log entry.</summary>
        /// <param name="format">Message format.</param>
        /// <param name="args">Arguments to be used in formatting.</param>
        [System.Diagnostics.Conditional("LOG")]
        public static void DebugFormat(string format, params object[] args)
        {
        }

        /// <summary>Create a conditional debug log entry.</summary>
        /// <param name="condition">Condition to be met for entry to be logged.</param>
        /// <param name="format">Message format.</param>
        /// <param name="args">Arguments used in formatting.</param>
        [System.Diagnostics.Conditional("LOG")]
        public static void DebugIf(bool condition, string format, params object[] args)
        {
        }

        /// <summary>Creates an error log entry.</summary>
        /// <param name="message">Body message.</param>
        [System.Diagnostics.Conditional("LOG")]
        public static void Error(object message)
        {
        }

        /// <summary>Creates an error log entry.</summary>
        /// <param name="message">Body message.</param>
        /// <param name="exception">Exception to be logged.</param>
        [System.Diagnostics.Conditional("LOG")]
        public static void Error(object message, Exception exception)
        {
        }

        /// <summary>Creates an error log entry.</summary>
        /// <param name="format">Message format.</param>
        /// <param name="args">Arguments used in formatting.</param>
        [System.Diagnostics.Conditional("LOG")]
        public static void ErrorFormat(string format, params object[] args)
        {
        }

        /// <summary>Creates a conditional error log entry.</summary>
        /// <param name="condition">Condition to be met for entry to be logged.</param>
        /// <param name="format">Message format.</param>
        /// <param name="args">Arguments used in formatting.</param>
        [System.Diagnostics.Conditional("LOG")]
        public static void ErrorIf(bool condition, string format, params object[] args)
        {
        }

        /// <summary>Creates a fatal error log entry.</summary>
        /// <param name="message">Body message.</param>
        [System.Diagnostics.Conditional("LOG")]
        public static void Fatal(object message)
        {
        }

        /// <summary>Creates a fatal error log entry.</summary>
        /// <param name="message">Body message.</param>
        /// <param name="exception">Exception to be logged.</param>
        [System.Diagnostics.Conditional("LOG")]
        public static void Fatal(object message, Exception exception)
        {
        }

        /// <summary>Creates a fatal error log entry.</summary>
        /// <param name="format">Message format.</param>
        /// <param name="args">Arguments used in formatting.</param>
        [System.Diagnostics.Conditional("LOG")]
        public static void FatalFormat(string format, params object[] args)
        {
        }

        /// <summary>Creates a conditional fatal error log entry.</summary>
        /// <param name="condition">Condition to be met for entry to be logged.</param>
        /// <param name="format">Message format.</param>
        /// <param name="args">Arguments used in formatting.</param>
        [System.Diagnostics.Conditional("LOG")]
        public static void FatalIf(bool condition, string format, params object[] args)
        {
        }

        /// <summary>Creates an info log entry.</summary>
        /// <param name="message">Body message.</param>
        [System.Diagnostics.Conditional("LOG")]
        public static void Info(object message)
        {
        }

        /// <summary>Creates an info log entry.</summary>
        /// <param name="message">Body message.</param>
        /// <param name="exception">Exception to be logged.</param>
        [System.Diagnostics.Conditional("LOG")]
        public static void Info(object message, Exception exception)
        {
        }

        /// <summary>Creates an info log entry.</summary>
        /// <param name="format">Message format.</param>
        /// <param name="args">Arguments used in formatting.</param>
        [System.Diagnostics.Conditional("LOG")]
        public static void InfoFormat(string format, params object[] args)
        {
        }

        /// <summary>Creates a conditional info log entry.</summary>
        /// <param name="condition">Condition to be met for entry to be logged.</param>
        /// <param name="format">Message format.</param>
        /// <param name="args">Arguments used in formatting.</param>
        [System.Diagnostics.Conditional("LOG")]
        public static void InfoIf(bool condition, string format, params object[] args)
        {
        }

        /// <summary>Creates a warning log entry.</summary>
        /// <param name="message">Body message.</param>
        [System.Diagnostics.Conditional("LOG")]
        public static void Warn(object message)
        {
        }

        /// <summary>Creates a warning log entry.</summary>
        /// <param name="message">Body message.</param>
        /// <param name="exception">Exception to be logged.</param>
        [System.Diagnostics.Conditional("LOG")]
        public static void Warn(object message, Exception exception)
        {
        }

        /// <summary>Creates a warning log entry.</summary>
        /// <param name="format">Message format.</param>
        /// <param name="args">Arguments used in formatting.</param>
        [System.Diagnostics.Conditional("LOG")]
        public static void WarnFormat(string format, params object[] args)
        {
        }

        /// <summary>Create a conditional warning log entry.</summary>
        /// <param name="condition">Condition to be met for entry to be logged.</param>
        /// <param name="format">Message format.</param>
        /// <param name="args">Arguments used in formatting.</param>
        [System.Diagnostics.Conditional("LOG")]
        public static void WarnIf(bool condition, string format, params object[] args)
        {
        }

        /// <summary>Create a low-level log entry.</summary>
        /// <param name="message">Body message.</param>
        [System.Diagnostics.Conditional("LOG")]
        public static void Print(string message)
        {
        }

        /// <summary>Create a low-level log entry.</summary>
        /// <param name="format">Message format.</param>
        /// <param name="args">Arguments to be used in formatting.</param>
        [System.Diagnostics.Conditional("LOG")]
        public static void Print(string format, params object[] args)
        {
        }

        /// <summary>Create dump of data in HEX format.</summary>
        /// <param name="buffer">Data that will be dumped.</param>
        /// <returns>A string containing data dump.</returns>
        public static string Dump(byte[] buffer)
        {
            // The whole array is dumped, from offset zero for buffer.Length bytes. A null buffer
            // throws NullReferenceException here, before the three-argument overload is reached.
            return Dump(buffer, 0, buffer.Length);
        }

        /// <summary>Create dump of data in HEX format.</summary>
        /// <param name="buffer">Data that will be dumped.</param>
        /// <param name="offset">Where in the buffer the dump will begin.</param>
        /// <param name="count">Number of bytes in the buffer that the dump will use.</param>
        /// <returns>A string containing data dump.</returns>
        public static string Dump(byte[] buffer, int offset, int count)
        {
            return null;
        }

    }

}
