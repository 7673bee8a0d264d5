/*
 * Declares the async contract for Frage data. It covers a single lookup by id, counts and lists
 * scoped to a Thema, Kapitel or Unterkapitel, and filtered lists: marked, wrongly answered under a
 * Lernalgorithmus, updated, or without Kapitel. It also toggles or checks the marked state. The
 * overloads let callers ask the same question at any of the three levels.
 */
using Lernplattform.Core;

namespace Lernplattform.Database;

public interface IFrageAccess
{
    Task<Frage> GetFrage(string frageId);
    Task<int> GetFrageAnzahl(Thema thema);
    Task<int> GetFrageAnzahl(Kapitel kapitel);
    Task<int> GetFrageAnzahl(Unterkapitel unterkapitel);
    Task<List<Frage>> GetFrageNoKapitel(Thema thema);
    Task<List<Frage>> GetAllFragen();
    Task<List<Frage>> GetFragen(Thema thema);
    Task<List<Frage>> GetFragen(Kapitel kapitel);
    Task<List<Frage>> GetFragen(Unterkapitel unterkapitel);
    Task<List<Frage>> GetGemerkteFragen(Thema thema);
    Task<List<Frage>> GetWrongAnswerdFragen(Thema thema, Lernalgorithmus lernalgorithmus);
    Task<List<Frage>> GetAktualisierteFragen(Thema thema);
    Task<bool> ToggleFrageMerken(Frage frage);
    Task<bool> IsFrageGemerkt(string frageId);
    Task<int> AnzahlFragenPruefungOnly(string themaId);
}
