/*
 * Builds the header bar shown above a question. It holds a headline with the translated question
 * label and id, an optional read-aloud control, a marking star, a bookmark icon and a calculator
 * icon. The CSS class is chosen by the same rules as the question block, so header and question
 * match. The icons carry onclick handlers that call the page-script functions fragemarkieren,
 * fragemerken and invokeCSCode('showCalculator'), which is how taps in the HTML reach the app. The
 * private helpers each return an empty string when their part does not apply, so the final
 * concatenation needs no checks.
 */
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using System;

namespace Lernplattform.Logic.Service.Fragelernen.Fragetyp.FrageHtml
{
	public static class HeaderContent
	{
		/// <summary>
		/// darkMode is used only to pick the calculator image.
		/// </summary>
		public static async Task<string> GetHtml(FrageState frageState, bool darkMode)
		{
			var css = "lernen";
			if (frageState.IsPruefungsmodus()) css = frageState.IsFrageMarkiert && frageState.Context == Lernalgorithmus.TypewithoutPicNotWrongAndMarked ? "marked" : "headerDiv-pruefung";
			// Answered state overrides the exam-mode class, as in the question block.
			if (frageState.IsAnswered) css = frageState.IsCorrect ? "true" : "false";

			var frageNr = Context.GetTranslation("FrageNr");
			// Org_id is preferred when it has content; an Org_id that is null, empty or whitespace
			// with Nr 12 gives the headline "FrageNr-text 12".
			var id = string.IsNullOrWhiteSpace(frageState.Frage.Org_id) ? frageState.Frage.Nr.ToString() : frageState.Frage.Org_id;
			var vorlesenText = await GetVorlesenHtml(frageState.Frage.Fragentext);
			var markedHtml = GetMarkedHtml(frageState);
			var bookmarkHtml = await GetBookmarkHtml(frageState, darkMode);
			// The read-aloud markup is placed in its own div. The empty div with margin-left:auto
			// sits between the headline part and the icon markup.
			return "<div class='headerDiv " + css + "'><div class='frageHeadline'>" + frageNr + " " + id + "</div><div style='margin-top: 2%'>" + vorlesenText + "</div><div style='margin-left: auto;'></div>" + markedHtml + bookmarkHtml + "</div>";
		}


		/// <summary>
		/// The star appears only in the TypewithoutPicNotWrongAndMarked context; in every other
		/// context this returns an empty string.
		/// </summary>
		private static string GetMarkedHtml(FrageState frageState)
		{
			if (frageState.Context == Lernalgorithmus.TypewithoutPicNotWrongAndMarked)
			{
				// The fill colour is the only part that varies: white (#FFFFFF) when the question
				// is marked, yellow (#EFCE4A) otherwise.
				return "<div class='frageMarkiert' onclick='fragemarkieren();'><svg xmlns='http://www.w3.org/2000/svg' xmlns:xlink='http://www.w3.org/1999/xlink' height='38.324' width='38.24' viewBox='0 0 60 60'><polygon class='star' style='fill:" + (frageState.IsFrageMarkiert ? "#FFFFFF" : "#EFCE4A") + ";' points='26.934,1.318 35.256,18.182 53.867,20.887 40.4,34.013 43.579,52.549 26.934,43.798 10.288,52.549 13.467,34.013 0,20.887 18.611,18.182 '/></svg></div>";
			}
			return string.Empty;
		}

		/// <summary>
		/// Returns zero, one or two icons: the bookmark when the topic has no exam-only questions,
		/// and the calculator when the application enables it.
		/// </summary>
		private static async Task<string> GetBookmarkHtml(FrageState frageState, bool darkMode)
		{
			var html = string.Empty;
			// The count is queried per question header through IFrageAccess using the question's
			// Thema_id; any non-zero count leaves out the bookmark.
			if (await Context.GetService<Database.IFrageAccess>().AnzahlFragenPruefungOnly(frageState.Frage.Thema_id) == 0)
			{
				// The SVG is static apart from the plus-sign group's visibility, which is hidden
				// once the question is bookmarked (IsFrageGemerkt) and visible otherwise.
				html += "<div class='frageBookmark' onclick='fragemerken();'><svg xmlns='http://www.w3.org/2000/svg' xmlns:xlink='http://www.w3.org/1999/xlink' width='40.24' height='53.324' viewBox='-2 0 40.24 53.324'>  <defs>    <linearGradient id='linear-gradient' x1='0.5' x2='0.5' y2='1' gradientUnits='objectBoundingBox'>      <stop offset='0' stop-color='#e6f04e'/>      <stop offset='0.301' stop-color='#deea4c'/>      <stop offset='1' stop-color='#9bb83a'/>    </linearGradient>    <filter id='Rechteck_13' x='0' y='0' width='40.2' height='43.2' filterUnits='userSpaceOnUse'>      <feOffset dy='3' input='SourceAlpha'/>      <feGaussianBlur stdDeviation='3' result='blur'/>      <feFlood flood-opacity='0.161'/>      <feComposite operator='in' in2='blur'/>      <feComposite in='SourceGraphic'/>    </filter>    <linearGradient id='linear-gradient-2' x1='0.5' x2='0.5' y2='1' gradientUnits='objectBoundingBox'>      <stop offset='0' stop-color='#8da53a'/>      <stop offset='1' stop-color='#98b538'/>    </linearGradient>    <filter id='Pfad_69' x='0.04' y='25.163' width='29.362' height='28.161' filterUnits='userSpaceOnUse'>      <feOffset dy='3' input='SourceAlpha'/>      <feGaussianBlur stdDeviation='3' result='blur-2'/>      <feFlood flood-opacity='0.161'/>      <feComposite operator='in' in2='blur-2'/>      <feComposite in='SourceGraphic'/>    </filter>    <linearGradient id='linear-gradient-3' y1='1' y2='0' xlink:href='#linear-gradient-2'/>    <filter id='Pfad_71' x='10.878' y='25.163' width='29.362' height='28.161' filterUnits='userSpaceOnUse'>      <feOffset dy='3' input='SourceAlpha'/>      <feGaussianBlur stdDeviation='3' result='blur-3'/>      <feFlood flood-opacity='0.161'/>      <feComposite operator='in' in2='blur-3'/>      <feComposite in='SourceGraphic'/>    </filter>  </defs>  <g id='Lesezeichen' transform='translate(9.1 0)'>    <g transform='matrix(1, 0, 0, 1, -9.1, -6.1)' filter='url(#Rechteck_13)'>      <g id='Rechteck_13-2' data-name='Rechteck 13' transform='translate(9.1 6.1)' stroke='#9bb83a' stroke-width='0.1' fill='url(#linear-gradient)'>        <rect width='22' height='25' stroke='none'/>        <rect x='-0.05' y='-0.05' width='22.1' height='25.1' fill='none'/>      </g>    </g>    <g transform='matrix(1, 0, 0, 1, -9.1, -6.1)' filter='url(#Pfad_69)'>      <g id='Pfad_69-2' data-name='Pfad 69' transform='translate(20.14 41.1) rotate(180)' fill='url(#linear-gradient-2)'>        <path d='M 11.05000019073486 9.887340545654297 L 11 9.887340545654297 L 4.76837158203125e-07 9.887340545654297 L -0.1309195160865784 9.887340545654297 L -0.03332952409982681 9.800070762634277 L 10.96667003631592 -0.03726934641599655 L 11.05000019073486 -0.111789345741272 L 11.05000019073486 6.54296854918357e-07 L 11.05000019073486 9.837340354919434 L 11.05000019073486 9.887340545654297 Z' stroke='none'/>        <path d='M 11 9.5367431640625e-07 L 9.5367431640625e-07 9.837340354919434 L 11 9.837340354919434 L 11 9.5367431640625e-07 M 11.10000038146973 -0.2235889434814453 L 11.10000038146973 9.93734073638916 L -0.2618293762207031 9.93734073638916 L 11.10000038146973 -0.2235889434814453 Z' stroke='none' fill='#9bb83a'/>      </g>    </g>    <g id='Vereinigungsmenge_1' class='bookmark-copy-u-vereinigungsmenge-1' data-name='Vereinigungsmenge 1' style='visibility:" + (frageState.IsFrageGemerkt ? "hidden" : "visible") + "' transform='translate(14.831 4.418)' fill='#fff'>      <path d='M 10.24940013885498 14.7503023147583 L 4.75 14.7503023147583 L 4.75 10.5003023147583 L 4.75 10.2503023147583 L 4.5 10.2503023147583 L 0.2500000596046448 10.2503023147583 L 0.2500000596046448 4.750002384185791 L 4.5 4.750002384185791 L 4.75 4.750002384185791 L 4.75 4.500002384185791 L 4.75 0.2500025928020477 L 10.24940013885498 0.2500025928020477 L 10.24940013885498 4.500002384185791 L 10.24940013885498 4.750002384185791 L 10.49940013885498 4.750002384185791 L 12.35249996185303 4.750002384185791 L 14.74940013885498 4.750002384185791 L 14.74940013885498 10.2503023147583 L 10.49940013885498 10.2503023147583 L 10.24940013885498 10.2503023147583 L 10.24940013885498 10.5003023147583 L 10.24940013885498 14.7503023147583 Z' stroke='none'/>      <path d='M 9.99940013885498 14.5003023147583 L 9.99940013885498 10.0003023147583 L 14.49940013885498 10.0003023147583 L 14.49940013885498 5.000002384185791 L 9.99940013885498 5.000002384185791 L 9.99940013885498 0.5000025629997253 L 5 0.5000025629997253 L 5 5.000002384185791 L 0.5000000596046448 5.000002384185791 L 0.5000000596046448 10.0003023147583 L 5 10.0003023147583 L 5 14.5003023147583 L 9.99940013885498 14.5003023147583 M 10.49940013885498 15.0003023147583 L 4.5 15.0003023147583 L 4.5 10.5003023147583 L 6.942748598248727e-08 10.5003023147583 L 6.942748598248727e-08 4.500002384185791 L 4.5 4.500002384185791 L 4.5 2.587890548966243e-06 L 10.49940013885498 2.587890548966243e-06 L 10.49940013885498 4.500002384185791 L 14.99940013885498 4.500002384185791 L 14.99940013885498 10.5003023147583 L 10.49940013885498 10.5003023147583 L 10.49940013885498 15.0003023147583 Z' stroke='none' fill='#9bb83a'/>    </g>    <g transform='matrix(1, 0, 0, 1, -9.1, -6.1)' filter='url(#Pfad_71)'>      <g id='Pfad_71-2' data-name='Pfad 71' transform='translate(20.14 31.26)' fill='url(#linear-gradient-3)'>        <path d='M 11.05000019073486 9.949191093444824 L 10.96667003631592 9.87467098236084 L -0.03333000093698502 0.0372711718082428 L -0.1309099942445755 -0.04999882727861404 L -8.881784197001252e-16 -0.04999882727861404 L 11 -0.04999882727861404 L 11.05000019073486 -0.04999882727861404 L 11.05000019073486 1.171875055661076e-06 L 11.05000019073486 9.837401390075684 L 11.05000019073486 9.949191093444824 Z' stroke='none'/>        <path d='M 11 9.837401390075684 L 11 1.171875055661076e-06 L -8.881784197001252e-16 1.171875055661076e-06 L 11 9.837401390075684 M 11.10000038146973 10.06099128723145 L -0.2618300020694733 -0.0999988317489624 L 11.10000038146973 -0.0999988317489624 L 11.10000038146973 10.06099128723145 Z' stroke='none' fill='#9bb83a'/>      </g>    </g>  </g></svg></div>";
			}

			if (Context.GetApplicationInfo(x => x.ShowCalculator))
			{
				byte[] picture;
				// The black variant is used only in exam mode with dark mode off; learning mode,
				// or exam mode with dark mode on, uses the standard image.
				if (frageState.IsPruefungsmodus() && !darkMode) picture = await Context.GetResourceByte(ResourcenType.Images, "TaschenrechnerSchwarz");
				else picture = await Context.GetResourceByte(ResourcenType.Images, "Taschenrechner");
				// The PNG bytes are embedded as a base64 data URI. The onclick attribute uses
				// double quotes because its argument is quoted with single quotes.
				html += "<div onclick=\"invokeCSCode('showCalculator');\" class='icon'><img style='max-height:38px;' src='data:image/png;base64," + Convert.ToBase64String(picture) + "' /></div>";
			}

			return html;
		}

		/// <summary>
		/// Returns an empty string when the read-aloud setting is off; otherwise it returns the
		/// converter's text-to-speech markup unwrapped, for placement inside the header's own div.
		/// </summary>
		private static async Task<string> GetVorlesenHtml(string text)
		{
			if (!await Context.GetService<ISettingsFunc>().GetSetting(x => x.VorlesefunktionEnabled)) return string.Empty;
			var html = await Context.GetService<IBbCodeConverter>().ToTextToSpeech(text);
			// A null result from the converter becomes an empty string, so the header
			// concatenation never receives null.
			return string.IsNullOrEmpty(html) ? string.Empty : html;
		}
	}
}
