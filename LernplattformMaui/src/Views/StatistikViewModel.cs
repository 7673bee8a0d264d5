/*
 * Backs a statistics page for one topic. On first appearance it picks the topic, measures the
 * usable screen width and builds a pie-chart summary of question scores, while a background task
 * loads daily values for a bar chart. The bar chart shows a seven-day window of those values. The
 * left and right commands move that window by four days through UpdateBarDiagram, which clamps it
 * and sets which arrow buttons show. Two fold-out sections behave as an accordion, and errors are
 * shown in an exception popup rather than passed to the caller.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using Lernplattform.Database;
using Lernplattform.Logic;
using System.Collections.Generic;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Lernplattform.Maui.Views
{
    public partial class StatistikViewModel : BaseViewModel
    {
        [ObservableProperty]
        public DropDownItem balkendiagramm;

        [ObservableProperty]
        public DropDownItem kreisdiagramm;

        [ObservableProperty]
        public bool leftButtonVisible;

        [ObservableProperty]
        public bool rightButtonVisible;


        [ObservableProperty]
        public StatistikKreisDiaItem kreisDiaItem;

        [ObservableProperty]
        public bool isLoadingStatistik;

        [ObservableProperty]
        public List<Tageswert> tageswerte = new List<Tageswert>();

        [ObservableProperty]
        public double deviceWidth;

        /// <summary>
        /// Holds the date as it was requested, before UpdateBarDiagram clamps it; the arrow
        /// commands step from this value.
        /// </summary>
        protected DateTime CurrentBarDate;
        protected Thema CurrentThema;
        protected Lernalgorithmus Lernalgorithmus;
        /// <summary>
        /// Stays null until CalculateScoreBackground finishes; while it is null or empty,
        /// UpdateBarDiagram hides both arrows.
        /// </summary>
        protected List<Tageswert>? AlleTageswerte;

        public override async Task OnFirstAppearing()
        {
            try
            {
                //Get Parameter
                Thema? thema;
                // A "Thema" navigation parameter wins; otherwise the account's current topic is
                // used, and if there is none the thrown exception ends in the popup below.
                if (GetParameterValue("Thema", out thema, true) && thema is not null) CurrentThema = thema;
                else CurrentThema = await Service<IAccountFunc>().GetCurrentThema() ?? throw new ArgumentException("No current thema set");

                var dispatcher = View?.GetDispatcher();
                if (dispatcher is not null)
                {
                    // Width in device-independent units, minus a margin: 1080 px at density 3
                    // gives 360 - 40 = 320. Without a dispatcher the value keeps its default of 0.
                    DeviceWidth = (await dispatcher.DispatchAsync(() => { return DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density - 40; }));
                }

                Balkendiagramm = new DropDownItem() { HeaderText = "Balkendiagramm", IsUnfolded = true};
                Kreisdiagramm = new DropDownItem() { HeaderText = "Kreisdiagramm", IsUnfolded = false};

                // This flag is cleared only in the finally block of CalculateScoreBackground, so
                // it stays set until the bar-chart data has loaded or failed.
                IsLoadingStatistik = true;
                // The algorithm must be loaded before CalculateScoreBackground runs, because that
                // method reads it for both score queries.
                this.Lernalgorithmus = await Service<ISettingsFunc>().GetSetting<Lernalgorithmus>(x => x.Lernalgorithmus, CurrentThema);


                //Kreisdiagramm
                var filterfragen = await Service<IFrageFilterFunc>().FilterFrageList(CurrentThema); //Wird auch unten nochmal verwendet, neuer Call um die Ladezeiten besser gestalten zu können
                // This is a deferred query, so each Contains and Count below enumerates the
                // filtered questions again.
                var filterList = filterfragen.Select(x => x.obj_id);

                // The call is not awaited, so the bar-chart data loads while the pie chart is
                // built below; its errors are handled inside the method.
                CalculateScoreBackground(filterList);

                // A score of 0.98 or more counts as correct, exactly 0 as wrong and anything
                // between as partly correct, so 0.5 is partly correct. A filtered question with no
                // score entry is counted in CountFragen but in none of the three groups.
                var frageScore = (await Service<IFrageScoreAccess>().GetFrageScore(CurrentThema, Lernalgorithmus)).Where(x => filterList.Contains(x.frage_id));
                KreisDiaItem = new StatistikKreisDiaItem()
                {
                    CountFragen = filterList.Count(),
                    Score_Statistik = new FrageScore_Statistik()
                    {
                        FragenCount_Richtig = frageScore.Count(x=> x.Score >= 0.98),
                        FragenCount_Falsch = frageScore.Count(x => x.Score == 0),
                        FragenCount_TeilweiseRichtig = frageScore.Count(x => x.Score > 0 && x.Score < 0.98)
                    }
                };

            }
            catch(Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>() { { "Exception", ex } });
            }
        }

        /// <summary>
        /// Because the method is async void, no caller can await it or catch its exceptions, so it
        /// must handle every error itself.
        /// </summary>
        protected async void CalculateScoreBackground(IEnumerable<string> filterList)
        {
            try
            {
                if (this.CurrentThema is null) throw new NoThemaException();

                //Balkendiagramm
                var scoreInfos = await Service<IScoresAccess>().GetScores(CurrentThema, Lernalgorithmus);
                var scores = scoreInfos.Where(x => filterList.Contains(x.frage_id));
                var frageAnzahl = await Service<IContentFunc>().GetFrageAnzahl(CurrentThema);
                // The daily values are built from the filtered scores and the topic's question
                // count, and the newest seven-day window is shown first.
                AlleTageswerte = Service<IScoreFunc>().CalculateTagesscore(Lernalgorithmus, frageAnzahl, scores);
                UpdateBarDiagram(DateTime.UtcNow);
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>() { { "Exception", ex } });
            }
            finally
            {
                IsLoadingStatistik = false;
            }
        }

        /// <summary>
        /// Toggles the tapped section and closes the other one; tapping the open section closes it,
        /// which leaves both closed.
        /// </summary>
        [RelayCommand]
        public async Task OpenHead(DropDownItem current)
        {
            try
            {
                // A null argument is reported and the command returns without showing the popup.
                if(current == null)
                {
                    await Helper.Context.ReportException(new Exception("current is null"),true);
                    return;
                }
                if (Balkendiagramm is not null && current != Balkendiagramm)
                {
                    Balkendiagramm.IsUnfolded = false;
                }
                if (Kreisdiagramm is not null && current != Kreisdiagramm)
                {
                    Kreisdiagramm.IsUnfolded = false;
                }
                current.IsUnfolded = !current.IsUnfolded;
            }
            catch(Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>() { { "Exception", ex } });
            }
        }

        [RelayCommand]
        public async Task RightButton()
        {
            try
            {
                // Moves the window four days forward; UpdateBarDiagram stops it at today.
                UpdateBarDiagram(CurrentBarDate.AddDays(4));
            }
            catch(Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>() { { "Exception", ex } });
            }
        }
        [RelayCommand]
        public async Task LeftButton()
        {
            try
            {
                // Moves the window four days back; UpdateBarDiagram stops it at the earliest full
                // window.
                UpdateBarDiagram(CurrentBarDate.AddDays(-4));
            }
            catch(Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>() { { "Exception", ex } });
            }
        }

        private void UpdateBarDiagram(DateTime setDate)
        {
            if (AlleTageswerte == null || AlleTageswerte.Count == 0)
            {
                RightButtonVisible = false;
                LeftButtonVisible = false;
                return;
            }

            CurrentBarDate = setDate;
            // The earliest Savetime as a date plus six days, so the leftmost window starts on the
            // first saved day: a first value on day 1 gives minDate day 7 and a window of days 1
            // to 7.
            DateTime minDate = AlleTageswerte.Min(x => x.Savetime).ToDateTime().AddDays(6).Date;
            // Today is clamped first and minDate second. If all data lies within the last six
            // days, today is still on or before minDate, so both arrows hide and the window starts
            // on the first saved day.
            if (setDate.Date >= DateTime.UtcNow.Date)
            {
                setDate = DateTime.UtcNow.Date;
                RightButtonVisible = false;

            }
            else
            {
                RightButtonVisible = true;
            }
            if(setDate.Date <= minDate)
            {
                setDate = minDate;
                LeftButtonVisible = false;
            }
            else
            {
                LeftButtonVisible = true;
            }

            // Window is the seven days ending at setDate's day, compared as Unix seconds; e.g.
            // setDate on day 10 covers midnight of day 4 through midnight of day 10.
            Tageswerte = new List<Tageswert>(AlleTageswerte.Where(x => x.Savetime >= setDate.Date.AddDays(-6).ToUnixTimeSeconds() && x.Savetime <= setDate.Date.ToUnixTimeSeconds()));
        }

        [RelayCommand]
        public async Task AusfuehrlicheStatistik(object item)
        {
            try
            {
                // Fragen des Themas öffnen. ThemaHeadline zum anzeigen bestimmen, ShowBack. Thema als Filter übergeben.
                if (this.CurrentThema is null) throw new NoThemaException();
                // Opens the question list filtered to the current topic, with a translated
                // headline.
                await Navigation.GoTo<FrageListePage, FrageListeViewModel>(true, new Dictionary<string, object>()
                {
                    { "Headline", Translation("FrageListePage_ThemaHeadline") },
                    { "Thema", CurrentThema}
                });
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>() { { "Exception", ex } });
            }
        }
    }
}
