/*
 * Declares reading a Thema's GemerkteFrage entries relative to a save time, and deleting them
 * relative to a reset time.
 */
using System;
using Lernplattform.Core;

namespace Lernplattform.Database;

public interface IGemerkteFragenAccess
{
    Task<List<GemerkteFrage>> GetGemerkteFragen(Thema thema, long saveTime);
    Task DeleteGemerkteFragen(Thema thema, DateTime lastReset);
}
