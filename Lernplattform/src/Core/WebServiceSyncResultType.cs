namespace Lernplattform.Core;

/// <summary>
/// Möchliche Rückgabetypen für den WebServiceSync
/// </summary>
public enum WebServiceSyncResultType
{
    /// <summary>
    /// Erfolg
    /// </summary>
    Success,

    /// <summary>
    /// Es gab nichts lokal oder Serverseitig zum synchronisieren
    /// </summary>
    NothingToSync,

    /// <summary>
    /// Der angegebene Benutzer ist nicht angemeldet
    /// </summary>
    FalseAccount,
    /// <summary>
    /// Any failure other than a wrong account, such as a failed request or server error.
    /// </summary>
    Error
}
