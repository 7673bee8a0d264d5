/*
 * An exception that stores an API response, its WsMethod and its ErrorMessage in Data. When the
 * response is null, all three values are null.
 */
using System;

namespace Lernplattform.Core
{
    public class ParsingApiDataException : Exception
    {
        public ParsingApiDataException(ApiClientResponse? apiResponse = null, string? message = null, Exception? innerException = null) : base(message, innerException)
        {
            Data.Add("ApiResponse", apiResponse);
            Data.Add("ApiMethod", apiResponse?.WsMethod);
            Data.Add("ApiErrorMessage", apiResponse?.ErrorMessage);
        }
    }
}
