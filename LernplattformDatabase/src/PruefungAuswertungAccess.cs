/*
 * Stores one PruefungAuswertung per Thema together with its PruefungAuswertungItem and
 * PruefungAuswertungAntwort rows, which point to it through pruefungauswertung_id. Save first
 * wipes every earlier record of the same Thema, then writes the header and both child lists in one
 * transaction. The readers fetch the newest header for a Thema, then its children by that header's
 * obj_id.
 */
using System;

namespace Lernplattform.Database;

public class PruefungAuswertungAccess : DatabaseClient, IPruefungAuswertungAccess
{
    public async Task<PruefungAuswertung> GetPruefungAuswertung(string themaId)
    {
        // The newest by SaveTime wins; the result is null when the Thema has none stored.
        return await database.Table<PruefungAuswertung>()
            .Where(a => a.thema_id == themaId)
            .OrderByDescending(a => a.SaveTime)
            .FirstOrDefaultAsync();
    }

    public async Task<List<PruefungAuswertungItem>> GetPruefungAuswertungItem(int pruefungAuswertungId)
    {
        // Items come back sorted by KapitelNr and the answers below by Nr; an unknown id gives an
        // empty list.
        return await database.Table<PruefungAuswertungItem>()
            .Where(a => a.pruefungauswertung_id == pruefungAuswertungId)
            .OrderBy(a => a.KapitelNr)
            .ToListAsync();
    }

    public async Task<List<PruefungAuswertungAntwort>> GetPruefungAuswertungAntwort(int pruefungAuswertungId)
    {
        return await database.Table<PruefungAuswertungAntwort>()
            .Where(a => a.pruefungauswertung_id == pruefungAuswertungId)
            .OrderBy(a => a.Nr)
            .ToListAsync();
    }

    public async Task Save(PruefungAuswertung pruefungAuswertung)
    {
        // Earlier records of the Thema are deleted by separate statements before the transaction
        // begins.
        await DeleteOldPruefungsauswertungen(pruefungAuswertung.thema_id);
        // The header is inserted first, so that its obj_id can be copied into every child row
        // before those rows are inserted.
        await database.RunInTransactionAsync(conn =>
        {
            _ = conn.Insert(pruefungAuswertung);
            for (int x = 0; x < pruefungAuswertung.Auswertung.Count; x++)
                pruefungAuswertung.Auswertung[x].pruefungauswertung_id = pruefungAuswertung.obj_id;
            _ = conn.InsertAll(pruefungAuswertung.Auswertung);
            for (int x = 0; x < pruefungAuswertung.Antworten.Count; x++)
                pruefungAuswertung.Antworten[x].pruefungauswertung_id = pruefungAuswertung.obj_id;
            _ = conn.InsertAll(pruefungAuswertung.Antworten);
        });
    }

    /// <summary>
    /// Child rows go first because their subqueries find the parents through PruefungAuswertung;
    /// deleting the headers earlier would leave the children unmatched and still in place.
    /// </summary>
    private async Task DeleteOldPruefungsauswertungen(string thema_id)
    {
        _ = await database.ExecuteWithLogAsync(
            /*language=sqlite */
            "DELETE FROM PruefungAuswertungItem WHERE pruefungauswertung_id IN " +
            "(SELECT obj_id FROM PruefungAuswertung WHERE thema_id = ?)", thema_id);
        _ = await database.ExecuteWithLogAsync(
            /*language=sqlite */
            "DELETE FROM PruefungAuswertungAntwort WHERE pruefungauswertung_id IN " +
            "(SELECT obj_id FROM PruefungAuswertung WHERE thema_id = ?)", thema_id);
        _ = await database.ExecuteWithLogAsync(/*language=sqlite */
            """
            DELETE FROM PruefungAuswertung WHERE thema_id = ?
            """, thema_id);
    }
}
