/*
 * An exception that copies every key and value of a dictionary supplied by the caller into its own
 * Data.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Lernplattform.Core
{
    public class InfoException : Exception
    {
        public InfoException(IDictionary data, string? message = null, Exception? innerException = null) : base(message, innerException)
        {
            // A null data argument makes this foreach throw NullReferenceException.
            foreach (DictionaryEntry d in data)
                Data.Add(d.Key, d.Value);
        }
    }
}
