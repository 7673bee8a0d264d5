/*
 * Sends SOAP requests to the learning platform's web service, turns the XML replies into typed
 * results, and downloads files with resume support and progress reports. The constructor reads
 * retry, delay and timeout settings from the application info and builds two HttpClients, each
 * with its own Polly retry policy. SendRequest has RequestBuilder make the request, which wraps
 * the body from GetXmlBody in the SOAP envelope. It then checks the reply for a server error text
 * and hands it to ParseXDocument for conversion.
 */
using System.Net.Http.Headers;
using System.Security;
using System.Text;
using System.Xml.Linq;
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Polly;
// ReSharper disable UnusedMember.Global

namespace Lernplattform.API;

public class ApiClient : IApiClient
{
    /// <summary>
    /// SOAP 1.1 envelope; string.Format puts the method element into the {0} slot of the body.
    /// </summary>
    const string Soap_Envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>{0}</soap:Body></soap:Envelope>";
    
    protected HttpClient ApiRequestClient;
    protected HttpClient FileDownloadClient;
    protected Polly.Retry.AsyncRetryPolicy<HttpResponseMessage> ApiRequestPolicy;
    protected Polly.Retry.AsyncRetryPolicy FileDownloadPolicy;

    public ApiClient()
    {
        var hRetryDelay = Helper.Context.GetApplicationInfo(x => x.SecondsBetweenHttpRequestRetry);
        var hRetryCount = Helper.Context.GetApplicationInfo(x => x.HttpRetryAttempts);
        var hTimout = Helper.Context.GetApplicationInfo(x => x.HttpClientTimeout);
        // Retries on any HTTP status of 400 or above and on HttpRequestException, waiting the same
        // configured delay each time. Once the attempts run out, the last response is still
        // returned, so SendRequest goes on to read its body.
        ApiRequestPolicy = Policy.HandleResult<HttpResponseMessage>(r => (int)r.StatusCode >= 400)
            .Or<HttpRequestException>()
            .WaitAndRetryAsync(hRetryCount, _ => TimeSpan.FromSeconds(hRetryDelay));
        // Downloads retry only on HttpRequestException and always up to three times, whatever the
        // configured attempt count.
        FileDownloadPolicy = Policy
            .Handle<HttpRequestException>()
            .WaitAndRetryAsync(3, _ => TimeSpan.FromSeconds(hRetryDelay));
        ApiRequestClient = new HttpClient { Timeout = TimeSpan.FromSeconds(hTimout)};
        FileDownloadClient = new HttpClient { Timeout = TimeSpan.FromSeconds(hTimout)};
    }
    
    /// <summary>
    /// Completes at once when tryToContinue is set and the local file already has exactly fileSize
    /// bytes.
    /// </summary>
    public async Task DownloadFileWithProgress(string downloadUrl, string saveToFilePath, long fileSize, bool tryToContinue, ProgressCalculator? progressCallback, CancellationToken cancellationToken) =>
        await FileDownloadPolicy.ExecuteAsync(async () =>
        {
            progressCallback?.Report(0, "FileDownload_Download");
            long downloadedBytes = 0;
            if (File.Exists(saveToFilePath) && tryToContinue)
            {
                var localFileSize = new FileInfo(saveToFilePath).Length;
                if (localFileSize == fileSize)
                    return;
                // Resume point. For example, with fileSize 1000 and 400 bytes on disk, progress
                // starts at 40 and the Range header asks for bytes 400 to 1000.
                downloadedBytes = localFileSize;
            }
            progressCallback?.Report((int)(downloadedBytes * 100 / fileSize));
            FileDownloadClient.DefaultRequestHeaders.Range = new RangeHeaderValue(downloadedBytes, fileSize);
     
            using Stream? stream = await FileDownloadClient.GetStreamAsync(downloadUrl, cancellationToken);
            // Opened with Append so that the ranged bytes are written after the part already on
            // disk.
            using var fileStream = new FileStream(saveToFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            var buffer = new byte[8192];
            while (await stream.ReadAsync(buffer, cancellationToken) is var bytesRead && bytesRead > 0)
            {
                await fileStream.WriteAsync(buffer.AsMemory(0, bytesRead), cancellationToken);
                    downloadedBytes += bytesRead;
                    progressCallback?.Report((int)(downloadedBytes * 100 / fileSize));
                    // Cancellation is checked after each chunk is written, so the bytes of that
                    // chunk stay in the file.
                    cancellationToken.ThrowIfCancellationRequested();
                }
        }
    );

    /// <summary>
    /// T must be one of the types ParseXDocument supports. Any other type only fails after the
    /// request has been sent and the reply parsed.
    /// </summary>
    public virtual async Task<T> SendRequest<T>(string wsMethod, List<KeyValuePair<string, string>> parameter, HttpMethod? httpMethod = null)
    {
        var result = new ApiClientResponse() { WsMethod = wsMethod };
        result.HttpResponseMessage =
            await ApiRequestPolicy.ExecuteAsync(async () =>
            {
                var requestMessage = await RequestBuilder(wsMethod, parameter, httpMethod);
                return await ApiRequestClient.SendAsync(requestMessage);
            });

        var httpContent = result.HttpResponseMessage?.Content;
        if (httpContent == null)
            throw new ParsingApiDataException(result, "Http content is null");
        var content = await httpContent.ReadAsStringAsync();
        if (content == null)
            throw new ParsingApiDataException(result, "Http response is null");
        result.XmlResponse = XDocument.Parse(content);
        if (result.XmlResponse?.Root?.Value == null)
            throw new ParsingApiDataException(result, "XML response is null");
        // The service reports failures as a root text starting with "Error" rather than through
        // the HTTP status.
        if (result.XmlResponse.Root.Value.StartsWith("Error"))
        {
            var s = result.XmlResponse.Root.Value;
            // Drops the first seven characters. For example, "Error: UT fehlt!" becomes "UT
            // fehlt!". A text of eight characters or fewer is kept whole.
            if (s.Length > 8)
                s = s.Remove(0, 7);
            // These two messages become WrongUserTokenException. Every other error text becomes
            // LernplatformApiException, carrying the method and parameters.
            if (s.Contains("UT fehlt!"))
                throw new WrongUserTokenException(s);
            if (s.Contains("Benutzer nicht vorhanden!"))
                throw new WrongUserTokenException(s);
            throw new LernplatformApiException(wsMethod, parameter, s);
        }
        return ParseXDocument<T>(result);
    }

    /// <summary>
    /// Any failure here, including an unsupported T, is rethrown as ParsingApiDataException with
    /// the response attached.
    /// </summary>
    static T ParseXDocument<T>(ApiClientResponse response)
    {
        try
        {
            var doc = response.XmlResponse;
            ArgumentNullException.ThrowIfNull(doc);
            ArgumentNullException.ThrowIfNull(doc.Root);

            object? value = null;
            if (typeof(T) == typeof(string))
                value = doc.Root.Value.Trim();
            else if (typeof(T) == typeof(List<string>))
                value = doc.Root.DescendantNodes()
                    .Where(x => x is XText && x.Parent?.Name.LocalName == "string")
                    .Cast<XText>()
                    .Select(x => x.Value.Trim()).ToList();
            else if (typeof(T) == typeof(bool))
                value = doc.Root.Value.Trim().ToLower() is "ok" or "true";
            else if (typeof(T) == typeof(XDocument))
                value = doc;
            else
                throw new NotImplementedException("ParseXDocument type " + typeof(T).Name + " not supported");
            return (T)value;
        }
        catch (Exception e)
        {
            throw new ParsingApiDataException(response, e.Message, e);
        }
    }

    /// <summary>
    /// Runs again on each retry, so the URL, version and user token are read fresh for every
    /// attempt.
    /// </summary>
    protected virtual async Task<HttpRequestMessage> RequestBuilder(string wsMethod, List<KeyValuePair<string, string>> parameter, HttpMethod? httpMethod = null)
    {
        var webApiUrl = Helper.Context.GetApplicationInfo(x => x.WebApiUrl);
        if (string.IsNullOrWhiteSpace(webApiUrl))
            throw new Exception("No or wrong WebApiUrl is set in ApplicationInfo");
        var version = Helper.Context.GetApplicationInfo(x => x.Version);
        if (string.IsNullOrWhiteSpace(version))
            throw new Exception("No Version is set in ApplicationInfo");
        var userToken = await Helper.Context.GetService<ISettingsFunc>().GetSetting<string>(x => x.UserToken);
        // The token is appended to a copy, so the caller's list stays as it is on each call and on
        // each retry, and sUT is sent once.
        if (!string.IsNullOrWhiteSpace(userToken))
            parameter = [.. parameter, new KeyValuePair<string, string>("sUT", userToken)];
        // A null method falls back to POST.
        httpMethod ??= HttpMethod.Post;
        return new HttpRequestMessage
            {
                Method = httpMethod,
                RequestUri = new Uri(webApiUrl),
                Content = new StringContent(string.Format(Soap_Envelope, GetXmlBody(wsMethod, parameter)), Encoding.UTF8, "text/xml"),
                Headers =
                {
                    { "SOAPAction", $"http://www.learnservice.example/WS/{wsMethod}" },
                    { "appVersion", version }
                }
            };
    }

    /// <summary>
    /// Builds the method element in the service namespace with one child per parameter, in list
    /// order. Only the values are XML-escaped. For example, ("user", "a&amp;b") becomes
    /// &lt;user&gt;a&amp;amp;b&lt;/user&gt;.
    /// </summary>
    protected virtual string GetXmlBody(string wsMethod, List<KeyValuePair<string, string>> parameter)
    {
        var result = $"<{wsMethod} xmlns=\"http://www.learnservice.example/WS/\"> ";
        for (var i = 0; i < parameter.Count; i++)
            result += $"<{parameter[i].Key}>{SecurityElement.Escape(parameter[i].Value)}</{parameter[i].Key}> ";
        return result + $"</{wsMethod}>";
    }
}
