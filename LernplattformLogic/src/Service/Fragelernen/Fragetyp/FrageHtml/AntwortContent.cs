using Lernplattform.Core;
using static Lernplattform.Core.Helper;

namespace Lernplattform.Logic.Service.Fragelernen.Fragetyp.FrageHtml
{
	public static class AntwortContent
	{
		/// <summary>
		/// The result is a td cell, so it belongs inside a table row. It is empty when reading
		/// aloud is switched off or the converter returns nothing.
		/// </summary>
		public static async Task<string> GetVorlesenHtml(this string text)
		{
			if (!await Context.GetService<ISettingsFunc>().GetSetting(x => x.VorlesefunktionEnabled)) return string.Empty;
			var html = await Context.GetService<IBbCodeConverter>().ToTextToSpeech(text);
			return string.IsNullOrEmpty(html) ? string.Empty : "<td class='noAction' style='width:35px;padding-left:4px;padding-top:5px;'>" + html + "</td>";
		}

		/// <summary>
		/// The answers of the image and sequence types, each an element with the answer's obj_id, which the
		/// page script sends back when it is tapped; a chosen one is marked with its place in the choice.
		/// </summary>
		public static async Task<string> GetAntwortenHtml(FrageState frageState, Func<Antwort, string>? attribute = null)
		{
			var html = "<div class='antwortDiv'>";
			foreach (var antwort in frageState.Antworten)
			{
				// IndexOf gives -1 for an answer that was not chosen, so nr is 0 and no selected
				// mark is added. Otherwise nr is the 1-based choice position; the third pick gets
				// data-nr='3'.
				var nr = frageState.GegebeneAntworten.IndexOf(antwort) + 1;
				html += "<div id='" + antwort.obj_id + "' class='noAnswer" + (nr > 0 ? " selected' data-nr='" + nr : string.Empty) + "' " + attribute?.Invoke(antwort) + ">" +
					await Context.GetService<IBbCodeConverter>().ConvertBBCodeToHtml(antwort.Antworttext, antwort.obj_id, null, false) + "</div>";
			}
			return html + "</div>";
		}
	}
}
