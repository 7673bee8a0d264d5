/*
 * Base for question-type algorithms that render a question as HTML and grade the answer.
 * GetFrageHtml assembles fixed containers in order, taking header, question, hint and
 * resolve-button markup from shared builders that subclasses may override, and the answer markup
 * from each subclass. Grading runs SetUserInput and then CheckAnswer, both supplied by subclasses.
 * Voice and read-aloud hooks do nothing unless overridden.
 */
using Lernplattform.Core;
using Lernplattform.Logic.Service.Fragelernen.Fragetyp.FrageHtml;
using System.Globalization;
using System.Threading.Tasks;

namespace Lernplattform.Logic
{
    public abstract class FragetypBaseAlgo : BasisFunc, IFragetypAlgo
    {
        protected Lernalgorithmus context;
        /// <summary>
        /// Scales the button container's top margin.
        /// </summary>
        protected double displayDensity;
        /// <summary>
        /// Passed on to the header and resolve-button builders.
        /// </summary>
        protected bool darkMode;

        public FragetypBaseAlgo(Lernalgorithmus context, double displayDensity, bool darkMode)
        {
            this.context = context;
            this.displayDensity = displayDensity;
            this.darkMode = darkMode;
        }

        public async Task<string> GetFrageHtml(FrageState frageState)
        {
            // This setting decides whether the hint and the buttons sit inside one fixed bottom
            // wrapper.
            bool fixButtonsAtBottom = await Service<ISettingsFunc>().GetSetting<bool>(x => x.FixButtonsAtBottom);

            string frageStateContent = GetHtmlFrageStateContent(frageState);
            string headerContent = await GetHtmlHeaderContent(frageState, darkMode);
            string frageContent = await GetHtmlFrageContent(frageState);
            string antwortContent = await GetHtmlAntwortContent(frageState);
            // Opens the fixed wrapper before the hint container, and the matching close tag is
            // appended after the button container, so both must change together.
            string buttonFixContent = fixButtonsAtBottom ? "<div class='bottomContainer-fixed'>" : string.Empty;
            string hinweisContent = await GetHtmlHinweisContent(frageState);

            // Containers follow a fixed order: state, header, question, answer, spacer, hint,
            // buttons. The margin uses an explicit '.' separator, so a density of 2.5 yields
            // 10.5px even under a culture with decimal commas.
            return "<div class='frageStateContainer'>" + frageStateContent + "</div>" +
"<div class='headerContainer' style='margin-top: 10px'>" + headerContent + "</div>" +
"<div class='frageContainer'>" + frageContent + "</div>" +
"<div class='antwortContainer' style='margin-top: 12px'>" + antwortContent + "</div>" +
"<div class='spaceContainer' style='height: 12px'></div>" +
buttonFixContent +
"<div class='hinweisContainer'>" + hinweisContent + "</div>" +
"<div class='buttonContainer' style='margin-top: " + (4.2 * displayDensity).ToString(new NumberFormatInfo { NumberDecimalSeparator = "." }) + "px'>" +
    GetHtmlResolveButtonContent(frageState, darkMode) +
"</div>" + (fixButtonsAtBottom ? "</div>" : string.Empty);
        }

        private string GetHtmlFrageStateContent(FrageState frageState)
        {
            string questionType = string.Empty;
            // Unknown and any unlisted type leave the type value empty.
            switch (frageState.Frage.Fragentyp)
            {
                case FragenTyp.MultipleChoice:
                    questionType = "multiplechoice";
                    break;
                case FragenTyp.Freitext:
                    questionType = "freitext";
                    break;
                case FragenTyp.Input:
                    questionType = "input";
                    break;
                case FragenTyp.Select:
                    questionType = "select";
                    break;
                case FragenTyp.Zuordnung:
                    questionType = "zuordnung";
                    break;
                case FragenTyp.ImageSwipe:
                    questionType = "imageSwipe";
                    break;
                case FragenTyp.AnswerVariation:
                    questionType = "answerVariation";
                    break;
                case FragenTyp.ImageSelection:
                    questionType = "imageSelection";
                    break;
                case FragenTyp.MultiImageSelection:
                    questionType = "multiImageSelection";
                    break;
                case FragenTyp.TextSequenz:
                    questionType = "textSequenz";
                    break;
                case FragenTyp.SwipePool:
                    questionType = "swipePool";
                    break;
                case FragenTyp.SwipePoolLetters:
                    questionType = "swipePoolLetters";
                    break;
            }
            // Hidden inputs put the question id, its open or closed state, the type name and the
            // algorithm context into the rendered page.
            return "<input type='hidden' id='FrageId' value='" + frageState.Frage.obj_id + "'>" +
"<input type='hidden' id='FrageState' value='" + (frageState.IsAnswered ? "closed" : "open") + "'>" +
"<input type='hidden' id='FrageTyp' value='" + questionType + "'>" +
"<input type='hidden' id='Lernalgo' value='" + frageState.Context.ToString() + "'>";
        }

        /// <summary>
        /// Each subclass renders its own answer controls.
        /// </summary>
        protected abstract Task<string> GetHtmlAntwortContent(FrageState frageState);

        protected virtual Task<string> GetHtmlHeaderContent(FrageState frageState, bool darkMode)
        {
            return HeaderContent.GetHtml(frageState, darkMode);
        }

        protected virtual Task<string> GetHtmlFrageContent(FrageState frageState)
        {
            return FrageContent.GetHtml(frageState);
        }

        protected virtual Task<string> GetHtmlHinweisContent(FrageState frageState)
        {
            // The hint builder is synchronous, so its result is wrapped in a completed task to fit
            // the async override.
            return Task.FromResult(HinweisContent.GetHtml(frageState));
        }

        protected virtual string GetHtmlResolveButtonContent(FrageState frageState, bool darkMode)
        {
            return ResolveButtonContent.GetHtml(frageState, darkMode);
        }

        public void CheckAnswer(FrageState frageState, string resolveParams)
        {
            // Input must be stored on the state before grading, because the single-argument
            // CheckAnswer receives nothing but the state.
            SetUserInput(frageState, resolveParams);
            CheckAnswer(frageState);
        }

        public abstract void SetUserInput(FrageState frageState, string resolveParams);

        public abstract void CheckAnswer(FrageState frageState);

        /// <summary>
        /// Reading aloud completes at once unless a subclass overrides it.
        /// </summary>
        public virtual Task ReadQuestion(FrageState frageState, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns false unless a subclass handles voice input.
        /// </summary>
        public virtual bool ProcessVoiceInput(string resolveParams, FrageState frageState, CancellationToken cancellationToken)
        {
            return false;
        }

        public virtual Task VoiceResolveAnswer(FrageState frageState)
        {
            return Task.CompletedTask;
        }
    }
}
