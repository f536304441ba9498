/*
 * Checks a Database setting only when its provider is exactly "Oracle"; every other provider
 * passes. For Oracle, a null or empty connection string fails; otherwise the check passes if the
 * OracleConnection constructor accepts the string. No connection is opened, and any exception
 * counts as invalid.
 */
using Oracle.ManagedDataAccess.Client;
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.Common.Extensions;
using ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValvaZo.Agent.Domain.Core.HostSettings.Specifications;

public class DatabaseOracleConnectionStringShouldBeValid : ISpecification<Database>
{
    public bool IsSatisfiedBy(Database instance)
    {
        if(instance.Provider != "Oracle")
        {
            return true;
        }
        
        if (string.IsNullOrEmpty(instance.ConnectionString))
        {
            return false;
        }
        
        try
        {
            _ = new OracleConnection(instance.ConnectionString);

            return true;
        }
        catch
        {
            return false;
        }
    }
}
