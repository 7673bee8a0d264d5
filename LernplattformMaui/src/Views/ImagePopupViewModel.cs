/*
 * Holds the bindable data for an image popup: a headline, the image source, and an optional button
 * with its text and command. The toolkit turns each field into a property that raises change
 * notifications, and MVVMTK0045 is silenced for these field-based declarations.
 */
using Brush = Microsoft.Maui.Controls.Brush;

namespace Lernplattform.Maui.Views;

#nullable enable


using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;

using Lernplattform.Core;
using Lernplattform.Core.Helper;
using Lernplattform.Database;
using Lernplattform.Logic;
using Lernplattform.Maui.ViewModels.Base;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Views;

public partial class ImagePopupViewModel : BaseViewModel
{
#pragma warning disable MVVMTK0045
    [ObservableProperty]
    public string? headline;

    [ObservableProperty]
    public ImageSource imageSource;

    [ObservableProperty]
    public string? buttonText;

    /// <summary>
    /// When this is null, the bound button has no command.
    /// </summary>
    [ObservableProperty]
    public IAsyncRelayCommand? buttonCommand;
#pragma warning restore MVVMTK0045
}
