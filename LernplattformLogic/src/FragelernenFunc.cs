/*
 * Stores a learning context, a display density and a dark-mode flag, then uses them for two jobs:
 * creating the renderer that fits a question type, and building the HTML shell page that questions
 * are shown in. GetBaseHtml looks up palette colours and swaps some of them in dark mode. It loads
 * the stylesheet, the font bytes, the script packages and the custom script from resources, reads
 * one user setting and one application flag, and joins everything into a single document string.
 * SetContext has to run before both methods, because until then the fields keep their defaults: a
 * null context, zero density and light mode.
 */
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.Database;
using Lernplattform.Logic.Service.Fragelernen.Fragetyp;
using System.Globalization;

namespace Lernplattform.Logic
{
    /// <summary>
    /// Holds the learning context and display settings, creates the renderer for each question type
    /// and builds the shared HTML page.
    /// </summary>
    public class FragelernenFunc : BasisFunc, IFragelernenFunc
    {
        /// <summary>
        /// Handed unchanged to every renderer; it is a different member from Context (capital C),
        /// which GetBaseHtml reads colours and resources from.
        /// </summary>
        protected Lernalgorithmus context;
        /// <summary>
        /// Only used to scale the multiple-choice padding: a density of 2.0 gives 1.035 * 2 = 2.07,
        /// so the CSS variable becomes 2.07%.
        /// </summary>
        protected double displayDensity;
        /// <summary>
        /// Chooses the palette entries below and is also written into the page as the JavaScript
        /// global darkMode.
        /// </summary>
        protected bool darkMode;

        /// <summary>
        /// Must be called before GetFragetypAlgo or GetBaseHtml, as both read these fields.
        /// </summary>
        public void SetContext(Lernalgorithmus context, double displayDensity, bool darkMode)
        {
            this.context = context;
            this.displayDensity = displayDensity;
            this.darkMode = darkMode;
        }

        /// <summary>
        /// Each call builds a new renderer from the current field values, so a later SetContext
        /// call does not change renderers that were already returned; FragenTyp.Unknown falls
        /// through to the default branch.
        /// </summary>
        public IFragetypAlgo GetFragetypAlgo(FragenTyp fragenTyp)
        {
            switch (fragenTyp)
            {
                case FragenTyp.MultipleChoice:
                    return new MultipleChoiceAlgo(context, displayDensity, darkMode);
                case FragenTyp.Freitext:
                    return new FreitextAlgo(context, displayDensity, darkMode);
                case FragenTyp.Input:
                    return new InputAlgo(context, displayDensity, darkMode);
                case FragenTyp.Select:
                    return new SelectAlgo(context, displayDensity, darkMode);
                case FragenTyp.Zuordnung:
                    return new ZuordnungAlgo(context, displayDensity, darkMode);
                case FragenTyp.ImageSwipe:
                    return new ImageSwipeAlgo(context, displayDensity, darkMode);
                case FragenTyp.AnswerVariation:
                    return new AnswerVariationAlgo(context, displayDensity, darkMode);
                case FragenTyp.ImageSelection:
                    return new ImageSelectionAlgo(context, displayDensity, darkMode);
                case FragenTyp.MultiImageSelection:
                    return new MultiImageSelectionAlgo(context, displayDensity, darkMode);
                case FragenTyp.TextSequenz:
                    return new TextSequenzAlgo(context, displayDensity, darkMode);
                case FragenTyp.SwipePool:
                    return new SwipePoolAlgo(context, displayDensity, darkMode);
                case FragenTyp.SwipePoolLetters:
                    return new SwipePoolLettersAlgo(context, displayDensity, darkMode);
                default:
                    // Every new question type needs a case here or rendering throws.
                    throw new NotImplementedException(fragenTyp.ToString());
            }
        }

        public async Task<string> GetBaseHtml()
        {
            // Dark mode picks other palette entries for the same CSS variables, so the stylesheet
            // only refers to the variables.
            string backgroundColor = darkMode ? Context.GetHexColor(nameof(Styles.DMBackground)) : Context.GetHexColor(nameof(Styles.Background));
            // In light mode the highlight reuses the plain page background, so highlighted areas
            // look the same as the page.
            string highlightBackgroundColor = darkMode ? Context.GetHexColor(nameof(Styles.DMHighlitedBackground)) : Context.GetHexColor(nameof(Styles.Background));
            string textOnColor = Context.GetHexColor(nameof(Styles.TextColoredBackground));
            string textGreyColor = Context.GetHexColor(nameof(Styles.GreyedOut));
            string markedTextColor = Context.GetHexColor(nameof(Styles.Text));
            // In dark mode the drop-box spacer takes the page background and blends in; in light
            // mode it is grey.
            string dropBoxSpacerColor = darkMode ? Context.GetHexColor(nameof(Styles.DMBackground)) : Context.GetHexColor(nameof(Styles.GreyedOut));
            // Text and button text swap sources between modes: in dark mode body text uses the
            // on-colour text entry and buttons use the normal text entry.
            string textColor = darkMode ? Context.GetHexColor(nameof(Styles.TextColoredBackground)) : Context.GetHexColor(nameof(Styles.Text));
            string buttonText = darkMode ? Context.GetHexColor(nameof(Styles.Text)) : Context.GetHexColor(nameof(Styles.TextColoredBackground));
            string borderColor = darkMode ? Context.GetHexColor(nameof(Styles.DMHighlitedBackground)) : Context.GetHexColor(nameof(Styles.GreyedOut));
            // From here on the colours are the same in both modes.
            string borderElementColor = Context.GetHexColor(nameof(Styles.GreyedOut));
            string defaultButton = Context.GetHexColor(nameof(Styles.Button));
            string correct = Context.GetHexColor(nameof(Styles.Correct));
            string incorrect = Context.GetHexColor(nameof(Styles.Incorrect));
            string unresolved = Context.GetHexColor(nameof(Styles.HintButton));
            // Invariant culture keeps a dot as decimal separator; a comma would make the CSS value
            // invalid.
            string antwortMCPadding = (1.035 * displayDensity).ToString(CultureInfo.InvariantCulture);


            // This stylesheet goes into the second style block before the @font-face rule, so it
            // can use the CSS variables from the first block.
            string frageStyle = await Context.GetResourceString(ResourcenType.CSSFragelernenStyle, nameof(Resources.FrageStyle));
            // The font is stored as raw TTF bytes; they are base64-encoded below and placed in a
            // data URL declared with format truetype.
            byte[] buffelnFont = await Context.GetResourceByte(ResourcenType.TTFFragelernenRes, nameof(Resources.TalvoraFont));
            // The font is embedded as a base64 data URL so the page needs no file access.
            string buffelnFontString = Convert.ToBase64String(buffelnFont);

            string darkModeVar = darkMode ? "var darkMode = true;" : "var darkMode = false;";
            // The setting is read on every call, so a change shows up the next time the page is
            // built.
            bool fixedBottom = await Service<ISettingsFunc>().GetSetting<bool>(x => x.FixButtonsAtBottom);
            // Lower-casing turns "True"/"False" into JavaScript literals.
            string fixBottomString = fixedBottom.ToString().ToLower();
            // The script packages come from the same resource type as the stylesheet and differ
            // only by name.
            string scriptInclude = await Context.GetResourceString(ResourcenType.CSSFragelernenStyle, nameof(Resources.JavascriptPackages));
            // Lower-cased like the bottom-button flag, then emitted in the same script block right
            // before customJs, so the custom code can read the global when it runs.
            string multipleChoiceOnlyOneAnswer = Context.GetApplicationInfo<bool>(x => x.MultipleChoiceOnlyOneAnswerPossible).ToString().ToLower();
            string customJs = await Context.GetResourceString(ResourcenType.CSSFragelernenStyle, nameof(Resources.CustomJs));

            // The question markup goes later into the empty div with id frage; the scripts come
            // after the content and the globals are defined before the packages and custom code
            // that read them.
            return
"<!DOCTYPE html>" +
"<html>" +
    "<head>" +
        "<meta charset='UTF-8'>" +
        "<meta name='viewport' content='width=device-width, initial-scale=1.0, user-scalable=no'>" +
        "<style>" +
        ":root {" +
            $"--pageBackground:{backgroundColor};" +
            $"--highlightBackground:{highlightBackgroundColor};" +
            $"--textOnColor:{textOnColor};" +
            $"--textGrey:{textGreyColor};" +
            $"--markedText:{markedTextColor};" +
            $"--dropBoxSpacer:{dropBoxSpacerColor};" +
            $"--text:{textColor};" +
            $"--buttonText:{buttonText};" +
            $"--border:{borderColor};" +
            $"--borderElement:{borderElementColor};" +
            $"--defaultButton:{defaultButton};" +
            $"--correct:{correct};" +
            $"--incorrect:{incorrect};" +
            $"--questionUnresolved:{unresolved};" +
            $"--antwortMultipleChoicePadding:{antwortMCPadding}" + "%;}" +
        "</style>" +
        "<style>" + frageStyle +
            "@font-face {" +
                "font-family: TalvoraFont;" +
                "src: url(data:font/ttf;base64," + buffelnFontString + ") format('truetype');" +
            "}" +
            "body{" +
                "font-family: TalvoraFont;" +
            "}" +
        "</style>" +
    "</head>" +
    "<body class='deselect'>" +
        "<div data-role='page' id='contentDiv' class='ui-content'>" +
            "<div id='frage' class='frage' style='overflow: scroll;'></div>" +
        "</div>" +
        "<script type='text/javascript'>" + darkModeVar + "var fixButtonsAtBottom = " + fixBottomString + ";</script>" +
        "<script type='text/javascript'>" + scriptInclude + "</script>" +
        "<script type='text/javascript'>var multipleChoiceOnlyOneAnswerPossible = " + multipleChoiceOnlyOneAnswer + ";" + customJs + "</script>" +
    "</body>" +
"</html>";
        }
    }
}
