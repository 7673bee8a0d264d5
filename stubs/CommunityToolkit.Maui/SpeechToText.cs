// Stand-in for CommunityToolkit.Maui's speech-to-text event args: SpeechToTextFunc only names them as handler parameter types and calls no speech service.
namespace CommunityToolkit.Maui.Media;

public class SpeechToTextRecognitionResultUpdatedEventArgs : EventArgs { }

public class SpeechToTextRecognitionResultCompletedEventArgs : EventArgs { }

public class SpeechToTextStateChangedEventArgs : EventArgs { }
