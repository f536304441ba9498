/*
 * Checks a Sqlite database setting by building a SqliteConnection from its connection string and
 * treating any exception as invalid.
 */
using Microsoft.Data.Sqlite;
using ValvaZo.Agent.Domain.Core.Common;

namespace ValroVo.Agent.Domain.Core.HostSettings.Specifications;

public class DatabaseSqLiteConnectionStringShouldBeValid: ISpecification<ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects.Database>
{
    public bool IsSatisfiedBy(ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects.Database instance)
    {
        // Only an exact "Sqlite" match is checked. Every other provider passes here.
        if (instance.Provider != "Sqlite") return true;
        
        // An empty or missing string fails before the constructor is reached.
        if (string.IsNullOrEmpty(instance.ConnectionString)) return false;

        try
        {
            // The connection is built but never opened, so only the string's format is checked,
            // not the database file.
            _ = new SqliteConnection(instance.ConnectionString);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
