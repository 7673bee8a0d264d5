/*
 * Declares NoFullVersionException, NoInternetException and NonReportableException. Each derives
 * directly from Exception, so catching one does not catch the others.
 */
using System;

namespace Lernplattform.Core
{
    public class NoFullVersionException : Exception
    {
        public NoFullVersionException(string? message = null, Exception? innerException = null) : base(message, innerException)
        {
        }
    }
    public class NoInternetException : Exception
    {
        public NoInternetException(string? message = null, Exception? innerException = null) : base(message, innerException)
        {
        }
    }
    public class NonReportableException : Exception
    {
        public NonReportableException(string? message = null, Exception? innerException = null) : base(message, innerException)
        {
        }
    }

}
