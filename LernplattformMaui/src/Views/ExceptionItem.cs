/*
 * Plain data describing an error to show; its properties raise no change notifications, so edits
 * after binding go unseen.
 */
namespace Lernplattform.Maui.Views;

public class ExceptionItem
{
    public string Headline { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string ErrorInfo { get; set; } = string.Empty;
    public bool IsReportable { get; set; }
    public Action? Action { get; set; }
}
