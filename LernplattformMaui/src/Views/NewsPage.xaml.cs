/*
 * Defines the news page, whose only behavior is building its XAML-declared layout when
 * constructed.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using Lernplattform.Logic;

namespace Lernplattform.Maui.Views;

public partial class NewsPage : BasePage
{
    public NewsPage()
    {
        InitializeComponent();
    }
}
