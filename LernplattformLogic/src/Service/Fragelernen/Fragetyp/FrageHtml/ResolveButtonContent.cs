using Lernplattform.Core;
using static Lernplattform.Core.Helper;

namespace Lernplattform.Logic.Service.Fragelernen.Fragetyp.FrageHtml
{
	public static class ResolveButtonContent
	{
		/// <summary>
		/// Buttons under the answer, calling the page script (CustomJs), which sends the user's input
		/// along: an open question is resolved, an answered one shows its result and leads on. A
		/// Freitext answer is judged by the learner, with one button each for right and wrong. In an
		/// exam nothing is resolved; the input is kept on the way to the next question or the overview.
		/// </summary>
		public static string GetHtml(FrageState frageState, bool darkMode)
		{
			if (frageState.IsPruefungsmodus())
				return GetButton("nextFrage()", "Frage_NaechsteFrageButton", "nextButton") + GetButton("fragenuebersicht()", "Frage_Fragenuebersicht", "uebersichtButton");
			if (!frageState.IsAnswered && frageState.Frage.Fragentyp == FragenTyp.Freitext)
				return GetButton("resolve()", "Frage_AufloesenButton", "resolveButton") +
					GetButton("resolve(true)", "Frage_RichtigBeantwortetButton", "resolveButton true") +
					GetButton("resolve(false)", "Frage_FalschBeantwortetButton", "resolveButton false");
			if (!frageState.IsAnswered)
				return GetButton("resolve()", "Frage_AufloesenButton", "resolveButton");

			var ergebnis = frageState.IsCorrect ? "Frage_RichtigBeantwortetButton" : "Frage_FalschBeantwortetButton";
			return "<button class='resultButton " + (frageState.IsCorrect ? "true" : "false") + "' disabled>" + Context.GetTranslation(ergebnis) + "</button>" +
				GetButton("nextFrage()", "Frage_NaechsteFrageButton", "nextButton");
		}

		private static string GetButton(string script, string textKey, string css)
		{
			return "<button class='" + css + " lernen' onclick=\"" + script + ";\">" + Context.GetTranslation(textKey) + "</button>";
		}
	}
}
