/*
 * Adds error-wrapping execution and reflection-based upsert helpers to sqlite-net connections.
 * ExecuteWithLog and ExecuteWithLogAsync rewrap SQLiteException as DatabaseException, carrying the
 * failing SQL and its arguments. The upsert methods map each object's runtime type through
 * TableMapping and build an INSERT over all columns not marked NoWebUpdate. BuildConflictClause
 * then appends ON CONFLICT targets taken from primary-key, Unique and unique-Indexed columns,
 * updating the remaining columns. Upsert and UpsertAsync handle one object, while UpsertAll and
 * UpsertAllAsync repeat the same steps per object, optionally inside one transaction.
 */
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using SQLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Lernplattform.Database;

public static class SQLiteExtentions
{
    /// <summary>
    /// Only SQLiteException is rewrapped, with the original kept as the inner exception; any other
    /// exception passes through unchanged.
    /// </summary>
    public static async Task<int> ExecuteWithLogAsync(this SQLiteAsyncConnection connection, string query, params object[] args)
    {
        try
        {
            return await connection.ExecuteAsync(query, args);
        }
        catch (SQLiteException ex)
        {
            throw new DatabaseException(query, args, ex.Message, ex);
        }
    }
    /// <summary>
    /// Synchronous twin for a plain SQLiteConnection, which is also what transaction callbacks
    /// receive.
    /// </summary>
    public static int ExecuteWithLog(this SQLiteConnection connection, string query, params object[] args)
    {
        try
        {
            return connection.Execute(query, args);
        }
        catch (SQLiteException ex)
        {
            throw new DatabaseException(query, args, ex.Message, ex);
        }
    }
    /// <summary>
    /// Returns true whenever it completes, and failures surface as exceptions. A null obj writes
    /// nothing and also returns true.
    /// </summary>
    public static async Task<bool> UpsertAsync<T>(this SQLiteAsyncConnection connection, T obj) where T : new()
    {
        if (obj == null) return true;
        // The mapping comes from obj.GetType(), so a derived runtime type maps to its own table
        // and columns rather than to those of T.
        var mapping = new TableMapping(obj.GetType());
        int count = 0;
        // All four arrays are sized to the full column count. count, upsertIndex and updateIndex
        // track how many slots are filled, and only those prefixes are used later.
        var args = new object[mapping.Columns.Length];
        var columns = new string[mapping.Columns.Length];
        int upsertIndex = 0;
        var upsertColumns = new string[mapping.Columns.Length];
        int updateIndex = 0;
        var updateColumns = new string[mapping.Columns.Length];
        for (int i = 0; i < mapping.Columns.Length; i++)
        {
            var column = mapping.Columns[i];

            // NoWebUpdate columns are left out of both the insert and the update, so an existing
            // row keeps its stored value. On a new row, SQLite fills that column with its default
            // or NULL.
            if (Attribute.IsDefined(column.PropertyInfo, typeof(NoWebUpdateAttribute))) continue;

            columns[count] = column.Name;
            // Values are bound as parameters, while table and column names come from the mapping.
            args[count] = column.GetValue(obj);
            count++;
            // The primary key, any Unique column and any unique Indexed column become conflict
            // targets, and every other column is overwritten on conflict.
            if (column.IsPK) // PK
            {
                upsertColumns[upsertIndex] = column.Name;
                upsertIndex++;
            }
            else if (Attribute.IsDefined(column.PropertyInfo, typeof(UniqueAttribute))) // ForeignKey
            {
                upsertColumns[upsertIndex] = column.Name;
                upsertIndex++;
            }
            else if (Attribute.IsDefined(column.PropertyInfo, typeof(IndexedAttribute)) && Attribute.GetCustomAttribute(column.PropertyInfo, typeof(IndexedAttribute)) is IndexedAttribute u && u.Unique)
            {
                upsertColumns[upsertIndex] = column.Name;
                upsertIndex++;
            }
            else // nicht PK und nicht ForeignKey, deshalb für Update
            {
                updateColumns[updateIndex] = column.Name;
                updateIndex++;
            }
        }
        // Example: columns obj_id (PK), code (Unique), name and nr give INSERT INTO T
        // (obj_id,code,name,nr) VALUES (?,?,?,?), which is four placeholders for four arguments.
        var placeholders = new string[count];
        Array.Fill(placeholders, "?");
        var query = $"INSERT INTO {mapping.TableName} ({string.Join(',', columns, 0, count)}) " +
            $"VALUES ({string.Join(',', placeholders)})";
        // With no key column there is nothing to conflict on, so a plain INSERT runs.
        // args[..count] copies only the filled slots, so the argument count matches the
        // placeholders.
        if (upsertIndex == 0) // kein Index vorhanden
        {
            await connection.ExecuteWithLogAsync(query, args[..count]);
            return true;
        }
        // Only the first updateIndex entries are joined later, so the unused null slots of
        // updateColumns never reach the SQL.
        var updates = updateColumns.Select(x => x + " = excluded." + x).ToArray();
        // SQLite needs each ON CONFLICT column list to match a unique index or primary key exactly;
        // a table with both a primary key and a separate unique column gets one clause per target.
        var upsert = BuildConflictClause(mapping, upsertColumns, upsertIndex, updates, updateIndex);
        // For the example, this appends ON CONFLICT(obj_id) DO UPDATE SET name = excluded.name, nr
        // = excluded.nr, followed by ON CONFLICT(code) with the same action. Here excluded is the
        // row whose insert conflicted.
        await connection.ExecuteWithLogAsync(query + " " + upsert, args[..count]);
        return true;
    }
    /// <summary>
    /// Objects may be of mixed types because the mapping is rebuilt per object. With
    /// runInTransaction the batch runs in one transaction and an error yields false; without it,
    /// each object is written separately and the first failure throws.
    /// </summary>
    public static async Task<bool> UpsertAllAsync(this SQLiteAsyncConnection connection, IEnumerable<object> objects, bool runInTransaction = true)
    {
        if (runInTransaction)
        {
            // Inside the transaction, any exception is reported through Context.ReportException
            // and swallowed, so the transaction callback completes normally and the caller
            // receives false.
            Exception error = null;
            // The callback receives a synchronous SQLiteConnection, which is why the writes inside
            // use ExecuteWithLog rather than the async variant.
            await connection.RunInTransactionAsync((conn) =>
            {
                try
                {
                    // Count() and ElementAt() are evaluated on objects on each pass, so a lazily
                    // produced sequence is enumerated again and must yield the same items each
                    // time.
                    for (int oInd = 0; oInd < objects.Count(); oInd++)
                    {
                        var obj = objects.ElementAt(oInd);
                        // A null element throws at GetType here; in this branch that is caught,
                        // and the method returns false.
                        var mapping = new TableMapping(obj.GetType());
                        int count = 0;
                        var args = new object[mapping.Columns.Length];
                        var columns = new string[mapping.Columns.Length];
                        int upsertIndex = 0;
                        var upsertColumns = new string[mapping.Columns.Length];
                        int updateIndex = 0;
                        var updateColumns = new string[mapping.Columns.Length];
                        for (int i = 0; i < mapping.Columns.Length; i++)
                        {
                            var column = mapping.Columns[i];
                            if (Attribute.IsDefined(column.PropertyInfo, typeof(NoWebUpdateAttribute))) continue;
                            columns[count] = column.Name;
                            args[count] = column.GetValue(obj);
                            count++;
                            if (column.IsPK) // PK
                            {
                                upsertColumns[upsertIndex] = column.Name;
                                upsertIndex++;
                            }
                            else if (Attribute.IsDefined(column.PropertyInfo, typeof(UniqueAttribute))) // ForeignKey
                            {
                                upsertColumns[upsertIndex] = column.Name;
                                upsertIndex++;
                            }
                            else if (Attribute.IsDefined(column.PropertyInfo, typeof(IndexedAttribute)) && Attribute.GetCustomAttribute(column.PropertyInfo, typeof(IndexedAttribute)) is IndexedAttribute u && u.Unique)
                            {
                                upsertColumns[upsertIndex] = column.Name;
                                upsertIndex++;
                            }
                            else // nicht PK und nicht ForeignKey, deshalb für Update
                            {
                                updateColumns[updateIndex] = column.Name;
                                updateIndex++;
                            }
                        }
                        var placeholders = new string[count];
                        Array.Fill(placeholders, "?");
                        var query = $"INSERT INTO {mapping.TableName} ({string.Join(',', columns, 0, count)}) " +
                            $"VALUES ({string.Join(',', placeholders)})";
                        if (upsertIndex == 0) // kein Index vorhanden
                        {
                            // The write goes through conn, the transaction's connection, so the
                            // statement joins the transaction.
                            conn.ExecuteWithLog(query, args[..count]);
                            continue;
                        }
                        var updates = updateColumns.Select(x => x + " = excluded." + x).ToArray();
                        var upsert = BuildConflictClause(mapping, upsertColumns, upsertIndex, updates, updateIndex);
                        // Each object becomes one INSERT statement, so a batch of n objects runs n
                        // statements inside the single transaction.
                        conn.ExecuteWithLog(query + " " + upsert, args[..count]);
                    }
                }
                catch (Exception ex)
                {
                    // The catch surrounds the whole loop, so the first failing object stops the
                    // batch and its exception is the one kept.
                    error = ex;
                }
            });
            if (error != null)
            {
                await Context.ReportException(error);
                return false;
            }
        }
        else
        {
            // Without a transaction, each statement commits on its own and a DatabaseException
            // from any object propagates to the caller, so the objects before it stay written.
            for (int oInd = 0; oInd < objects.Count(); oInd++)
            {
                var obj = objects.ElementAt(oInd);
                var mapping = new TableMapping(obj.GetType());
                int count = 0;
                var args = new object[mapping.Columns.Length];
                var columns = new string[mapping.Columns.Length];
                int upsertIndex = 0;
                var upsertColumns = new string[mapping.Columns.Length];
                int updateIndex = 0;
                var updateColumns = new string[mapping.Columns.Length];
                for (int i = 0; i < mapping.Columns.Length; i++)
                {
                    var column = mapping.Columns[i];
                    if (Attribute.IsDefined(column.PropertyInfo, typeof(NoWebUpdateAttribute))) continue;
                    columns[count] = column.Name;
                    args[count] = column.GetValue(obj);
                    count++;
                    if (column.IsPK) // PK
                    {
                        upsertColumns[upsertIndex] = column.Name;
                        upsertIndex++;
                    }
                    else if (Attribute.IsDefined(column.PropertyInfo, typeof(UniqueAttribute))) // ForeignKey
                    {
                        upsertColumns[upsertIndex] = column.Name;
                        upsertIndex++;
                    }
                    else if (Attribute.IsDefined(column.PropertyInfo, typeof(IndexedAttribute)) && Attribute.GetCustomAttribute(column.PropertyInfo, typeof(IndexedAttribute)) is IndexedAttribute u && u.Unique)
                    {
                        upsertColumns[upsertIndex] = column.Name;
                        upsertIndex++;
                    }
                    else // nicht PK und nicht ForeignKey, deshalb für Update
                    {
                        updateColumns[updateIndex] = column.Name;
                        updateIndex++;
                    }
                }
                var placeholders = new string[count];
                Array.Fill(placeholders, "?");
                var query = $"INSERT INTO {mapping.TableName} ({string.Join(',', columns, 0, count)}) " +
                    $"VALUES ({string.Join(',', placeholders)})";
                if (upsertIndex == 0) // kein Index vorhanden
                {
                    await connection.ExecuteWithLogAsync(query, args[..count]);
                    continue;
                }
                var updates = updateColumns.Select(x => x + " = excluded." + x).ToArray();
                var upsert = BuildConflictClause(mapping, upsertColumns, upsertIndex, updates, updateIndex);
                await connection.ExecuteWithLogAsync(query + " " + upsert, args[..count]);
            }
        }
        // Reached only after all objects were written without an exception.
        return true;
    }
    /// <summary>
    /// Synchronous counterpart of UpsertAsync, with the same column rules and statement shape,
    /// executing through ExecuteWithLog.
    /// </summary>
    public static bool Upsert<T>(this SQLiteConnection connection, T obj) where T : new()
    {
        if (obj == null) return true;
        var mapping = new TableMapping(obj.GetType());
        int count = 0;
        var args = new object[mapping.Columns.Length];
        var columns = new string[mapping.Columns.Length];
        int upsertIndex = 0;
        var upsertColumns = new string[mapping.Columns.Length];
        int updateIndex = 0;
        var updateColumns = new string[mapping.Columns.Length];
        for (int i = 0; i < mapping.Columns.Length; i++)
        {
            var column = mapping.Columns[i];

            if (Attribute.IsDefined(column.PropertyInfo, typeof(NoWebUpdateAttribute))) continue;

            columns[count] = column.Name;
            args[count] = column.GetValue(obj);
            count++;
            if (column.IsPK) // PK
            {
                upsertColumns[upsertIndex] = column.Name;
                upsertIndex++;
            }
            else if (Attribute.IsDefined(column.PropertyInfo, typeof(UniqueAttribute))) // ForeignKey
            {
                upsertColumns[upsertIndex] = column.Name;
                upsertIndex++;
            }
            else if (Attribute.IsDefined(column.PropertyInfo, typeof(IndexedAttribute)) && Attribute.GetCustomAttribute(column.PropertyInfo, typeof(IndexedAttribute)) is IndexedAttribute u && u.Unique)
            {
                upsertColumns[upsertIndex] = column.Name;
                upsertIndex++;
            }
            else // nicht PK und nicht ForeignKey, deshalb für Update
            {
                updateColumns[updateIndex] = column.Name;
                updateIndex++;
            }
        }
        var placeholders = new string[count];
        Array.Fill(placeholders, "?");
        var query = $"INSERT INTO {mapping.TableName} ({string.Join(',', columns, 0, count)}) " +
            $"VALUES ({string.Join(',', placeholders)})";
        if (upsertIndex == 0) // kein Index vorhanden
        {
            connection.ExecuteWithLog(query, args[..count]);
            return true;
        }
        var updates = updateColumns.Select(x => x + " = excluded." + x).ToArray();
        var upsert = BuildConflictClause(mapping, upsertColumns, upsertIndex, updates, updateIndex);
        connection.ExecuteWithLog(query + " " + upsert, args[..count]);
        return true;
    }
    /// <summary>
    /// Synchronous batch variant. Unlike UpsertAllAsync nothing is caught here, so an error ends
    /// the batch with an exception instead of a false result; otherwise the method returns true.
    /// </summary>
    public static bool UpsertAll(this SQLiteConnection connection, IEnumerable<object> objects, bool runInTransaction = true)
    {
        if (runInTransaction)
        {
            // The lambda writes through the captured connection, the same one that runs the
            // transaction, so all statements belong to it. An exception thrown inside makes
            // sqlite-net roll back and rethrow it to the caller.
            connection.RunInTransaction(() =>
            {
                for (int oInd = 0; oInd < objects.Count(); oInd++)
                {
                    var obj = objects.ElementAt(oInd);
                    var mapping = new TableMapping(obj.GetType());
                    int count = 0;
                    var args = new object[mapping.Columns.Length];
                    var columns = new string[mapping.Columns.Length];
                    int upsertIndex = 0;
                    var upsertColumns = new string[mapping.Columns.Length];
                    int updateIndex = 0;
                    var updateColumns = new string[mapping.Columns.Length];
                    for (int i = 0; i < mapping.Columns.Length; i++)
                    {
                        var column = mapping.Columns[i];
                        if (Attribute.IsDefined(column.PropertyInfo, typeof(NoWebUpdateAttribute))) continue;
                        columns[count] = column.Name;
                        args[count] = column.GetValue(obj);
                        count++;
                        if (column.IsPK) // PK
                        {
                            upsertColumns[upsertIndex] = column.Name;
                            upsertIndex++;
                        }
                        else if (Attribute.IsDefined(column.PropertyInfo, typeof(UniqueAttribute))) // ForeignKey
                        {
                            upsertColumns[upsertIndex] = column.Name;
                            upsertIndex++;
                        }
                        else if (Attribute.IsDefined(column.PropertyInfo, typeof(IndexedAttribute)) && Attribute.GetCustomAttribute(column.PropertyInfo, typeof(IndexedAttribute)) is IndexedAttribute u && u.Unique)
                        {
                            upsertColumns[upsertIndex] = column.Name;
                            upsertIndex++;
                        }
                        else // nicht PK und nicht ForeignKey, deshalb für Update
                        {
                            updateColumns[updateIndex] = column.Name;
                            updateIndex++;
                        }
                    }
                    var placeholders = new string[count];
                    Array.Fill(placeholders, "?");
                    var query = $"INSERT INTO {mapping.TableName} ({string.Join(',', columns, 0, count)}) " +
                        $"VALUES ({string.Join(',', placeholders)})";
                    if (upsertIndex == 0) // kein Index vorhanden
                    {
                        connection.ExecuteWithLog(query, args[..count]);
                        continue;
                    }
                    var updates = updateColumns.Select(x => x + " = excluded." + x).ToArray();
                    var upsert = BuildConflictClause(mapping, upsertColumns, upsertIndex, updates, updateIndex);
                    connection.ExecuteWithLog(query + " " + upsert, args[..count]);
                }
            });
        }
        else
        {
            // Each object is written outside any explicit transaction, so the objects before a
            // failing one stay written.
            for (int oInd = 0; oInd < objects.Count(); oInd++)
            {
                var obj = objects.ElementAt(oInd);
                var mapping = new TableMapping(obj.GetType());
                int count = 0;
                var args = new object[mapping.Columns.Length];
                var columns = new string[mapping.Columns.Length];
                int upsertIndex = 0;
                var upsertColumns = new string[mapping.Columns.Length];
                int updateIndex = 0;
                var updateColumns = new string[mapping.Columns.Length];
                for (int i = 0; i < mapping.Columns.Length; i++)
                {
                    var column = mapping.Columns[i];
                    if (Attribute.IsDefined(column.PropertyInfo, typeof(NoWebUpdateAttribute))) continue;
                    columns[count] = column.Name;
                    args[count] = column.GetValue(obj);
                    count++;
                    if (column.IsPK) // PK
                    {
                        upsertColumns[upsertIndex] = column.Name;
                        upsertIndex++;
                    }
                    else if (Attribute.IsDefined(column.PropertyInfo, typeof(UniqueAttribute))) // ForeignKey
                    {
                        upsertColumns[upsertIndex] = column.Name;
                        upsertIndex++;
                    }
                    else if (Attribute.IsDefined(column.PropertyInfo, typeof(IndexedAttribute)) && Attribute.GetCustomAttribute(column.PropertyInfo, typeof(IndexedAttribute)) is IndexedAttribute u && u.Unique)
                    {
                        upsertColumns[upsertIndex] = column.Name;
                        upsertIndex++;
                    }
                    else // nicht PK und nicht ForeignKey, deshalb für Update
                    {
                        updateColumns[updateIndex] = column.Name;
                        updateIndex++;
                    }
                }
                var placeholders = new string[count];
                Array.Fill(placeholders, "?");
                var query = $"INSERT INTO {mapping.TableName} ({string.Join(',', columns, 0, count)}) " +
                    $"VALUES ({string.Join(',', placeholders)})";
                if (upsertIndex == 0) // kein Index vorhanden
                {
                    connection.ExecuteWithLog(query, args[..count]);
                    continue;
                }
                var updates = updateColumns.Select(x => x + " = excluded." + x).ToArray();
                var upsert = BuildConflictClause(mapping, upsertColumns, upsertIndex, updates, updateIndex);
                connection.ExecuteWithLog(query + " " + upsert, args[..count]);
            }
        }
        return true;
    }
    /// <summary>
    /// Builds the ON CONFLICT part from the first upsertIndex key columns and the first updateIndex
    /// update assignments.
    /// </summary>
    private static string BuildConflictClause(TableMapping mapping, string[] upsertColumns, int upsertIndex, string[] updates, int updateIndex)
    {
        // When every written column is a key there is nothing to update, so DO NOTHING leaves an
        // existing row unchanged.
        var action = updateIndex == 0 ? "DO NOTHING" : $"DO UPDATE SET {string.Join(", ", updates, 0, updateIndex)}";
        var keys = upsertColumns.Take(upsertIndex).ToList();
        // mapping.PK is the sqlite-net primary-key column, or null when the type declares none.
        var pk = mapping.PK?.Name;
        // A single clause is used when there is no primary key, when fewer than two keys were
        // collected, or when the primary key is not among them, for example because it carries
        // NoWebUpdate. Keys [a, b] without a primary key give ON CONFLICT(a,b).
        if (pk == null || keys.Count < 2 || !keys.Remove(pk))
            return $"ON CONFLICT({string.Join(",", upsertColumns, 0, upsertIndex)}) {action}";
        // Otherwise the primary key gets its own clause and the remaining keys share one. Keys
        // [obj_id, code, slug] with primary key obj_id give ON CONFLICT(obj_id) ... ON
        // CONFLICT(code,slug) ..., each with the same action.
        return $"ON CONFLICT({pk}) {action} ON CONFLICT({string.Join(",", keys)}) {action}";
    }
}
