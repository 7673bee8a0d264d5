/*
 * The contract ApiClient fulfils: typed SOAP web-service calls, and file downloads with optional
 * resume, progress reports and cancellation.
 */
using System.Net.Http.Headers;
using Lernplattform.Core;

namespace Lernplattform.API;

public interface IApiClient
{
    Task<T> SendRequest<T>(string wsMethod, List<KeyValuePair<string, string>> parameter,  HttpMethod? httpMethod = null);
    Task DownloadFileWithProgress(string downloadUrl, string saveToFilePath, long fileSize, bool tryToContinue, ProgressCalculator? progressCallback, CancellationToken cancellationToken);
}
