/*
 * Gives shared code an async SQLite connection without knowing where it comes from.
 */
using SQLite;

namespace zenneTo.DependencyServices
{
    public interface ISQLiteDb
    {
        SQLiteAsyncConnection GetConnection();
    }
}
