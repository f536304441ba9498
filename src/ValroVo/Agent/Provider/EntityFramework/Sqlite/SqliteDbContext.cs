using Microsoft.EntityFrameworkCore;

namespace ValroVo.Agent.Provider.EntityFramework.Sqlite
{
    /// <summary>
    /// The agent's own database: the shared model of <see cref="AbstractDbContext"/> on SQLite.
    /// </summary>
    public class SqliteDbContext : AbstractDbContext
    {
        public SqliteDbContext(DbContextOptions<SqliteDbContext> options) : base(options)
        {
        }
    }
}
