/*
 * An exception that stores the given Thema object itself, or null, under the Thema key of Data.
 */
using System;

namespace Lernplattform.Core
{
    public class WrongDataException : Exception
    {
        public WrongDataException(Thema? thema = null, string? message = null, Exception? innerException = null) : base(message, innerException)
        {
            Data.Add("Thema", thema);
        }
    }
}
