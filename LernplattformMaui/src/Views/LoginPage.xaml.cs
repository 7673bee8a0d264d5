namespace Lernplattform.Maui.Views;

public partial class LoginPage : BasePage
{
    /// <summary>
    /// Bindings in the XAML resolve against LoginViewModel, per x:DataType.
    /// </summary>
    public LoginPage()
    {
        InitializeComponent();
    }
}
