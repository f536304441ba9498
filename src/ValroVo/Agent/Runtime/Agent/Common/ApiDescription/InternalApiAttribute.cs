/*
 * Tags a controller class with the "internal" API description group that API explorer reads from
 * GroupName; PolicyName starts with the same value but stays settable.
 */
using Microsoft.AspNetCore.Mvc.ApiExplorer;

namespace ValroVo.Agent.Runtime.Agent.Common.ApiDescription;

[AttributeUsage(AttributeTargets.Class)]
public class InternalApiAttribute : Attribute, IApiDescriptionGroupNameProvider
{
    public const string Name = "internal";

    public InternalApiAttribute()
    {
        GroupName = Name;
        PolicyName = Name;
    }

    public string GroupName { get; }
    public string PolicyName { get; set; }
}
