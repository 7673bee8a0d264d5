/*
 * Declares speaking a text aloud, with an optional nullable cancellation token.
 */
namespace Lernplattform.Logic;

public interface ITextToSpeechFunc
{
    Task Speak(string text, CancellationToken? cancellationToken = null);
}
