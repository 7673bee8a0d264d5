/*
 * Declares chapter filtering for a topic: checks for chapter selection, predefined selections, and
 * asynchronous filtering of chapter and subchapter lists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lernplattform.Core;

namespace Lernplattform.Logic
{
	public interface IKapitelFilterFunc
	{
		bool HasKapitelSelectionAfterDownload(Thema thema);
		bool HasKapitelauswahl(Thema thema);
		/// <summary>
		/// withUserDefined defaults to false.
		/// </summary>
		List<KapitelSelection> GetPredefinedKapitels(bool withUserDefined = false);
		/// <summary>
		/// kapitelList defaults to null and pruefung to false; the same defaults apply to the
		/// subchapter variant.
		/// </summary>
		Task<IEnumerable<Kapitel>> FilterKapitelList(Thema thema, IEnumerable<Kapitel> kapitelList = null, bool pruefung = false);
		Task<IEnumerable<Unterkapitel>> FilterUnterkapitelList(Thema thema, IEnumerable<Unterkapitel> unterkapitelList = null, bool pruefung = false);
	}
}
