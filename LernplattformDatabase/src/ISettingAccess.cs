/*
 * Declares storing and reading named settings, optionally scoped by Thema or Gebiet id. Reads take
 * the target type either as a type argument or as a Type, and return an untyped object.
 */
using System;
using Lernplattform.Core;

namespace Lernplattform.Database;

public interface ISettingAccess
{
    Task SaveToDatabase<TValue>(
        string name,
        TValue value,
        string? themaId = null,
        string? gebietId = null);

    Task<object?> GetSettingFromDatabase<TValue>(
        string name,
        string? themaId = null,
        string? gebietId = null);

    Task<object?> GetSettingFromDatabase(
        string name,
        Type valueType,
        string? themaId = null,
        string? gebietId = null);
}
