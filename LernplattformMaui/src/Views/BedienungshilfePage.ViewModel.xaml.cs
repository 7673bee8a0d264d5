/*
 * Drives a help page made of seven collapsible sections and an external link. OnFirstAppearing
 * creates one DropDownItem per section with a translated header. The generated OpenHeadCommand
 * makes the sections behave as an accordion: opening one folds all the others. ClickLink reads the
 * client website from the application info and opens it in the system browser. Each of the three
 * methods catches any exception and shows it in an ExceptionPopup rather than letting it escape.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Xaml;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Lernplattform.Maui.Views;

[XamlFilePath("Views\\Pages\\BedienungshilfePage\\BedienungshilfePage.xaml")]
public partial class BedienungshilfePage : BasePage
{
}


public partial class BedienungshilfeViewModel : BaseViewModel
{
    /// <summary>
    /// [ObservableProperty] generates a public property from each of these seven fields, for
    /// example GebieteFreischalten, and the methods below use those properties. The fields stay
    /// null until OnFirstAppearing runs.
    /// </summary>
    [ObservableProperty]
    public DropDownItem gebieteFreischalten;

    [ObservableProperty]
    public DropDownItem meineGebiete;

    [ObservableProperty]
    public DropDownItem lernalgo;

    [ObservableProperty]
    public DropDownItem statistik;

    [ObservableProperty]
    public DropDownItem fragesuche;

    [ObservableProperty]
    public DropDownItem lernstand;

    [ObservableProperty]
    public DropDownItem schulmodus;

    public override async Task OnFirstAppearing()
    {
        try
        {
            // Assigning through the generated properties raises change notifications, so replacing
            // a section is visible to observers.
            GebieteFreischalten = new DropDownItem
            {
                HeaderText = Translation("BedienungshilfePage_GebieteFreischalten")
            };

            MeineGebiete = new DropDownItem
            {
                HeaderText = Translation("BedienungshilfePage_MeineGebiete")
            };

            Lernalgo = new DropDownItem
            {
                HeaderText = Translation("BedienungshilfePage_Lernalgo")
            };

            Statistik = new DropDownItem
            {
                HeaderText = Translation("BedienungshilfePage_Statistik")
            };

            Fragesuche = new DropDownItem
            {
                HeaderText = Translation("BedienungshilfePage_Fragensuche")
            };

            Lernstand = new DropDownItem
            {
                HeaderText = Translation("BedienungshilfePage_Lernstand")
            };

            // Only this last section turns on BottomLineVisible.
            Schulmodus = new DropDownItem
            {
                HeaderText = Translation("BedienungshilfePage_Schulmodus"),
                BottomLineVisible = true
            };
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object> { { "Exception", ex } });
        }
    }

    [RelayCommand]
    public async Task OpenHead(DropDownItem current)
    {
        try
        {
            // Each section is compared with the tapped item. Null sections are skipped, so the
            // command works even before OnFirstAppearing has set them.
            if (current != GebieteFreischalten && GebieteFreischalten != null)
            {
                GebieteFreischalten.IsUnfolded = false;
            }

            if (current != MeineGebiete && MeineGebiete != null)
            {
                MeineGebiete.IsUnfolded = false;
            }

            if (current != Lernalgo && Lernalgo != null)
            {
                Lernalgo.IsUnfolded = false;
            }

            if (current != Statistik && Statistik != null)
            {
                Statistik.IsUnfolded = false;
            }

            if (current != Fragesuche && Fragesuche != null)
            {
                Fragesuche.IsUnfolded = false;
            }

            if (current != Lernstand && Lernstand != null)
            {
                Lernstand.IsUnfolded = false;
            }

            if (current != Schulmodus && Schulmodus != null)
            {
                Schulmodus.IsUnfolded = false;
            }

            // The toggle runs after the loop, so tapping an open section closes it and tapping a
            // closed one leaves it as the only open section. A null current throws here and ends
            // up in the popup.
            current.IsUnfolded = !current.IsUnfolded;
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object> { { "Exception", ex } });
        }
    }

    [RelayCommand]
    public async Task ClickLink()
    {
        try
        {
            var link = Context.GetApplicationInfo<string?>(x => x.MandantWebsite);

            // Null, empty and whitespace-only values become an exception, which the catch below
            // shows like any other failure.
            if (string.IsNullOrWhiteSpace(link))
            {
                throw new Exception($"No or wrong MandantWebsite is set in ApplicationInfo");
            }

            // A value that is not an absolute URI makes the Uri constructor throw, and that error
            // reaches the same popup.
            await Browser.Default.OpenAsync(new Uri(link));
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object> { { "Exception", ex } });
        }
    }
}
