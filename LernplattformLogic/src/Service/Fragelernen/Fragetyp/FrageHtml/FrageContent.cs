/*
 * Builds the HTML for the question text block by converting the question's BBCode to HTML. The
 * img, vid and lvid tags are routed through handlers: media flagged embedded=true stays in place
 * in the text, and all other media is removed from the text and gathered into a separate graphics
 * container placed after the text block. The CSS class on the outer div reflects learning mode,
 * exam mode or the answered result.
 */
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using System.Text.RegularExpressions;
using System.Xml.Schema;

namespace Lernplattform.Logic.Service.Fragelernen.Fragetyp.FrageHtml
{
	public static class FrageContent
	{
		public static async Task<string> GetHtml(FrageState frageState)
		{
			var css = "lernen";
			if (frageState.IsPruefungsmodus()) css = frageState.IsFrageMarkiert && frageState.Context == Lernalgorithmus.TypewithoutPicNotWrongAndMarked ? "marked" : "frageDiv-pruefung";
			// Runs after the exam-mode check, so an answered question gets "true" or "false" even
			// in exam mode.
			if (frageState.IsAnswered) css = frageState.IsCorrect ? "true" : "false";

			var grafikContainerHtml = string.Empty;
			// Keys are the BBCode tag names; each handler reads the match groups bbCodeAtributes
			// and alles, and its returned string replaces the tag in the text.
			var replacments = new Dictionary<string, Func<Match, int, Task<string>>>();
			replacments.Add("img", async (match, matchIndex) =>
			{
				if (match.Groups["bbCodeAtributes"].Value.Contains("embedded=true")) return await Context.GetService<IBbCodeConverter>().ConvertBBCodeToHtml(match.Groups["alles"].Value, frageState.Frage.obj_id, null, true, false);
				// Non-embedded media is moved out of the text: its HTML is appended to the shared
				// container string and the tag itself becomes empty.
				grafikContainerHtml += await Context.GetService<IBbCodeConverter>().ConvertBBCodeToHtml(match.Groups["alles"].Value, frageState.Frage.obj_id, null, true, false);
				return string.Empty;
			});
			replacments.Add("vid", async (match, matchIndex) =>
			{
				if (match.Groups["bbCodeAtributes"].Value.Contains("embedded=true")) return await Context.GetService<IBbCodeConverter>().ConvertBBCodeToHtml(match.Groups["alles"].Value, frageState.Frage.obj_id, null, true, false);
				grafikContainerHtml += await Context.GetService<IBbCodeConverter>().ConvertBBCodeToHtml(match.Groups["alles"].Value, frageState.Frage.obj_id, null, true, false);
				return string.Empty;
			});
			replacments.Add("lvid", async (match, matchIndex) =>
			{
				if (match.Groups["bbCodeAtributes"].Value.Contains("embedded=true")) return await Context.GetService<IBbCodeConverter>().ConvertBBCodeToHtml(match.Groups["alles"].Value, frageState.Frage.obj_id, null, true, false);
				grafikContainerHtml += await Context.GetService<IBbCodeConverter>().ConvertBBCodeToHtml(match.Groups["alles"].Value, frageState.Frage.obj_id, null, true, false);
				return string.Empty;
			});

			// C# evaluates the concatenation left to right, so grafikContainerHtml is read only
			// after the awaited conversion has run the handlers that fill it.
			return "<div class='frageDiv " + css + "'><div class='frageText'>" + await Context.GetService<IBbCodeConverter>().ConvertBBCodeToHtml(frageState.Frage.Fragentext, frageState.Frage.obj_id, replacments, true, false) + "</div></div>" + 
				( string.IsNullOrWhiteSpace(grafikContainerHtml) ? string.Empty : "<div class='frageContainerGrafik'>" + grafikContainerHtml + "</div>");
		}
	}
}
