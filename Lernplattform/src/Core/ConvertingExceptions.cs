/*
 * Defines three exception types that pass the message and inner exception to Exception and add
 * diagnostic context to Data. That context is either the converted text or regex match, the parsed
 * strings, or the API method with its parameters and a status derived from the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Lernplattform.Core
{
    public class BBCodeConverterException : Exception
    {
        /// <summary>
        /// Both constructors take only optional parameters, so callers must pass a first argument
        /// typed as Match or string for the compiler to pick one. Capture values are joined with
        /// '|', and null is stored when no match is given.
        /// </summary>
        public BBCodeConverterException(Match? match = null, string? message = null, Exception? innerException = null) : base(message, innerException)
        {
            Data.Add("RegexMatch", match != null ? string.Join("|", match.Captures.Select(x => x.Value)) : null);
        }
        public BBCodeConverterException(string? inputText = null, string? message = null, Exception? innerException = null) : base(message, innerException)
        {
            Data.Add("InputText", inputText);
        }
    }
    public class ObjectParserException : Exception
    {
        public ObjectParserException(string[]? convertionData = null, string? message = null, Exception? innerException = null) : base(message, innerException)
        {
            // A null array becomes an empty one, so InputString is then stored as an empty string.
            convertionData ??= [];
            Data.Add("InputString", string.Join("|", convertionData));
        }
    }
    public class LernplatformApiException : Exception
    {
        public ApiStatus Status { get; set; }
        public LernplatformApiException(string? wsMethod = null, List<KeyValuePair<string, string>>? parameter = null, string? message = null, Exception? innerException = null) : base(message, innerException)
        {
            parameter ??= [];
            // The message is compared exactly and case-sensitively against three strings. Any
            // other message, including null, yields ApiStatus.None.
            Status = message switch
            {
                "Aufrufkontingent aufgebraucht!" => ApiStatus.Aufrufkontingent,
                "Fragenupdates stehen zur Zeit nicht zur Verfügung!" => ApiStatus.NoFragenupdate,
                "Lernstandsynchronisation nur in der Vollversion." => ApiStatus.NeedVollversion,
                _ => ApiStatus.None
            };
            Data.Add("ApiMethod", wsMethod);
            Data.Add("ApiStatus", Status);
            // Data.Add throws ArgumentException on a repeated key. A parameter named ApiMethod or
            // ApiStatus, or two parameters with the same key, therefore fail inside this
            // constructor.
            foreach (var entry in parameter)
                Data.Add(entry.Key, entry.Value);
        }
    }
}
