/*
 * Rejects a SqlServer setting whose connection string is empty or makes the SqlConnection
 * constructor throw; other providers pass unchanged.
 */
using ValvaZo.Agent.Domain.Core.Common;
using Microsoft.Data.SqlClient;

namespace ValroVo.Agent.Domain.Core.HostSettings.Specifications;

public class DatabaseSqlServerConnectionStringShouldBeValid: ISpecification<ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects.Database>
{
    public bool IsSatisfiedBy(ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects.Database instance)
    {
        if (instance.Provider != "SqlServer") return true;
        
        if (string.IsNullOrEmpty(instance.ConnectionString)) return false;

        try
        {
            // The string is parsed without opening a connection, so an unreachable server still
            // passes.
            _ = new SqlConnection(instance.ConnectionString);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
