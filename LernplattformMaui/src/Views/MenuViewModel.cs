/*
 * Builds the app's flyout menu and keeps its visible entries and selection in step with the rest
 * of the app. CreateMenu makes the master list of entries, and MenuDisplayItems holds only the
 * entries whose IsVisible is true. The Impressum entry is kept apart in Bottom. Two event handlers
 * keep the menu current: a change of GruppenKenzeichen shows or hides the sub-menu entries, and a
 * change of root page moves the highlight to the matching entry. The two commands close the flyout
 * and navigate to the entry that was picked.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using Lernplattform.Maui.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Lernplattform.Maui.Views
{
    public partial class MenuViewModel : BaseViewModel
	{
		#region Constructor
		public MenuViewModel()
		{
			// MenuItems gets an empty list before the event subscription, so
			// GruppenKenzeichenChanged never finds it null, even though the real list is only
			// assigned afterwards.
			MenuDisplayItems = new ();
			MenuItems = new List<MenuItem>();

			Helper.GruppenKenzeichenChanged += GruppenKenzeichenChanged;

			MenuItems = CreateMenu();

			// With the flags set in CreateMenu, five of the nine entries are shown at start:
			// MeineGebiete, Entdecken, Profil, Einstellungen and Bedienungshilfe. The four
			// sub-menu entries stay hidden.
			MenuDisplayItems = new ObservableCollection<MenuItem>(MenuItems.Where(x => x.IsVisible));
			// Bottom is not part of MenuItems, so neither filtering nor visibility toggling
			// touches it, and Navigation_RootPageChanged must check it separately. As in
			// CreateMenu, the theme is read once, and the white and black icons swap between the
			// normal and the selected state.
			Bottom = new MenuItem()
			{
				Title = Translation("ImpressumPage_Title"),
				Icon = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("menu_icon_impressum_white.png") : MauiImage("menu_icon_impressum_black.png"),
				IconSelected = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("menu_icon_impressum_black.png") : MauiImage("menu_icon_impressum_white.png"),
				View = typeof(ImpressumPage),
				ViewModel = typeof(ImpressumViewModel),
				IsVisible = true,
				IsSubMenu = false,
			};
			// From here on, every root page change reported by the navigation service updates the
			// highlight.
			Service<INavigationFunc>().RootPageChanged += Navigation_RootPageChanged;
		}
		#endregion

		#region Methods
		[ObservableProperty] public MenuItem selectedItem;
		/// <summary>
		/// Handlers replace this collection instead of editing it, so the generated property raises
		/// a change notification for the whole list.
		/// </summary>
		[ObservableProperty] public ObservableCollection<MenuItem> menuDisplayItems;
		[ObservableProperty] public  bool bottomSelected;
		[ObservableProperty] public  MenuItem bottom;

		/// <summary>
		/// Master list, hidden entries included; GruppenKenzeichenChanged changes visibility here
		/// and then rebuilds MenuDisplayItems from it.
		/// </summary>
		private List<MenuItem> MenuItems;

		/// <summary>
		/// The order of this list is the order of the menu. Each entry's icons are picked from the
		/// theme in effect when the list is built, so they do not follow a later theme change.
		/// </summary>
		public List<MenuItem> CreateMenu()
		{
			return new List<MenuItem>()
			{
				new MenuItem()
				{
					Title = Translation("MeineGebietePage_Titel"),
					Icon = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("menu_icon_home_white.png") : MauiImage("menu_icon_home_black.png"),
					IconSelected = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("menu_icon_home_black.png") : MauiImage("menu_icon_home_white.png"),
					View = typeof(MeineGebietePage),
					ViewModel = typeof(MeineGebieteViewModel),
					IsVisible = true,
					IsSubMenu = false,
				},
				new MenuItem()
				{
					Title = Translation("LernenPage_Title"),
					Icon = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("menu_icon_weiterlernen_white.png") : MauiImage("menu_icon_weiterlernen_black.png"),
					IconSelected = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("menu_icon_weiterlernen_black.png") : MauiImage("menu_icon_weiterlernen_white.png"),
					View = typeof(LernenPage),
					ViewModel = typeof(LernenViewModel),
					IsVisible = false,
					IsSubMenu = true,
				},
				new MenuItem()
				{
					Title = Translation("PruefungPage_Titel"),
					Icon = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("menu_icon_pruefung_white.png") : MauiImage("menu_icon_pruefung_black.png"),
					IconSelected = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("menu_icon_pruefung_black.png") : MauiImage("menu_icon_pruefung_white.png"),
					View = typeof(PruefungPage),
					ViewModel = typeof(PruefungViewModel),
					IsVisible = false,
					IsSubMenu = true,
				},
				new MenuItem()
				{
					Title = Translation("StatistikPage_Title"),
					Icon = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("menu_icon_statistik_white.png") : MauiImage("menu_icon_statistik_black.png"),
					IconSelected = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("menu_icon_statistik_black.png") : MauiImage("menu_icon_statistik_white.png"),
					View = typeof(StatistikPage),
					ViewModel = typeof(StatistikViewModel),
					IsVisible = false,
					IsSubMenu = true,
				},
				new MenuItem()
				{
					Title = Translation("FragesuchePage_Title"),
					Icon = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("menu_icon_search_white.png") : MauiImage("menu_icon_search_black.png"),
					IconSelected = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("menu_icon_search_black.png") : MauiImage("menu_icon_search_white.png"),
					View = typeof(FragesuchePage),
					ViewModel = typeof(FragesuchePageViewModel),
					IsVisible = false,
					IsSubMenu = true,
				},
				new MenuItem()
				{
					Title = Translation("EntdeckenPage_Titel"),
					Icon = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("menu_icon_warenkorb_white.png") : MauiImage("menu_icon_warenkorb_black.png"),
					IconSelected = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("menu_icon_warenkorb_black.png") : MauiImage("menu_icon_warenkorb_white.png"),
					View = typeof(EntdeckenPage),
					ViewModel = typeof(EntdeckenViewModel),
					Parameter = new Dictionary<string, object> { { "Gebiet", new Database.Gebiet() { obj_id = "3acec41a-c65a-4621-93d0-f15ff2b1cc37" } } },
					IsVisible = true,
					IsSubMenu = false,
				},
				new MenuItem()
				{
					Title = Translation("ProfilPage_Title"),
					Icon = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("menu_icon_profil_white.png") : MauiImage("menu_icon_profil_black.png"),
					IconSelected = Application.Current?.RequestedTheme == AppTheme.Dark ?  MauiImage("menu_icon_profil_black.png") : MauiImage("menu_icon_profil_white.png"),
					View = typeof(ProfilPage),
					ViewModel = typeof(ProfilViewModel),
					IsVisible = true,
					IsSubMenu = false,
				},
				new MenuItem()
				{
					Title = Translation("EinstellungenPage_Title"),
					Icon = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("menu_icon_settings_white.png") : MauiImage("menu_icon_settings_black.png"),
					IconSelected = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("menu_icon_settings_black.png") : MauiImage("menu_icon_settings_white.png"),
					View = typeof(EinstellungenPage),
					ViewModel = typeof(EinstellungenViewModel),
					IsVisible = true,
					IsSubMenu = false,
				},
				new MenuItem()
				{
					Title = Translation("BedienungshilfePage_Title"),
					Icon = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("menu_icon_bedienungshilfe_white.png") : MauiImage("menu_icon_bedienungshilfe_black.png"),
					IconSelected = Application.Current?.RequestedTheme == AppTheme.Dark ? MauiImage("menu_icon_bedienungshilfe_black.png") : MauiImage("menu_icon_bedienungshilfe_white.png"),
					View = typeof(BedienungshilfePage),
					ViewModel = typeof(BedienungshilfeViewModel),
					IsVisible = true,
					IsSubMenu = false,
				},
			};
		}

		/// <summary>
		/// Pages are matched by the Name of their View and ViewModel types, not by instance. For
		/// example, ("ProfilPage", "ProfilViewModel") selects the Profil entry and clears
		/// BottomSelected. If nothing matches, the current selection stays as it is.
		/// </summary>
		private void Navigation_RootPageChanged(object sender, (string, string) value)
		{
			if (MenuItems == null) return;
			// The search runs over MenuItems, not MenuDisplayItems, so a hidden sub-menu entry can
			// still become SelectedItem.
			var menuItem = MenuItems.FirstOrDefault(x => x.View?.Name == value.Item1 && x.ViewModel?.Name == value.Item2);
			if (menuItem != null)
			{
				SelectedItem = menuItem;
				BottomSelected = false;
			}
			// This check runs after the list match, so if both match, the bottom entry wins:
			// SelectedItem is cleared and only BottomSelected stays true.
			if (Bottom?.View?.Name == value.Item1 && Bottom.ViewModel?.Name == value.Item2)
			{
				SelectedItem = null;
				BottomSelected = true;
			}
		}
		/// <summary>
		/// Any value other than GruppenKenzeichen.None shows all four IsSubMenu entries; None hides
		/// them. The old value is not used.
		/// </summary>
		private void GruppenKenzeichenChanged(object sender, (GruppenKenzeichen Old, GruppenKenzeichen New) value)
		{
			for (int i = 0; i < MenuItems.Count; i++)
			{
				if (MenuItems[i].IsSubMenu)
				{
					MenuItems[i].IsVisible = value.New != GruppenKenzeichen.None;
				}
			}
			MenuDisplayItems = new ObservableCollection<MenuItem>(MenuItems.Where(x => x.IsVisible));
		}

		#region RelayCommand
		[RelayCommand]
		public async Task CloseFlyout()
		{
			try
			{
				// Only the first window is checked; if its page is not a MenuLayout, the command
				// does nothing.
				if (Application.Current?.Windows[0].Page is not MenuLayout layout) return;
				layout.IsPresented = false;
			}
			catch (Exception e)
			{
				// Errors are shown in a popup instead of being passed on to the caller of the
				// command.
				await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>() { { "Exception", e } });
			}
		}
		[RelayCommand]
		public async Task MenuSelectedChanged(object obj)
		{
			try
			{
				if (obj is not MenuItem item) return;
				if (item.View == null || item.ViewModel == null) return;
				// The entry's Parameter goes along with the navigation; for Entdecken that is the
				// dictionary holding a "Gebiet" object, and for the other entries it is left
				// unset.
				await Navigation.ChangeRootPage(item.View, item.ViewModel, item.Parameter);
				return;
			}
			catch (Exception e)
			{
				await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>() { { "Exception", e } });
			}
		}
		#endregion
		#endregion
	}
}
