/*
 * Backs an email-change screen: on first appearance it loads the background and prefills Email
 * from the "Email" navigation parameter, and the generated EMailAendern command sends Password and
 * Email to the account service. Exceptions in either path are shown in an exception popup rather
 * than propagating.
 */
using System.Diagnostics.CodeAnalysis;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Lernplattform.Logic;
using Lernplattform.Maui.Services;

namespace Lernplattform.Maui.Views;

internal partial class EMailAendernViewModel : BaseViewModel
{
	[ObservableProperty]
	[NotNull]
	public string email = "";

	[ObservableProperty]
	[NotNull]
	public string password = "";

	[ObservableProperty]
	[NotNull]
	public string fehlerMeldung = "";

	public override async Task OnFirstAppearing()
	{
		try
		{
			LoadBackgroundImage();

			Email = GetParameterValue<string>("Email", out string? value) && value != null ? value : string.Empty;
		}
		catch (Exception ex)
		{
			await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>
				(new() { { "Exception", ex } });
		}
	}

	[RelayCommand]
	public async Task EMailAendern()
	{
		try
		{
			// Only a true result shows the success popup; false leaves the view unchanged without
			// any message.
			if (await Service<IAccountFunc>().ChangeEmail(Password, Email))
			{
				await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new()
					{
						{ "Headline", Translation("InfoPopup_Hinweis") },
						{ "Message", Translation("EMailAendernPage_Success") },
					});
			}
		}
		catch (Exception ex)
		{
			// Only Password is cleared on failure; the entered Email stays.
			Password = string.Empty;
			await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>
				(new() { { "Exception", ex } });
		}
	}
}
