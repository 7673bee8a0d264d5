/*
 * Declares FragekatalogException and FragenkatalogUpdateException. Both pass only their message
 * and inner exception to Exception and add nothing to Data.
 */
using System;

namespace Lernplattform.Core
{
    public class FragekatalogException : Exception
    {
        public FragekatalogException(int? frageCount = null, string? message = null, Exception? innerException = null) : base(message, innerException)
        {
        }
    }
    public class FragenkatalogUpdateException : Exception
    {
        public FragenkatalogUpdateException(string? message = null, Exception? innerException = null) : base(message, innerException)
        {
        }
    }
}
