/*
 * Turns recognised speech phrases into zero-based answer indices for a question. The lookup uses a
 * fixed table of letters, digits and German number words, with or without the "Antwort" prefix,
 * and rejects any index outside the answers the question actually has.
 */
using CommunityToolkit.Maui.Media;
using Lernplattform.Logic;

namespace Lernplattform.Maui;

public class SpeechToTextFunc : ISpeechToTextFunc
{
    public async Task StartListen(Func<string, Task<bool>> recognitionFunc, CancellationTokenSource cancellationSource)
    {
    }

    /// <summary>
    /// Keys are matched exactly and case-sensitively by the default comparer, so "antwort a" or "A"
    /// find nothing; only the first ten answers can be reached by voice.
    /// </summary>
    private static readonly Dictionary<string, int> voiceToIndex = new Dictionary<string, int>
    {
        // Kleinbuchstaben und Zahlen für Antworten 1–10
        { "a", 0 },{ "1", 0 },{ "eins", 0 },{ "Antwort a", 0 },    { "Antwort 1", 0 },    { "Antwort eins", 0 },
        { "b", 1 },{ "2", 1 },{ "zwei", 1 },{ "Antwort b", 1},    { "Antwort 2", 1},    { "Antwort zwei", 1},
        { "c", 2 },{ "3", 2 },{ "drei", 2 },{ "Antwort c", 2 },    { "Antwort 3", 2 },    { "Antwort drei", 2 },
        { "d", 3 },{ "4", 3 },{ "vier", 3 },{ "Antwort d", 3 },    { "Antwort 4", 3 },    { "Antwort vier", 3 },
        { "e", 4 },{ "5", 4 },{ "fünf", 4 },{ "Antwort e", 4},    { "Antwort 5", 4},    { "Antwort fünf", 4},
        { "f", 5 },{ "6", 5 },{ "sechs", 5 },{ "Antwort f", 5 },    { "Antwort 6", 5 },    { "Antwort sechs", 5 },
        { "g", 6 },{ "7", 6 },{ "sieben", 6 },{ "Antwort g", 6},    { "Antwort 7", 6},    { "Antwort sieben", 6},
        { "h", 7 },{ "8", 7 },{ "acht", 7 },{ "Antwort h", 7 },    { "Antwort 8", 7 },    { "Antwort acht", 7 },
        { "i", 8 },{ "9", 8 },{ "neun", 8 },{ "Antwort i", 8},    { "Antwort 9", 8},    { "Antwort neun", 8},
        { "j", 9 },{ "10", 9 },{ "zehn", 9 },{ "Antwort j", 9 },    { "Antwort 10", 9 },    { "Antwort zehn", 9 }
    };

    /// <summary>
    /// Returns -1 both for an unknown phrase and for an answer the question doesn't have, so
    /// callers only need one check; a null voiceText makes TryGetValue throw ArgumentNullException.
    /// </summary>
    public int GetVoiceAntwortToIndex(string voiceText, int maxIndex)
    {
        if (!voiceToIndex.TryGetValue(voiceText, out int foundIndex)) return -1;
        // maxIndex acts as an exclusive bound, which is the number of answers. Example: "drei"
        // maps to 2, so with maxIndex 3 the result is 2, but with maxIndex 2 it is -1.
        if (foundIndex >= maxIndex) return -1;

        return foundIndex;
    }



    private void Default_RecognitionResultUpdated(object? sender, SpeechToTextRecognitionResultUpdatedEventArgs e)
    {

    }

    private void Default_RecognitionResultCompleted(object? sender, SpeechToTextRecognitionResultCompletedEventArgs e)
    {

    }

    private void Default_StateChanged(object? sender, SpeechToTextStateChangedEventArgs e)
    {
    }
}
