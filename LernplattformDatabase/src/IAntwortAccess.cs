/*
 * Declares async lookups of Antwort lists by Thema or Frage id, and of AntwortAuswahl lists by
 * Antwort id.
 */
using Lernplattform.Core;

namespace Lernplattform.Database;

public interface IAntwortAccess
{
    Task<List<Antwort>> GetFragenAntworten(Thema thema);
    Task<List<Antwort>> GetAntworten(string frageId);
    Task<List<AntwortAuswahl>> GetAntwortAuswahl(string antwortId);
}
