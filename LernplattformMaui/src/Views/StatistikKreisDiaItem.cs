/*
 * Pairs a question count with a FrageScore_Statistik, both raising change notification for bound
 * views.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Lernplattform.Database;

namespace Lernplattform.Maui.Views;

public partial class StatistikKreisDiaItem : ObservableObject
{
    [ObservableProperty]
    public int countFragen;
    [ObservableProperty]
    public FrageScore_Statistik score_Statistik;
}
