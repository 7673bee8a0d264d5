/*
 * Builds the question list for this page and sends the chosen question back to the previous page.
 * On first appearance it reads the ILernenAlgo navigation parameter and matches each listed
 * question with its history entry to set status and mark. It converts each question's BBCode text
 * to plain text, then replaces FrageList once. Errors in either step are shown in an exception
 * popup.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Maui.Views;
using Lernplattform.Logic;
using Lernplattform.Core;
using Plugin.InAppBilling;
using System.Collections.ObjectModel;

namespace Lernplattform.Maui.Views
{
    public partial class FrageListePruefungViewModel : BaseViewModel
    {
        [ObservableProperty]
        public ObservableCollection<FrageItem> frageList = new ObservableCollection<FrageItem>();

        [ObservableProperty]
        private Action<string> goToFrageAction;

        
        public override async Task OnFirstAppearing()
        {
            try
            {
                // A missing parameter and a null value both throw, so both end in the exception
                // popup.
                if (!GetParameterValue("ILernenAlgo", out ILernenAlgo lernenAlgo) || lernenAlgo == null)
                    throw new ArgumentException("No Lernsystem parameter found");

                var converter = Service<IBbCodeConverter>();

                var answerdList = lernenAlgo.GetFrageHistory();


                var liste = lernenAlgo.GetFragenListe();

                Lernalgorithmus[] pruefungsalgos = [
                    Lernalgorithmus.Zufall_ThemenListe_Absolvierung,
                    Lernalgorithmus.Zufall_Alle_Absolvierung
                ];

                // For these two algorithms, items are numbered by their 1-based list position
                // instead of the question's Nr, so the third entry shows "3".
                var isPruefung = pruefungsalgos.Contains(lernenAlgo.Lernalgorithmus);

                List <FrageItem> frageItems = new List<FrageItem>();
                for (int i = 0; i < liste.Count; i++)
                {
                    var (frage, score) = liste[i];

                    // Matching is by obj_id, and the first match wins. With no history entry, the
                    // status stays New and IsMarked is false.
                    var answer = answerdList.FirstOrDefault(y => y.Frage.obj_id == frage.obj_id);


                    var status = FrageLernstatus.New;
                    if (answer != null)
                    {
                        // IsAnswered outranks HasUserInput. An answered entry whose IsCorrect is
                        // not true counts as Wrong.
                        if (answer.IsAnswered)
                        {
                            status = answer?.IsCorrect == true ? FrageLernstatus.Correct : FrageLernstatus.Wrong;
                        }
                        else if (answer.HasUserInput)
                        {
                            status = FrageLernstatus.HasUserInput;
                        }
                    }

                    frageItems.Add(new FrageItem()
                    {
                        FrageId = frage.obj_id,
                        Nummer = (isPruefung ? (i + 1) : frage.Nr).ToString(),
                        Text = await converter.ConvertBBCodeToText(frage.Fragentext),
                        Status = status,
                        IsMarked = answer?.IsFrageMarkiert ?? false,
                    });
                }

                // One assignment raises a single change notification rather than one per item.
                FrageList = new ObservableCollection<FrageItem>(frageItems);
            }
            catch (Exception ex)
            {

                await Navigation.ShowPopupAsync<ExceptionPopup,ExceptionPopupViewModel>(new Dictionary<string, object> { { "Exception", ex } });
            }

        }

        [RelayCommand]
        public async Task SelectedFrage(object selected)
        {
            try
            {
                // A selection that is not a FrageItem is ignored.
                if (selected is not FrageItem item)
                    return;

                // Goes back and passes the question's obj_id under the "GoToFrage" key.
                await Navigation.GoBack(true,
                    new Dictionary<string, object> { { "GoToFrage", item.FrageId } });
            }
            catch (Exception ex)
            {

                await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object> { { "Exception", ex } });
            }

        }

    }
}
