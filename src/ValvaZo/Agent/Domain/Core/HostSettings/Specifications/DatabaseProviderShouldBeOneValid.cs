/*
 * Accepts a Database only when Provider is one of four exact, case-sensitive names. Any other
 * value fails, including null and "sqlserver" in lower case.
 */
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.Common.Extensions;
using ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValvaZo.Agent.Domain.Core.HostSettings.Specifications;

public class DatabaseProviderShouldBeOneValid : ISpecification<Database>
{
    public bool IsSatisfiedBy(Database instance)
    {
        switch (instance.Provider)
        {
            case "SqlServer":
            case "PostgreSQL":
            case "Sqlite":
            case "Oracle":
                return true;

            default:
                return false;
        }
    }
}
