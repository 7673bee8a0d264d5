using System.Collections;
using System.Text;

namespace Lernplattform.Core.Extentions
{
    /// <summary>
    /// Provides extension methods for <see cref="Exception"/> objects to retrieve detailed, formatted information about the exception,
    /// including the type, message, data, and stack trace. Useful for debugging and logging purposes.
    /// </summary>
    public static class ExceptionExtension
    {
        /// <summary>
        /// Gets a formatted string with details from the given <see cref="Exception"/>,
        /// including type, message, custom data, and stack trace if selected.
        /// Useful for logging and debugging.
        /// </summary>
        /// <param name="exception">The exception to extract information from.</param>
        /// <param name="newLine">If <c>true</c>, each part is followed by a newline; otherwise, nothing is appended.</param>
        /// <param name="type">If <c>true</c>, includes the exception type name.</param>
        /// <param name="message">If <c>true</c>, includes the exception message.</param>
        /// <param name="data">If <c>true</c>, includes key-value pairs from the exception's <c>Data</c> dictionary.</param>
        /// <param name="stackTrace">If <c>true</c>, includes the stack trace (may be null for newly thrown exceptions).</param>
        /// <returns>A formatted string containing the selected parts of the exception.</returns>
        public static string GetInfoText(this Exception exception, bool newLine = true, bool type = true, bool message = true, bool data = true, bool stackTrace = true)
        {
            // Each selected part is appended in a fixed order: type, message, data, then stack
            // trace.
            StringBuilder stringBuilder = new();
            // With newLine false the parts are joined with nothing between them, for example
            // "Type: XMessage: y".
            string separator = newLine ? Environment.NewLine : string.Empty;
            if (type)
            {
                stringBuilder.Append("Type: " + exception.GetType().Name + separator);
            }
            if (message)
            {
                stringBuilder.Append("Message: " + exception.Message + separator);
            }
            if (data)
            {
                stringBuilder.Append("Data: {");
                int entryCount = 0;
                // The entry counter puts ", " between entries but not after the last one. An empty
                // Data dictionary prints "Data: {}".
                foreach (DictionaryEntry entry in exception.Data)
                {
                    stringBuilder.Append(entry.Key?.ToString() + ":" + entry.Value?.ToString());
                    if (++entryCount < exception.Data.Count)
                    {
                        stringBuilder.Append(", ");
                    }
                }
                stringBuilder.Append("}" + separator);
            }
            if (stackTrace)
            {
                // StackTrace is null for an exception that was never thrown, and concatenating
                // null yields just "StackTrace: ".
                stringBuilder.Append("StackTrace: " + exception.StackTrace + separator);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Reports the exception through <see cref="Helper.Context"/>, as <c>Context.ReportException(exception, silent)</c> does.
        /// </summary>
        public static Task ReportException(this Exception exception, bool silent = true)
        {
            return Helper.Context.ReportException(exception, silent);
        }
    }
}
