/*
 * Generic wrapper pairing optional data with a sync result type, plus a struct describing one file
 * to download and where to save it.
 */
namespace Lernplattform.Core
{
    public class ApiResponse<T>
    {
        public T? Data { get; set; }

        public WebServiceSyncResultType Type { get; set; }
    }


    public struct FileDownloadInfo
    {
        public string Filename { get; set; }
        public string DownloadPath { get; set; }
        public string SaveToFilePath { get; set; }
        public long FileSize { get; set; }
        public DateTime WebServerCreationDate { get; set; }
    }
}
