/*
 * Code-behind for GebietInfoPopup; its constructor does nothing but load the XAML layout.
 */
using CommunityToolkit.Maui.Views;

using Lernplattform.Logic;
using Lernplattform.Core;

using System.Diagnostics.CodeAnalysis;

namespace Lernplattform.Maui.Views;

public partial class GebietInfoPopup : BasePopup
{
	public GebietInfoPopup()
	{
		InitializeComponent();
    }
}
