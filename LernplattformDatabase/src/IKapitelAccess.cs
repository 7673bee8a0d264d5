/*
 * Declares async reads of Kapitel per Thema, of the Pruefung Kapitel list, and of Unterkapitel;
 * the last two are keyed by a Thema id.
 */
using Lernplattform.Core;

namespace Lernplattform.Database;

public interface IKapitelAccess
{
    Task<List<Unterkapitel>> GetUnterkapitelFromKapitel(string themaId);

    Task<List<Kapitel>> GetKapitel(Thema thema);

    Task<List<Kapitel>> GetKapitelListPruefung(string themaId);
}
