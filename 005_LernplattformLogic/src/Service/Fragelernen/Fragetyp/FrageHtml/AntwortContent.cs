using Lernplattform.Core;
using static Lernplattform.Core.Helper;

namespace Lernplattform.Logic.Service.Fragelernen.Fragetyp.FrageHtml
{
	public static class AntwortContent
	{
		public static async Task<string> GetVorlesenHtml(this string text)
		{
			if (!await Context.GetService<ISettingsFunc>().GetSetting(x => x.VorlesefunktionEnabled)) return string.Empty;
			var html = await Context.GetService<IBbCodeConverter>().ToTextToSpeech(text);
			return string.IsNullOrEmpty(html) ? string.Empty : "<td class='noAction' style='width:35px;padding-left:4px;padding-top:5px;'>" + html + "</td>";
		}
	}
}
