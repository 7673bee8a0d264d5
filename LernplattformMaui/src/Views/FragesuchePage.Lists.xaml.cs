/*
 * Builds in code the part of the question search page that shows two lists: remembered questions
 * with learn and reset buttons, and updated questions under a tappable, collapsible header. Every
 * control binds by path without an explicit source, so lists, selection, commands and visibility
 * all resolve against the BindingContext the returned layout inherits once it sits in the page.
 * ErzeugeLeereListeTrigger supplies the multi-condition triggers that disable or hide buttons when
 * a list count is zero.
 */
using System;
using Microsoft.Maui.Controls;

namespace Lernplattform.Maui.Views
{
    /// <summary>
    /// Die Seite um die Fragen auszuwählen, die der Benutzer lernen will
    /// </summary>
    public partial class FragesuchePage : BasePage
    {
        /// <summary>
        /// Erzeugt die Listen der gemerkten und der aktualisierten Fragen mit ihren Bindungen
        /// </summary>
        private VerticalStackLayout ErzeugeFragenlisten()
        {
            CollectionView gemerkteListe = new CollectionView() { SelectionMode = SelectionMode.Single };
            gemerkteListe.SetBinding(ItemsView.ItemsSourceProperty, "AllGemerkteFragen.ViewList");
            // TwoWay lets a tap write the chosen item back to GemerkteFrageSelected, while the
            // same change also invokes SelectGemerkteFrageCommand.
            gemerkteListe.SetBinding(SelectableItemsView.SelectedItemProperty, "GemerkteFrageSelected", BindingMode.TwoWay);
            gemerkteListe.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, "SelectGemerkteFrageCommand");

            Button gemerkteLernen = new Button();
            // The two triggers share the zero-count condition but expect opposite fold states:
            // with Count 0 and IsUnfolded true the button stays visible but disabled, with Count 0
            // and IsUnfolded false it is hidden. With Count 3 neither fires.
            gemerkteLernen.Triggers.Add(ErzeugeLeereListeTrigger(typeof(Button), "AllGemerkteFragen.Count", "GemerkteFragen.IsUnfolded", true, VisualElement.IsEnabledProperty, false));
            gemerkteLernen.Triggers.Add(ErzeugeLeereListeTrigger(typeof(Button), "AllGemerkteFragen.Count", "GemerkteFragen.IsUnfolded", false, VisualElement.IsVisibleProperty, false));
            gemerkteLernen.SetBinding(Button.CommandProperty, "GemerkteFragenLernenCommand");

            Button gemerkteZuruecksetzen = new Button();
            gemerkteZuruecksetzen.Triggers.Add(ErzeugeLeereListeTrigger(typeof(Button), "AllGemerkteFragen.Count", "GemerkteFragen.IsUnfolded", true, VisualElement.IsEnabledProperty, false));
            gemerkteZuruecksetzen.Triggers.Add(ErzeugeLeereListeTrigger(typeof(Button), "AllGemerkteFragen.Count", "GemerkteFragen.IsUnfolded", false, VisualElement.IsVisibleProperty, false));
            gemerkteZuruecksetzen.SetBinding(Button.CommandProperty, "GemerkteFragenResetCommand");

            Image pfeil = new Image();
            // While UpdatedFragen.IsUnfolded is true the arrow is turned 180 degrees; once it
            // turns false the trigger restores the previous rotation. The value is written as
            // 180.0 because the rotation property holds a double.
            DataTrigger pfeilTrigger = new DataTrigger(typeof(Image)) { Binding = new Binding("UpdatedFragen.IsUnfolded"), Value = true };
            pfeilTrigger.Setters.Add(new Setter() { Property = VisualElement.RotationProperty, Value = 180.0 });
            pfeil.Triggers.Add(pfeilTrigger);

            TapGestureRecognizer kopfTippen = new TapGestureRecognizer();
            kopfTippen.SetBinding(TapGestureRecognizer.CommandProperty, "OpenHeadCommand");
            // The section object itself goes to OpenHeadCommand as parameter, so one command can
            // serve whichever header was tapped.
            kopfTippen.SetBinding(TapGestureRecognizer.CommandParameterProperty, "UpdatedFragen");

            Label kopfText = new Label();
            kopfText.SetBinding(Label.TextProperty, "UpdatedFragen.HeaderText");

            // The star column gives the header text all remaining width, while the auto column is
            // only as wide as the arrow.
            Grid aktualisierteKopf = new Grid()
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                }
            };
            // The recognizer sits on the whole grid, so tapping either the text or the arrow fires
            // the command.
            aktualisierteKopf.GestureRecognizers.Add(kopfTippen);
            aktualisierteKopf.Add(kopfText, 0, 0);
            aktualisierteKopf.Add(pfeil, 1, 0);

            CollectionView aktualisierteListe = new CollectionView() { SelectionMode = SelectionMode.Single };
            aktualisierteListe.SetBinding(ItemsView.ItemsSourceProperty, "AllUpdatedFragen.ViewList");
            aktualisierteListe.SetBinding(SelectableItemsView.SelectedItemProperty, "UpdatedFrageSelected", BindingMode.TwoWay);
            aktualisierteListe.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, "SelectAktualisierteFrageCommand");

            Button aktualisierteLernen = new Button();
            aktualisierteLernen.Triggers.Add(ErzeugeLeereListeTrigger(typeof(Button), "AllUpdatedFragen.Count", "UpdatedFragen.IsUnfolded", true, VisualElement.IsEnabledProperty, false));
            aktualisierteLernen.Triggers.Add(ErzeugeLeereListeTrigger(typeof(Button), "AllUpdatedFragen.Count", "UpdatedFragen.IsUnfolded", false, VisualElement.IsVisibleProperty, false));
            aktualisierteLernen.SetBinding(Button.CommandProperty, "UpdatedFragenLernenCommand");

            VerticalStackLayout aktualisierteInhalt = new VerticalStackLayout()
            {
                Children =
                {
                    aktualisierteListe,
                    aktualisierteLernen
                }
            };
            // List and learn button appear only while the section is unfolded, so folding hides
            // them together.
            aktualisierteInhalt.SetBinding(VisualElement.IsVisibleProperty, "UpdatedFragen.IsUnfolded");

            return new VerticalStackLayout()
            {
                Children =
                {
                    gemerkteListe,
                    gemerkteLernen,
                    gemerkteZuruecksetzen,
                    aktualisierteKopf,
                    aktualisierteInhalt
                }
            };
        }

        /// <summary>
        /// Erzeugt einen Trigger, der greift, wenn die Liste leer ist und der Ausklappzustand dem angegebenen Wert entspricht
        /// </summary>
        private static MultiTrigger ErzeugeLeereListeTrigger(Type zielTyp, string anzahlPfad, string ausgeklapptPfad, bool ausgeklappt, BindableProperty eigenschaft, object wert)
        {
            MultiTrigger trigger = new MultiTrigger(zielTyp);
            // Both conditions must hold at once for the setter to apply, and it is undone as soon
            // as either stops holding. The count must equal the boxed integer 0.
            trigger.Conditions.Add(new BindingCondition() { Binding = new Binding(anzahlPfad), Value = 0 });
            trigger.Conditions.Add(new BindingCondition() { Binding = new Binding(ausgeklapptPfad), Value = ausgeklappt });
            trigger.Setters.Add(new Setter() { Property = eigenschaft, Value = wert });
            return trigger;
        }
    }
}
