/*
 * A plain exception type that adds nothing beyond a message and an inner exception.
 */
using System;

namespace Lernplattform.Core
{
    public class InvalidInputException : Exception
    {
        public InvalidInputException(string? message = null, Exception? innerException = null) : base(message, innerException)
        {
        }
    }
}
