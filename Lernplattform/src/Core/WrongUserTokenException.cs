/*
 * A plain exception type that carries only a message and an inner exception.
 */
using System;

namespace Lernplattform.Core
{
    public class WrongUserTokenException: Exception
    {
        public WrongUserTokenException(string? message = null, Exception? innerException = null) : base(message, innerException)
        {
        }
    }
}
