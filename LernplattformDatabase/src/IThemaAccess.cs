/*
 * Declares Thema list and icon reads, subscription flag updates, and resetting the Lernstand under
 * one Lernalgorithmus. It also declares deleting a Thema's content, with optional removal of
 * scores and marked Fragen and with progress reporting.
 */
using Lernplattform.Core;

namespace Lernplattform.Database;

public interface IThemaAccess
{
    Task<List<Thema>> GetThemenList();
    Task<byte[]?> LoadThemaIcon(string themaId);

    Task ResetSubscribedThemen();
    Task SetThemaSubscribed(string themaId);
    Task DeleteThema(Thema thema, bool removeScore = false, bool removeMarkedQuestions = false, ProgressCalculator progressCalculator = null);
    Task ResetLernstand(Thema thema, Lernalgorithmus lernalgorithmus);
}
