/*
 * Manages Thema rows and the content attached to them. Subscription flags are set per Thema, and
 * cleared for every Thema that is not downloaded. ResetLernstand deletes the FrageScore, Scores
 * and GemerkteFrage rows of a Thema's Fragen. DeleteThema strips the Thema's content in one
 * transaction but keeps the Thema row, only setting IsDownloaded to false, which puts it in reach
 * of ResetSubscribedThemen.
 */
using System;
using Lernplattform.Core;

namespace Lernplattform.Database;

public class ThemaAccess : DatabaseClient, IThemaAccess
{
    public async Task<List<Thema>> GetThemenList()
    {
        return await database.Table<Thema>().ToListAsync();
    }

    public async Task<byte[]> LoadThemaIcon(string themaId)
    {
        // The icon is the first Bild of the Thema whose Type is AppIcon; if there is none, null is
        // returned. DeleteThema removes these Bild rows along with the rest.
        var icon = await database.Table<Bild>()
            .Where(a => a.Thema_id == themaId && a.Type == "AppIcon").FirstOrDefaultAsync();
        return icon?.Daten;
    }

    public async Task SetThemaSubscribed(string themaId)
    {
        _ = await database.ExecuteWithLogAsync(
            /*language=sqlite*/ "UPDATE Thema SET IsSubscribed = 1 WHERE obj_id = ?", themaId);
    }

    public async Task ResetSubscribedThemen()
    {
        // Downloaded Themen keep their IsSubscribed flag; only those with IsDownloaded 0 are
        // cleared.
        _ = await database.ExecuteWithLogAsync(
            /*language=sqlite*/ "UPDATE Thema SET IsSubscribed = 0 WHERE IsDownloaded = 0");
    }

    public async Task ResetLernstand(Thema thema, Lernalgorithmus lernalgorithmus)
    {
        // Runs in one transaction, so a failure part way through rolls back and no Frage is left
        // half reset.
        await database.RunInTransactionAsync(conn =>
        {
            var fragen = conn.QueryScalars<string>(
                /*language=sqlite */
                "SELECT Frage.obj_id FROM Frage WHERE Frage.thema_id = ?", thema.obj_id);
            foreach (var frageId in fragen)
            {
                _ = conn.ExecuteWithLog(
                    /*language=sqlite */
                    "DELETE FROM FrageScore WHERE FrageScore.frage_id = ? AND " +
                    "FrageScore.Lernalgorithmus = ?", frageId, lernalgorithmus);
                // GemerkteFrage rows are removed regardless of Lernalgorithmus, unlike the rows in
                // the two score tables.
                _ = conn.ExecuteWithLog(
                    /*language=sqlite */
                    "DELETE FROM GemerkteFrage WHERE GemerkteFrage.frage_id = ?", frageId);
                _ = conn.ExecuteWithLog(
                    /*language=sqlite */
                    "DELETE FROM Scores WHERE Scores.frage_id = ? AND " +
                    "Scores.Lernalgorithmus = ?", frageId, lernalgorithmus);
            }
        });
    }

    public async Task DeleteThema(Thema thema, bool removeScore = false, bool removeMarkedQuestions = false,
        ProgressCalculator progressCalculator = null)
    {
        // Progress runs 0, 22.5, 45, 67.5, 90, 95 and 100 across the phases below; each half-way
        // mark is reported only when its loop has at least one element.
        progressCalculator?.Report(0, "DeleteThema_Start");
        await database.RunInTransactionAsync(conn =>
        {
            // Answer ids are found through a join with Frage, so this phase must run before any
            // Frage or Antwort row is deleted; each answer's AntwortAuswahl, Bild, Datei and Video
            // rows go first.
            var antworten = conn.QueryScalars<string>(
                /*language=sqlite */
                "SELECT Antwort.obj_id FROM Antwort INNER JOIN Frage ON Antwort.frage_id = Frage.obj_id " +
                "WHERE Frage.thema_id = ?", thema.obj_id);
            for (var i = 0; i < antworten.Count; i++)
            {
                var antwortId = antworten[i];
                _ = conn.ExecuteWithLog(
                    /*language=sqlite */
                    "DELETE FROM AntwortAuswahl WHERE AntwortAuswahl.antwort_id = ?", antwortId);
                _ = conn.ExecuteWithLog(
                    /*language=sqlite */
                    "DELETE FROM Bild WHERE Bild.antwort_id = ?", antwortId);
                _ = conn.ExecuteWithLog(
                    /*language=sqlite */
                    "DELETE FROM Datei WHERE Datei.antwort_id = ?", antwortId);
                _ = conn.ExecuteWithLog(
                    /*language=sqlite */
                    "DELETE FROM  Video WHERE Video.antwort_id = ?", antwortId);
                // Integer division picks the middle index: 10 answers report at i 5, and a single
                // answer reports at i 0.
                if (antworten.Count / 2 == i)
                    progressCalculator?.Report(45 / 2.0);
            }

            progressCalculator?.Report(45);

            var fragen = conn.QueryScalars<string>(
                /*language=sqlite */
                "SELECT Frage.obj_id FROM Frage WHERE Frage.thema_id = ?", thema.obj_id);
            for (var i = 0; i < fragen.Count; i++)
            {
                var frageId = fragen[i];
                // The Datei ids of the Frage's videos are read now, because the Video rows are
                // deleted further down in this iteration and the ids could not be found
                // afterwards.
                var videos
                    = conn.QueryScalars<string>(
                        /*language=sqlite */
                        "SELECT Video.datei_id FROM Video WHERE Video.frage_id = ?", frageId);
                for (var j = 0; j < videos.Count; j++)
                {
                    var videoid = videos[j];
                    _ = conn.ExecuteWithLog(
                        /*language=sqlite */
                        "DELETE  FROM Datei WHERE Datei.obj_id = ?", videoid);
                    _ = conn.ExecuteWithLog(
                        /*language=sqlite */
                        "DELETE FROM Bild WHERE Bild.video_id = ?", videoid);
                }

                _ = conn.ExecuteWithLog(
                    /*language=sqlite */
                    "DELETE FROM Antwort WHERE Antwort.frage_id = ?", frageId);

                // Score and GemerkteFrage rows stay unless the caller asks for their removal.
                if (removeScore)
                {
                    _ = conn.ExecuteWithLog(
                        /*language=sqlite */
                        "DELETE FROM FrageScore WHERE FrageScore.frage_id = ?", frageId);
                    _ = conn.ExecuteWithLog(
                        /*language=sqlite */
                        "DELETE FROM Scores WHERE Scores.frage_id = ?", frageId);
                }

                if (removeMarkedQuestions)
                    _ = conn.ExecuteWithLog(
                        /*language=sqlite */
                        "DELETE FROM GemerkteFrage WHERE GemerkteFrage.frage_id = ?", frageId);
                _ = conn.ExecuteWithLog(
                    /*language=sqlite */
                    "DELETE FROM Bild WHERE Bild.frage_id = ?", frageId);
                _ = conn.ExecuteWithLog(
                    /*language=sqlite */
                    "DELETE FROM Datei WHERE Datei.frage_id = ?", frageId);
                _ = conn.ExecuteWithLog(
                    /*language=sqlite */
                    "DELETE FROM Video WHERE Video.frage_id = ?", frageId);

                if (fragen.Count / 2 == i)
                    progressCalculator?.Report(67.5);
            }

            progressCalculator?.Report(90);

            // This loop is where Frage rows are removed, matched by kapitel_id, together with each
            // Kapitel's Unterkapitel rows.
            var kapitelIds = conn.QueryScalars<string>(
                /*language=sqlite */
                "SELECT Kapitel.obj_id FROM Kapitel WHERE Kapitel.thema_id = ?", thema.obj_id);
            for (var i = 0; i < kapitelIds.Count; i++)
            {
                var kapitelId = kapitelIds[i];
                _ = conn.ExecuteWithLog(
                    /*language=sqlite */
                    "DELETE FROM Unterkapitel WHERE Unterkapitel.kapitel_id = ?", kapitelId);
                _ = conn.ExecuteWithLog(
                    /*language=sqlite */
                    "DELETE FROM Frage WHERE Frage.kapitel_id = ?", kapitelId);
            }

            progressCalculator?.Report(95);

            // Thema-level Bild rows, including the AppIcon read by LoadThemaIcon, and the Thema's
            // Kapitel and Setting rows go last.
            _ = conn.ExecuteWithLog(
                /*language=sqlite */
                "DELETE FROM Bild WHERE Bild.thema_id = ?", thema.obj_id);
            _ = conn.ExecuteWithLog(
                /*language=sqlite */
                "DELETE FROM Kapitel WHERE Kapitel.thema_id = ?", thema.obj_id);
            _ = conn.ExecuteWithLog(
                /*language=sqlite */
                "DELETE FROM Setting WHERE Setting.thema_id = ?", thema.obj_id);

            // The Thema row itself stays, marked as not downloaded.
            _ = conn.ExecuteWithLog(
                /*language=sqlite */
                "UPDATE Thema SET IsDownloaded = ? WHERE Thema.obj_id = ?", false, thema.obj_id);

            progressCalculator?.Report(100);
        });
    }
}
