namespace Lernplattform.Maui.Views;

public partial class LoginPage : BasePage<LoginViewModel>
{
    /// <summary>
    /// Bindings in the XAML resolve against LoginViewModel, the BasePage type argument.
    /// </summary>
    public LoginPage()
    {
        InitializeComponent();
    }
}
