/*
 * Holds one web service call's method name, raw HTTP response, parsed XML body and error text;
 * both response objects may stay null.
 */
using System.Net.Http;
using System.Xml.Linq;

namespace Lernplattform.Core
{
    public class ApiClientResponse
    {
        public string WsMethod { get; set; } = string.Empty;

        public HttpResponseMessage? HttpResponseMessage { get; set; }

        public XDocument? XmlResponse { get; set; }

        public string ErrorMessage { get; set; } = string.Empty;
    }
}
