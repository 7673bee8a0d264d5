/*
 * Declares generic table access for any type with a parameterless constructor: whole-table and
 * predicate reads, raw SQLite queries, and commands with positional arguments. The write calls
 * (execute, insert, replace-or-update and clear) return an int. It also covers two bulk paths:
 * importing a Thema from a file with progress and cancellation, and applying a change list from
 * the web server with optional deletions keyed by type and id.
 */
using System.Linq.Expressions;
using Lernplattform.Core;

namespace Lernplattform.Database;

public interface IGeneralAccess
{
    Task<List<T>> GetTable<T>() where T : new();

    Task<List<T>> QueryAsync<T>(
        /*language=SQLite */
        string sql) where T : new();

    Task<int> ExecuteAsync(
        /*language=SQLite */
        string sql, params object?[] args);

    Task<List<T>> GetTableWhere<T>(Expression<Func<T, bool>> predExpr) where T : new();
    Task<T> GetObjectWhere<T>(Expression<Func<T, bool>> predExpr) where T : new();
    Task<int> Insert<T>(object obj) where T : new();
    Task<int> ReplaceOrUpdate<T>(object obj) where T : new();
    Task<int> ClearTable<T>() where T : new();

    Task ImportFromFile(string filePath, string themaId, ProgressCalculator progressCallback,
        CancellationToken cancellationToken, bool setDownloaded = true);

    Task<bool> UpdateFromWebserver(IEnumerable<object?> changeList,
        Dictionary<Type, IEnumerable<string>>? deleteDictionary = null,
        ProgressCalculator? progressCallback = null);
}
