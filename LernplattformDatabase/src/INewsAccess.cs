/*
 * Declares reading stored News, updating them from a list, and pruning them with a returned count.
 */
using Lernplattform.Core;

namespace Lernplattform.Database;

public interface INewsAccess
{
    Task<int> RemoveOldNews();

    Task<List<News>> GetNews();
    Task UpdateNews(List<News> newsList);
}
