/*
 * Defines a settings switch view and its item model, where toggling asks ValueChangedAction to
 * accept the new IsAktiv value and flips it back if the action returns false.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using static Lernplattform.Core.Helper;

namespace Lernplattform.Maui.Views;

public partial class SettingsOptionSwitch : ContentView
{
	public SettingsOptionSwitch()
	{
		InitializeComponent();
	}
}

public partial class SettingsOptionSwitchItem : SettingsOptionItem
{
	/// <summary>
	/// The generated IsAktiv property raises change notifications, so a revert reaches bound
	/// controls.
	/// </summary>
	[ObservableProperty]
	public bool isAktiv;

	[RelayCommand]
	public async Task Toggled()
	{
		try
		{
			// ValueChanged event triggern und bei Ablehnung
			// den Wert zurücksetzen
			if (ValueChangedAction != null && !await ValueChangedAction.Invoke(IsAktiv))
				IsAktiv = !IsAktiv;
		}
		catch (Exception ex)
		{
			// Failures inside ValueChangedAction are passed to Context.ReportException and leave
			// IsAktiv unchanged.
			await Context.ReportException(ex, true);
		}
	}

	public object Value;
}
