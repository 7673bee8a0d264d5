namespace Lernplattform.Maui.Views;

public partial class TaschenrechnerPopup : BasePopup
{
    /// <summary>
    /// Every key sends its CommandParameter to the view model's ButtonCommand; the view model
    /// keeps the formula and the result.
    /// </summary>
    public TaschenrechnerPopup()
    {
        InitializeComponent();
    }
}
