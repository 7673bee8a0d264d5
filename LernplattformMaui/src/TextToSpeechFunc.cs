/*
 * Speaks text through MAUI TextToSpeech, forwarding the cancellation token only when one is
 * supplied.
 */
using Lernplattform.Logic;
using Microsoft.Maui.Media;

namespace Lernplattform.Maui;

public class TextToSpeechFunc : ITextToSpeechFunc
{
    public async Task Speak(string text, CancellationToken? cancellationToken = default)
    {
        if (cancellationToken != null) await TextToSpeech.Default.SpeakAsync(text, cancelToken: cancellationToken.Value);
        else await TextToSpeech.Default.SpeakAsync(text);

    }
}
