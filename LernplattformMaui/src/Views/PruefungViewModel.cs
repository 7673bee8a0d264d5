using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using Lernplattform.Database;
using Lernplattform.Logic;
using Lernplattform.Logic.Dtos;
using System.Collections.ObjectModel;

namespace Lernplattform.Maui.Views
{
    /// <summary>
    /// ViewModel of <see cref="PruefungPage"/>: the exam rules of the current topic, its last
    /// result, and the start of a new exam.
    /// </summary>
    public partial class PruefungViewModel : BaseViewModel
    {
        // Number of questions: of the last exam, or the topic's exam size before the first one.
        [ObservableProperty] public int anzahlFragen;

        // Correct answers needed to pass.
        [ObservableProperty] public int anzahlFragenRichtig;

        // Correct answers of the last exam.
        [ObservableProperty] public int richtigBeantwortet;

        [ObservableProperty] public string beschreibung = string.Empty;

        // True once the topic has a saved result, which the review buttons need.
        [ObservableProperty] public bool isLastAuswertung;

        [ObservableProperty] public Color letztePruefungBestandenColor = Colors.Transparent;

        [ObservableProperty] public string letztePruefungBestandenText = string.Empty;

        [ObservableProperty] public bool showPruefungsauswahl;

        [ObservableProperty] public PruefungAuswahl? selectedItem;

        protected Thema? CurrentThema;

        protected PruefungAuswertung? LetzteAuswertung;

        protected List<PruefungAuswahl> Pruefungsauswahl = new();

        // The learning system of the last exam's review, on which a question tapped in its list opens.
        protected ILernsystemFunc? AuswertungLernsystem;

        public override async Task OnFirstAppearing()
        {
            try
            {
                CurrentThema = await Service<IAccountFunc>().GetCurrentThema() ?? throw new NoThemaException();
                _ = Task.Run(() => LoadBackgroundImage(CurrentThema));

                Beschreibung = CurrentThema.PruefungBeschreibung;

                // The choice is shown only when the logic offers exam types.
                Pruefungsauswahl = Service<IPruefungFunc>().GetPruefungAuswahl();
                ShowPruefungsauswahl = Pruefungsauswahl.Count > 0;
                SelectedItem ??= Pruefungsauswahl.FirstOrDefault();

                await LoadLetzteAuswertung();
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(
                    new Dictionary<string, object> { { "Exception", ex } });
            }
        }

        /// <summary>
        /// Coming back from an exam shows its result; coming back from the review list with a
        /// tapped question (GoToFrage) opens that question of the review.
        /// </summary>
        public override async Task OnReappearing()
        {
            try
            {
                if (CurrentThema is null) return;
                await LoadLetzteAuswertung();

                if (AuswertungLernsystem != null && GetParameterValue("GoToFrage", out string? goToFrage) && goToFrage != null)
                {
                    // The back step has just started the navigation block; a GoTo within it would be
                    // dropped, so this waits a little longer than the block.
                    await Task.Delay(Helper.Context.GetApplicationInfo<int>(x => x.NavigationBlockTimer) + 100);
                    await Navigation.GoTo<FragePage, FrageViewModel>(true,
                        new Dictionary<string, object>
                        {
                            { "Headline", Translation("PruefungPage_Titel") },
                            { "GoToFrage", goToFrage },
                            { nameof(ILernsystemFunc), AuswertungLernsystem }
                        });
                }
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(
                    new Dictionary<string, object> { { "Exception", ex } });
            }
        }

        protected async Task LoadLetzteAuswertung()
        {
            if (CurrentThema is null) throw new NoThemaException();

            LetzteAuswertung = await Service<IPruefungAuswertungAccess>().GetPruefungAuswertung(CurrentThema.obj_id);
            IsLastAuswertung = LetzteAuswertung != null;

            if (LetzteAuswertung == null)
            {
                // Before the first exam the figures are the topic's rules: a fixed pass count, or
                // else the percentage of the questions, e.g. 30 questions at 75 percent give 22.
                AnzahlFragen = CurrentThema.PruefungAnzFragen;
                AnzahlFragenRichtig = CurrentThema.PruefungKorrekt != 0
                    ? CurrentThema.PruefungKorrekt
                    : Convert.ToInt32(CurrentThema.PruefungAnzFragen * CurrentThema.PruefungKorrektProz / 100d);
                RichtigBeantwortet = 0;
                LetztePruefungBestandenText = Translation("PruefungPage_NotStartedFrameText");
                LetztePruefungBestandenColor = MauiColor("GreyedOut");
                return;
            }

            AnzahlFragen = LetzteAuswertung.AnzahlFragen;
            AnzahlFragenRichtig = LetzteAuswertung.BestandenBei;
            RichtigBeantwortet = LetzteAuswertung.AnzahlFragenRichtig;
            LetztePruefungBestandenText = Translation(LetzteAuswertung.Bestanden ? "PruefungPage_BestandenText" : "PruefungPage_NichtBestandenText");
            LetztePruefungBestandenColor = MauiColor(LetzteAuswertung.Bestanden ? "Correct" : "Incorrect");
        }

        /// <summary>
        /// Starts a new exam of the current topic on the question page.
        /// </summary>
        [RelayCommand]
        public async Task GoToFragePage()
        {
            try
            {
                if (CurrentThema is null) throw new NoThemaException();

                if (CurrentThema.PruefungAktiv != 1)
                {
                    await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new Dictionary<string, object>
                    {
                        { "Headline", Translation("PruefungPage_KeinPruefungHeadline") },
                        { "Message", Translation("PruefungPage_KeinePruefung") },
                        { "TwoButton", false }
                    });
                    return;
                }

                // Exams are part of the full version.
                if (!await Service<IAccountFunc>().IsThemaBought(CurrentThema))
                {
                    await Navigation.ShowPopupAsync<MessagePopup, MessagePopupViewModel>(new Dictionary<string, object>
                    {
                        { "Headline", Translation("PruefungPage_KeineVollversionPruefungHeadline") },
                        { "Message", Translation("PruefungPage_KeineVollversionPruefung") },
                        { "TwoButton", false }
                    });
                    return;
                }

                ILernsystemFunc lernsystem = Service<ILernsystemFunc>();
                await lernsystem.CreateLernsystem(Lernalgorithmus.Pruefung);
                await lernsystem.AddFrageListe(CurrentThema, await Service<IPruefungFunc>().GetNewPruefungsFragen(CurrentThema));
                await Navigation.GoTo<FragePage, FrageViewModel>(true,
                    new Dictionary<string, object>
                    {
                        { "Headline", Translation("PruefungPage_Titel") },
                        { nameof(ILernsystemFunc), lernsystem }
                    });
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(
                    new Dictionary<string, object> { { "Exception", ex } });
            }
        }

        /// <summary>
        /// Shows the questions of the last exam with the answers given.
        /// </summary>
        [RelayCommand]
        public async Task GoToFrageListePage()
        {
            try
            {
                if (LetzteAuswertung is null) return;

                var antworten = await Service<IPruefungAuswertungAccess>().GetPruefungAuswertungAntwort(LetzteAuswertung.obj_id);
                ILernsystemFunc lernsystem = Service<ILernsystemFunc>();
                await lernsystem.CreateLernsystem(Lernalgorithmus.PruefungFinish);
                await lernsystem.AddAuswertung(antworten);
                AuswertungLernsystem = lernsystem;
                await Navigation.GoTo<FrageListePruefungPage, FrageListePruefungViewModel>(true,
                    new Dictionary<string, object>
                    {
                        { "ILernenAlgo", lernsystem.CreateLernalgorythmus() }
                    });
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(
                    new Dictionary<string, object> { { "Exception", ex } });
            }
        }

        /// <summary>
        /// Shows the last exam's result per chapter.
        /// </summary>
        [RelayCommand]
        public async Task GoToKapitelauswertungPage()
        {
            try
            {
                if (LetzteAuswertung is null) return;

                var items = await Service<IPruefungAuswertungAccess>().GetPruefungAuswertungItem(LetzteAuswertung.obj_id);
                await Navigation.GoTo<KapitelauswertungPage, KapitelauswertungViewModel>(true,
                    new Dictionary<string, object>
                    {
                        { "Data", items }
                    });
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(
                    new Dictionary<string, object> { { "Exception", ex } });
            }
        }

        [RelayCommand]
        public async Task OpenPopupPruefungsauswahl()
        {
            try
            {
                var items = new ObservableCollection<SelectItem>(Pruefungsauswahl.Select(x => new SelectItem { Id = x.Id, Name = x.Name, Value = x }));
                var result = await Navigation.ShowPopupAsync<SelectionPopup, SelectionPopupViewModel>(new Dictionary<string, object>
                {
                    { "HeaderText", Translation("PruefungPage_Pruefungsauswahl") },
                    { "ObservableCollection", items },
                    { "SelectItem", items.FirstOrDefault(x => x.Value == SelectedItem) }
                });
                if (result is SelectItem { Value: PruefungAuswahl auswahl })
                {
                    SelectedItem = auswahl;
                }
            }
            catch (Exception ex)
            {
                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(
                    new Dictionary<string, object> { { "Exception", ex } });
            }
        }
    }
}
