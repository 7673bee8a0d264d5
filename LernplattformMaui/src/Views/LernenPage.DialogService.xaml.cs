using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Messaging;
using Lernplattform.Core.Enums;
using Lernplattform.Maui.Base;
using Lernplattform.Maui.Base.Messages;
using Lernplattform.Maui.Base.ViewModels;
using Lernplattform.Maui.Logic.Dialogs;

namespace Lernplattform.Maui.Views;

/// <summary>
/// Partialclass von <see cref="LernenPage"/>
/// </summary>
public partial class LernenPage : BasePage
{
    /// <summary>
    /// <see cref="DialogService"/> für die Anzeige der Oberfläche
    /// </summary>
    public DialogService DialogService { get; } = ServiceLocator.Instance.Resolve<DialogService>();
}
