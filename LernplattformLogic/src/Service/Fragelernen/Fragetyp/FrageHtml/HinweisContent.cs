/*
 * Renders the hint button for a question; it shows the button only after the question is answered
 * and only when the question has a non-blank hint.
 */
using Lernplattform.Core;
using static Lernplattform.Core.Helper;

namespace Lernplattform.Logic.Service.Fragelernen.Fragetyp.FrageHtml
{
	public static class HinweisContent
	{
		public static string GetHtml(FrageState frageState)
		{
			if (!frageState.IsAnswered || string.IsNullOrWhiteSpace(frageState.Frage.Hinweis)) return string.Empty;
			// Clicking the button calls the page-script function hinweisButton.
			return "<button class='hinweisButton lernen' onclick='hinweisButton();'>" + Context.GetTranslation("Lernen_HinweisAnzeigen") + "</button>";
		}
	}
}
