using Npgsql;
using ValvaZo.Agent.Domain.Core.Common;

namespace ValroVo.Agent.Domain.Core.HostSettings.Specifications;

public class DatabasePostgreSqlConnectionStringShouldBeValid: ISpecification<ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects.Database>
{
    public bool IsSatisfiedBy(ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects.Database instance)
    {
        // The comparison is case-sensitive. Any other provider, "postgresql" included, passes
        // untouched so the other specs can judge it.
        if (instance.Provider != "PostgreSQL") return true;
        
        // Null and empty both fail before the parser runs.
        if (string.IsNullOrEmpty(instance.ConnectionString)) return false;

        try
        {
            // Este construtor NpgsqlConnection(string) analisa a string e lança exceção se for inválida.
            // Não tenta abrir uma conexão, apenas valida o formato e os parâmetros.
            _ = new NpgsqlConnection(instance.ConnectionString);
            // Reaching here means the keywords parsed. The server is never contacted.
            return true;
        }
        catch (Exception) // Captura FormatException, ArgumentException, etc.
        {
            return false;
        }
    }
}
