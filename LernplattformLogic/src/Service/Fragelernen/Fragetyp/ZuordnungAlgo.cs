/*
 * Renders a matching question, in which each answer text is paired with an assignment value, as
 * HTML and scores the learner's choices. SetUserInput parses a ♦/♠-delimited string into string
 * arrays in GegebeneAntworten. CheckAnswer grades those arrays and sets IsAnswered.
 * GetHtmlAntwortContent reads the same arrays and shows dropdowns while the question is open and a
 * solution view once it is answered. In each array, field 0 is the answer Nr and field 2 is the
 * chosen assignment.
 */
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.Logic.Service.Fragelernen.Fragetyp.FrageHtml;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;


namespace Lernplattform.Logic.Service.Fragelernen.Fragetyp
{
	/**
	 * Frageklasse, die von FragetypBaseAlgo erbt, behandelt die spezielle Aufgabe für den Zuordnungstyp
	 */
	public class ZuordnungAlgo : FragetypBaseAlgo
	{
		/// <summary>
		/// The input format uses ♦ between entries and ♠ between the fields of one entry. ♣
		/// separates several accepted assignments inside an answer's Zuordnung.
		/// </summary>
		private const char separatorAntworten = '♦';
		private const char separatorAntwort = '♠';
		private const char separatorRichtigeAntworten = '♣';

		public ZuordnungAlgo(Lernalgorithmus context, double displayDensity, bool darkMode) : base(context,displayDensity, darkMode) { }


		protected override async Task<string> GetHtmlFrageContent(FrageState frageState)
		{
			var grafikContainerHtml = string.Empty;
			var replacments = new Dictionary<string, Func<Match, int, Task<string>>>();
			// The img, vid and lvid handlers share one rule. Media marked "embedded" stays inline
			// in the question text. Any other media is removed from the text and appended to
			// grafikContainerHtml, numbered by match index; index 0 is shown as 1.
			replacments.Add("img", async (match, matchIndex) =>
			{
				if (match.Groups["bbCodeAtributes"].Value.Contains("embedded")) return await Context.GetService<IBbCodeConverter>().ConvertBBCodeToHtml(match.Groups["alles"].Value, frageState.Frage.obj_id, null, true, false);
				grafikContainerHtml += "<div class='zuordnungImageBlock'>" + await Context.GetService<IBbCodeConverter>().ConvertBBCodeToHtml(match.Groups["alles"].Value, frageState.Frage.obj_id, null, true, false) + "<div class='zuordnungImageWatermark'>" + (matchIndex + 1) + "</div></div>";
				return string.Empty;
			});
			replacments.Add("vid", async (match, matchIndex) =>
			{
				if (match.Groups["bbCodeAtributes"].Value.Contains("embedded")) return await Context.GetService<IBbCodeConverter>().ConvertBBCodeToHtml(match.Groups["alles"].Value, frageState.Frage.obj_id, null, true, false);
				grafikContainerHtml += "<div class='zuordnungImageBlock'>" + await Context.GetService<IBbCodeConverter>().ConvertBBCodeToHtml(match.Groups["alles"].Value, frageState.Frage.obj_id, null, true, false) + "<div class='zuordnungImageWatermark'>" + (matchIndex + 1) + "</div></div>";
				return string.Empty;
			});
			replacments.Add("lvid", async (match, matchIndex) =>
			{
				if (match.Groups["bbCodeAtributes"].Value.Contains("embedded")) return await Context.GetService<IBbCodeConverter>().ConvertBBCodeToHtml(match.Groups["alles"].Value, frageState.Frage.obj_id, null, true, false);
				grafikContainerHtml += "<div class='zuordnungImageBlock'>" + await Context.GetService<IBbCodeConverter>().ConvertBBCodeToHtml(match.Groups["alles"].Value, frageState.Frage.obj_id, null, true, false) + "<div class='zuordnungImageWatermark'>" + (matchIndex + 1) + "</div></div>";
				return string.Empty;
			});

			var css = "lernen";
			// Answered state overrides exam styling, so a graded question always gets "true" or
			// "false".
			if (frageState.IsPruefungsmodus()) css = (frageState.IsFrageMarkiert && frageState.Context == Lernalgorithmus.TypewithoutPicNotWrongAndMarked) ? "marked" : "frageDiv-pruefung";
			if (frageState.IsAnswered) css = frageState.IsCorrect ? "true" : "false";

			// grafikContainerHtml sits to the right of the awaited text conversion, so it is read
			// only after that conversion has finished.
			return "<div class='frageDiv " + css + "'><div class='frageText'>" + await Context.GetService<IBbCodeConverter>().ConvertBBCodeToHtml(frageState.Frage.Fragentext, frageState.Frage.obj_id, replacments, true, false) + "</div></div>" +
				"<div class='zuordnungImageContainer'>" + grafikContainerHtml + "</div>";
		}

		protected override async Task<string> GetHtmlAntwortContent(FrageState frageState)
		{
			var HtmlText = "<div class='zuordnungAuswahlContainer'>";
			if (frageState.IsAnswered)
			{
				// Solution view. A correct row shows only the learner's choice. A wrong row shows
				// the expected Zuordnung next to the learner's choice, or "-" when there is none.
				for (int i = 0; i != frageState.Antworten.Count; i++)
				{
					var gegebeneAntwort = frageState.GegebeneAntworten.Cast<string[]>().FirstOrDefault(x => x[0] == (frageState.Antworten[i].Nr.ToString()));
					var antwortIsTrue = gegebeneAntwort != null && gegebeneAntwort.Length >= 2 ? frageState.Antworten[i].Zuordnung.ToString() == gegebeneAntwort[2] : false;
					if (antwortIsTrue) //user antwort richtig
					{
						HtmlText += GetAbstandshalter(i) + "<div class='zuordnungAuswahl true'>" + await frageState.Antworten[i].Antworttext.GetVorlesenHtml() + "<div class='zuordnungText'>" + frageState.Antworten[i].Antworttext + "</div><div class='zuordnungSelect'><div class='zuordnungSelectBox noAnswer'><div style='margin-top:8px'>" + (gegebeneAntwort != null && gegebeneAntwort.Length >= 2 && gegebeneAntwort[2] != "undefined" ? gegebeneAntwort[2] : "-") + "</div></div></div></div>";
					}
					else //user antwort falsch
					{
						HtmlText += GetAbstandshalter(i) + "<div class='zuordnungAuswahl " + (antwortIsTrue == true ? "true" : "false") + "'>" + await frageState.Antworten[i].Antworttext.GetVorlesenHtml() + "<div class='zuordnungText'>" + frageState.Antworten[i].Antworttext + "</div><div class='zuordnungSelect'><div class='zuordnungAntwort true'><div style='margin-top:8px'>" + frageState.Antworten[i].Zuordnung + "</div></div><div class='zuordnungSelectBox'><div style='margin-top:8px'>" + (gegebeneAntwort != null && gegebeneAntwort.Length >= 2 && gegebeneAntwort[2] != "undefined" ? gegebeneAntwort[2] : "-") + "</div></div></div></div>";
					}
				}
			}
			else
			{
				// The options are the Zuordnung of every answer in order, repeats included, so
				// each dropdown offers the same list.
				var correctanswers = frageState.Antworten.Select(x => x.Zuordnung.ToString()).ToArray();

				for (int i = 0; i != frageState.Antworten.Count; i++)
				{
					var userAntwort = frageState.GegebeneAntworten.Cast<string[]>().FirstOrDefault(x => x[0] == frageState.Antworten[i].Nr.ToString());
					HtmlText += GetAbstandshalter(i) + "<div class='zuordnungAuswahl'>" + await frageState.Antworten[i].Antworttext.GetVorlesenHtml() + "<div class='zuordnungText'>" + frageState.Antworten[i].Antworttext + "</div><div class='dropdown' style='margin-left:auto' frageid='" + frageState.Antworten[i].Nr + "' correct='" + frageState.Antworten[i].Zuordnung + "' onclick='dropboxClick(event)'><div class='dropdown-selected'><div class='dropdown-itemSelected'>" + (userAntwort != null && userAntwort.Length >= 2 ? userAntwort[2] : Context.GetTranslation("AntwortAuswaehlen")) + "</div><div class='dropdown-arrow'></div></div><div class='dropdown-itemContainer'>";
					for (int ia = 0; ia != correctanswers.Length; ia++)
					{
						// An option is highlighted when the learner picked it, or when the
						// ShowCorrectAnswer setting is on and it is this row's expected value. A
						// spacer follows every option except the last.
						HtmlText += "<div class='dropdown-item " + ((userAntwort != null && userAntwort[2] == correctanswers[ia]) || (Context.GetApplicationInfo(x => x.ShowCorrectAnswer) && correctanswers[ia] == frageState.Antworten[i].Zuordnung.ToString()) ? "d-itemActive" : "") + "' aswerid='" + correctanswers[ia] + "'>" + correctanswers[ia] + "</div>" + (ia < correctanswers.Count() - 1 ? "<div class='dropdown-itemSpacer'></div>" : string.Empty);
					}
					HtmlText += "</div></div></div>";
				}
			}
			HtmlText += "</div>";
			return HtmlText;
		}

		/// <summary>
		/// Returns vertical spacing placed before every row except the first. The height is 5.178 ×
		/// displayDensity; for a density of 2 that is "10.356px". The decimal separator is forced
		/// to "." so the CSS stays valid under any culture.
		/// </summary>
		protected string GetAbstandshalter(int index)
		{
			if (index > 0) return "<div style='height: " + (5.178 * displayDensity).ToString(new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = "." }) + "px'></div>";
			return string.Empty;
		}

		public override void SetUserInput(FrageState frageState, string resolveParams)
		{
			// A trailing ♦ is trimmed so the split yields no empty last entry. Null or blank input
			// returns early and leaves the earlier answers in place.
			var userinput = resolveParams?.TrimEnd(separatorAntworten);
			if (string.IsNullOrWhiteSpace(userinput)) return;

			frageState.GegebeneAntworten = new List<object>();
			frageState.HasUserInput = !string.IsNullOrEmpty(userinput);
			frageState.UserInput = null;

			if (!frageState.HasUserInput) return;

			// Each entry is expected to have at least three ♠-separated fields. Entries whose
			// third field is "undefined" are unanswered and skipped. For example,
			// "3♠x♠B♦4♠y♠undefined♦" keeps only ["3","x","B"].
			foreach (var userinputDecoded in userinput!.Split(separatorAntworten))
			{
				var userdata = userinputDecoded.Split(separatorAntwort);
				if (userdata[2] != "undefined")
				{
					// UserInput stays null unless at least one entry is kept, and then holds the
					// raw input.
					frageState.UserInput = resolveParams;
					frageState.GegebeneAntworten.Add(userdata);
				}
			}
		}

		public override void CheckAnswer(FrageState frageState)
		{
			if (frageState.GegebeneAntworten.Count > 0)
			{
				// The first condition requires a given entry for every answer Nr. The second
				// rejects any entry whose value is missing from the ♣-split accepted list of its
				// Nr. For example, Zuordnung "A♣B" accepts "B". An entry with an unknown Nr is
				// checked against an empty text, so it fails unless its value is empty.
				frageState.IsCorrect = frageState.Antworten.All(a => frageState.GegebeneAntworten.Exists(y => y is string[] sa && sa[0] == a.Nr.ToString()))
					&& !frageState.GegebeneAntworten.Exists(x =>
				{
					if (x is not string[] st) return false;
					return !(frageState.Antworten.FirstOrDefault(a => a.Nr.ToString() == st[0])?.Zuordnung.ToString() ?? string.Empty).Split(separatorRichtigeAntworten).Contains(st[2]);
				});
			}
			else
			{
				// Grading with no given entries still marks the question answered, and counts it
				// wrong.
				frageState.IsCorrect = false;
			}
			frageState.IsAnswered = true;
		}
	}
}
