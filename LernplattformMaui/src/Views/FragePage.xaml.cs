namespace Lernplattform.Maui.Views;

public partial class FragePage : BasePage
{
	/// <summary>
	/// Bindings need a FrageViewModel as BindingContext, per x:DataType; the question itself is
	/// rendered in the HybridWebView.
	/// </summary>
	public FragePage()
	{
		InitializeComponent();
	}
}
