/*
 * An exception that records the given time, or null, under the Time key of Data.
 */
using System;

namespace Lernplattform.Core
{
    public class SyncTimeException : Exception
    {
        public SyncTimeException(int? time = null, string? message = null, Exception? innerException = null) : base(message, innerException)
        {
            Data.Add("Time", time);
        }
    }
}
