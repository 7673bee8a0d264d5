/*
 * Pairs a Tageswert with a lernstand number, each raising change notification when set through its
 * property.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Lernplattform.Database;

namespace Lernplattform.Maui.Views;

public partial class Statistik : ObservableObject
{
    [ObservableProperty]
    public Tageswert tageswert;
    [ObservableProperty]
    public double lernstand;
}
