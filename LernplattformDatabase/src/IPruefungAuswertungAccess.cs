/*
 * Declares loading a Thema's latest PruefungAuswertung, loading its items and answers by the int
 * PruefungAuswertung id, and saving a complete PruefungAuswertung.
 */
namespace Lernplattform.Database;

public interface IPruefungAuswertungAccess
{
    Task<PruefungAuswertung> GetPruefungAuswertung(string themaId);

    Task<List<PruefungAuswertungItem>> GetPruefungAuswertungItem(int pruefungAuswertungId);

    Task<List<PruefungAuswertungAntwort>> GetPruefungAuswertungAntwort(int pruefungAuswertungId);
    Task Save(PruefungAuswertung pruefungAuswertung);
}
