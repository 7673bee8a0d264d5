namespace Lernplattform.Logic
{
    /// <summary>
    /// Names of the colours the question page reads with Context.GetHexColor; used with nameof only.
    /// </summary>
    public enum Styles
    {
        DMBackground,
        Background,
        DMHighlitedBackground,
        TextColoredBackground,
        GreyedOut,
        Text,
        Button,
        Correct,
        Incorrect,
        HintButton
    }
}

namespace Lernplattform.Logic.Resources
{
    // Keys of the resources the question page loads; used with nameof only.
    internal enum FrageStyle { }
    internal enum TalvoraFont { }
    internal enum JavascriptPackages { }
    internal enum CustomJs { }
}
