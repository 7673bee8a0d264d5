using Lernplattform.Core;
using static Lernplattform.Core.Helper;

namespace Lernplattform.Logic.Service.Fragelernen.Fragetyp.FrageHtml
{
	public static class ResolveButtonContent
	{
		/// <summary>
		/// Buttons under the answer: an open question is resolved, an answered one shows its result
		/// and leads on. In an exam nothing is resolved; the input is kept on the way to the next
		/// question or to the overview.
		/// </summary>
		public static string GetHtml(FrageState frageState, bool darkMode)
		{
			if (frageState.IsPruefungsmodus())
				return GetButton("nextFrageAction", "Frage_NaechsteFrageButton", "nextButton") + GetButton("fragenuebersichtAction", "Frage_Fragenuebersicht", "uebersichtButton");
			if (!frageState.IsAnswered)
				return GetButton("resolveAction", "Frage_AufloesenButton", "resolveButton");

			var ergebnis = frageState.IsCorrect ? "Frage_RichtigBeantwortetButton" : "Frage_FalschBeantwortetButton";
			return "<button class='resultButton " + (frageState.IsCorrect ? "true" : "false") + "' disabled>" + Context.GetTranslation(ergebnis) + "</button>" +
				GetButton("nextFrageAction", "Frage_NaechsteFrageButton", "nextButton");
		}

		private static string GetButton(string action, string textKey, string css)
		{
			return "<button class='" + css + " lernen' onclick=\"invokeCSCode('" + action + "');\">" + Context.GetTranslation(textKey) + "</button>";
		}
	}
}
