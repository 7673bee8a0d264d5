/*
 * An exception that carries a failed query and its parameters in Data.
 */
using System;

namespace Lernplattform.Core
{
    public class DatabaseException : Exception
    {
        public DatabaseException(string? query = null, object[]? param = null, string? message = null, Exception? innerException = null) : base(message, innerException)
        {
            param ??= [];
            Data.Add("Query", query);
            // Each parameter gets its own key by position, so two values become Param 0 and Param
            // 1.
            for (var i = 0; i < param.Length; i++)
            {
                Data.Add($"Param {i}", param[i]);
            }
        }
    }
}
