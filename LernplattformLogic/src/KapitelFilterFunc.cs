/*
 * Decides, per group identifier of a Thema, whether chapter selection is offered. It also narrows
 * chapter or subchapter lists to the chapter ids the user picked. Both filter methods load the
 * full list from the data access service when none is given. They then read either the normal or
 * the exam selection set and return everything when that set is null or empty.
 */
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.Database;
using System.Linq.Expressions;

namespace Lernplattform.Logic;

public class KapitelFilterFunc : BasisFunc, IKapitelFilterFunc
{
	public virtual bool HasKapitelSelectionAfterDownload(Thema thema)
	{
		return Context.GetApplicationInfo<bool>(x => x.HasPredefinedKapitels, Service<IAccountFunc>().GetGruppenKenzeichen(thema));
	}

	public virtual bool HasKapitelauswahl(Thema thema)
	{
		return Context.GetApplicationInfo<bool>(x => x.HasKapitelauswahl, Service<IAccountFunc>().GetGruppenKenzeichen(thema));
	}

	public virtual List<KapitelSelection> GetPredefinedKapitels(bool withUserDefined = false)
	{
		// Starts from an empty list; GetUserDefinedItem is handed to InsertIf as the factory,
		// together with the withUserDefined flag and position 0.
		return new List<KapitelSelection>()
			.InsertIf(withUserDefined, 0, GetUserDefinedItem);
	}

	protected KapitelSelection GetUserDefinedItem()
	{
		return new KapitelSelection
		{
			Id = -1,
			Name = Translation("KapitelFilterFunc_UserDefined"),
			KapitelIds = [],
		};
	}

	public virtual async Task<IEnumerable<Kapitel>> FilterKapitelList(Thema thema, IEnumerable<Kapitel>? kapitelList = null, bool pruefung = false)
	{
		// Wrapping the items in a Stack reverses their order, so a list a, b, c comes back as c,
		// b, a, filtered or not.
		Stack<Kapitel> kapitels = kapitelList == null
			? new Stack<Kapitel>(await Service<IKapitelAccess>().GetKapitel(thema))
			: new Stack<Kapitel>(kapitelList);

		HashSet<string>? selectedKapitel = pruefung
			? await Service<ISettingsFunc>().GetSetting<HashSet<string>>(x => x.SelectedKapitelPruefung, thema)
			: await Service<ISettingsFunc>().GetSetting<HashSet<string>>(x => x.SelectedKapitel, thema);

		// A missing or empty selection means no filter at all, not an empty result.
		if (selectedKapitel is null || selectedKapitel.Count == 0)
		{
			return kapitels;
		}

		return kapitels.Where(x => selectedKapitel.Contains(x.obj_id));
	}

	public virtual async Task<IEnumerable<Unterkapitel>> FilterUnterkapitelList(Thema thema, IEnumerable<Unterkapitel>? unterkapitelList = null, bool pruefung = false)
	{
		Stack<Unterkapitel> unterkapitels = unterkapitelList == null
			? new Stack<Unterkapitel>(await Service<IKapitelAccess>().GetUnterkapitelFromKapitel(thema.obj_id))
			: new Stack<Unterkapitel>(unterkapitelList);

		HashSet<string>? selectedKapitel = pruefung
			? await Service<ISettingsFunc>().GetSetting<HashSet<string>>(x => x.SelectedKapitelPruefung, thema)
			: await Service<ISettingsFunc>().GetSetting<HashSet<string>>(x => x.SelectedKapitel, thema);

		if (selectedKapitel == null || selectedKapitel.Count == 0)
		{
			return unterkapitels;
		}

		// Subchapters are matched by their parent Kapitel_id against the same set of selected
		// chapter ids that FilterKapitelList uses.
		return unterkapitels.Where(x => selectedKapitel.Contains(x.Kapitel_id));
	}
}
