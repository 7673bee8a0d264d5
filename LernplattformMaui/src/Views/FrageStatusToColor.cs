/*
 * Maps a question's learning status (FrageLernstatus) to one of ten configurable values, one light
 * and one dark per status. Convert picks the dark value when the running app's requested theme is
 * Dark and that value is set, and the light value otherwise. ConvertBack turns a Color back into a
 * status by comparing it with each pair. Input that is not a known status, or not a matching
 * Color, falls back to the Wrong pair or the Wrong status.
 */
using System.Globalization;

namespace Lernplattform.Maui.Views;

public class FrageStatusToColor : IValueConverter
{
    /// <summary>
    /// Each status has a Light and a Dark value, typed object so any value the bound target accepts
    /// can be set; a Dark value left null makes Convert use the Light one.
    /// </summary>
    public object NewLight { get; set; }

    public object NewDark { get; set; }

    public object WrongLight { get; set; }

    public object WrongDark { get; set; }

    public object NeedsRepeatedLight { get; set; }

    public object NeedsRepeatedDark { get; set; }

    public object HasUserInputLight { get; set; }

    public object HasUserInputDark { get; set; }

    public object CorrectLight { get; set; }

    public object CorrectDark { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Input that is not a FrageLernstatus, including null, is shown with the Wrong colors,
        // chosen only by the current theme.
        if (value is not FrageLernstatus val)
            return Application.Current?.RequestedTheme == AppTheme.Dark ? this.WrongDark : this.WrongLight;

        // Example: in Dark theme with CorrectDark unset, Correct yields CorrectLight; with
        // CorrectDark set, it yields CorrectDark.
        return val switch
        {
            FrageLernstatus.New => Application.Current?.RequestedTheme == AppTheme.Dark && this.NewDark is not null ? this.NewDark : this.NewLight,
            FrageLernstatus.Wrong => Application.Current?.RequestedTheme == AppTheme.Dark && this.WrongDark is not null ? this.WrongDark : this.WrongLight,
            FrageLernstatus.NeedsRepeated => Application.Current?.RequestedTheme == AppTheme.Dark && this.NeedsRepeatedDark is not null ? this.NeedsRepeatedDark : this.NeedsRepeatedLight,
            FrageLernstatus.HasUserInput => Application.Current?.RequestedTheme == AppTheme.Dark && this.HasUserInputDark is not null ? this.HasUserInputDark : this.HasUserInputLight,
            FrageLernstatus.Correct => Application.Current?.RequestedTheme == AppTheme.Dark && this.CorrectDark is not null ? this.CorrectDark : this.CorrectLight,
            _ => Application.Current?.RequestedTheme == AppTheme.Dark && this.WrongDark is not null ? this.WrongDark : this.WrongLight
        };
    }

    /// <summary>
    /// Pairs are tested in the order New, Wrong, HasUserInput, NeedsRepeated, Correct, so if two
    /// statuses share a value the earlier one is returned; a non-Color value or no match gives
    /// Wrong.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not Color color)
            return FrageLernstatus.Wrong;

        if (color == this.NewLight || color == this.NewDark)
            return FrageLernstatus.New;
        if (color == this.WrongLight || color == this.WrongDark)
            return FrageLernstatus.Wrong;
        if (color == this.HasUserInputLight || color == this.HasUserInputDark)
            return FrageLernstatus.HasUserInput;
        if (color == this.NeedsRepeatedLight || color == this.NeedsRepeatedDark)
            return FrageLernstatus.NeedsRepeated;
        if (color == this.CorrectLight || color == this.CorrectDark)
            return FrageLernstatus.Correct;
        return FrageLernstatus.Wrong;
    }
}
