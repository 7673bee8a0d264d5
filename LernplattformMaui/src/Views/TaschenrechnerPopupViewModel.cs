/*
 * View model for a calculator popup. Each button sends a string parameter to the `ITaschenrechner`
 * service, which holds the formula; the view model then reads the formula text back into
 * `Eingabe`. On first appearance it restores the formula, the angle mode and the last result. The
 * angle mode lives in the static `Function.isRad` string, so it is shared outside this popup and
 * survives reopening it. Every entry point catches exceptions and shows them in an
 * `ExceptionPopup` instead of letting them escape.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lernplattform.Core;
using static Lernplattform.Logic.Expression;
using Lernplattform.Maui.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lernplattform.Maui.Views;

public partial class TaschenrechnerPopupViewModel : BaseViewModel
{
    /// <summary>
    /// Formula text exactly as `GetFormel` returns it; it is only ever set from the service.
    /// </summary>
    [ObservableProperty]
    public string eingabe = "";

    /// <summary>
    /// Only set on first appearance and by the "ergebnis" button, so "c" or "undo" leave the
    /// previous result on screen.
    /// </summary>
    [ObservableProperty]
    public string ergebnis = "";

    /// <summary>
    /// Button label that mirrors `Function.isRad` and holds either "deg" or "rad".
    /// </summary>
    [ObservableProperty]  
    public string radDegButton = "deg";

    public override async Task OnFirstAppearing()
    {
        try
        {
            Eingabe = Service<Logic.ITaschenrechner>().GetFormel();
            // Any stored value other than "rad", including an unset one, is shown as "deg" without
            // changing `Function.isRad`.
            RadDegButton = Function.isRad == "rad" ? "rad" : "deg";
            // The "= " prefix is added only when a last result exists, so a fresh calculator shows
            // an empty result line.
            if (!String.IsNullOrEmpty(Service<Logic.ITaschenrechner>().GetLastErgebnis()))
                Ergebnis = "= " + Service<Logic.ITaschenrechner>().GetLastErgebnis();
        }
        catch (Exception ex)
        {
            // The popup receives the exception under the key "Exception".
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>() { { "Exception", ex } });
        }
    }

    [RelayCommand]
    public async Task ToggleRadDeg()
    {
        try
        {
            // The branch goes by the button label, then writes both the label and the static mode
            // so the two stay in step.
            if (RadDegButton == "deg")
            {
                Function.isRad = "rad";
                RadDegButton = "rad";
            }
            else
            {
                Function.isRad = "deg";
                RadDegButton = "deg";
            }
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>() { { "Exception", ex } });
        }
    }

    [RelayCommand]
    public async Task Button(string parameter)
    {
        try
        {
            // The parameter is the command parameter string bound in the view.
            switch (parameter)
            {
                case "quadrat":
                    Service<Logic.ITaschenrechner>().AddQuadrat();
                    break;
                case "wurzel":
                    Service<Logic.ITaschenrechner>().AddWurzel();
                    break;
                case "ln":
                    Service<Logic.ITaschenrechner>().AddLn();
                    break;
                case "log":
                    Service<Logic.ITaschenrechner>().AddLog();
                    break;
                case "()":
                    Service<Logic.ITaschenrechner>().AddKlammer();
                    break;
                // The key names "/" and "*" are passed to the service as the display symbols ÷ and
                // ×.
                case "/":
                    Service<Logic.ITaschenrechner>().AddOperator("÷");
                    break;
                case "*":
                    Service<Logic.ITaschenrechner>().AddOperator("×");
                    break;
                case "-":
                    Service<Logic.ITaschenrechner>().AddOperator("-");
                    break;
                case "+":
                    Service<Logic.ITaschenrechner>().AddOperator("+");
                    break;
                case "pi":
                    Service<Logic.ITaschenrechner>().AddPI();
                    break;
                case "eFunc":
                    Service<Logic.ITaschenrechner>().AddE_Func();
                    break;
                case "xHoch":
                    Service<Logic.ITaschenrechner>().AddX_Hoch();
                    break;
                case "e":
                    Service<Logic.ITaschenrechner>().AddEFunc();
                    break;
                case "ergebnis":
                    // Computes the result from the current formula and prefixes it with "= " for
                    // display.
                    Ergebnis = "= " + Service<Logic.ITaschenrechner>().GetErgebnis();
                    break;
                case "+/-":
                    Service<Logic.ITaschenrechner>().ChangeVorzeichen();
                    break;
                case ",":
                    Service<Logic.ITaschenrechner>().AddKomma();
                    break;
                case "sin":
                    Service<Logic.ITaschenrechner>().AddSinus();
                    break;
                case "cos":
                    Service<Logic.ITaschenrechner>().AddCosinus();
                    break;
                case "c":
                    Service<Logic.ITaschenrechner>().Clear();
                    break;
                case "undo":
                    Service<Logic.ITaschenrechner>().Undo();
                    break;
                default:
                    // Any other parameter is treated as a digit, and a non-numeric string throws
                    // `FormatException`, which the handler below shows.
                    Service<Logic.ITaschenrechner>().AddNummer(Convert.ToInt32(parameter));
                    break;
            }
            
            // Runs after every case, including "ergebnis", but is skipped when a service call
            // throws, leaving the old text displayed.
            Eingabe = Service<Logic.ITaschenrechner>().GetFormel();
        }
        catch (Exception ex)
        {
            await Navigation.ShowPopupAsync<ExceptionPopup, ExceptionPopupViewModel>(new Dictionary<string, object>() { { "Exception", ex } });
        }
    }
}
