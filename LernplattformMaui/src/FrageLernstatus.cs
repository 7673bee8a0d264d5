/*
 * Five status values, implicitly numbered from zero (New) to four (HasUserInput).
 */
namespace Lernplattform.Maui
{
    public enum FrageLernstatus 
    {
        New,
        Wrong,
        NeedsRepeated,
        Correct,
        HasUserInput
    }
}
