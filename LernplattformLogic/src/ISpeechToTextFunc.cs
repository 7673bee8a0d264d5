/*
 * Declares speech input: listening with an async text callback, and mapping spoken text to an
 * answer index.
 */
namespace Lernplattform.Logic;

public interface ISpeechToTextFunc
{
    Task StartListen(Func<string, Task<bool>> recognitionFunc, CancellationTokenSource cancellationSource);
    int GetVoiceAntwortToIndex(string voiceText, int maxIndex);
}
