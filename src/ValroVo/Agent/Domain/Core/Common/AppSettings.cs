/*
 * Holds one named setting value, of any type, tied to an application.
 */
using ValroVo.Agent.Domain.Core.Common.ValueObjects;

namespace ValroVo.Agent.Domain.Core.Common;

public class AppSettings
{
    public string Name { get; set; }
    public object Value { get; set; }
    public ApplicationName Application { get; set; }
}
