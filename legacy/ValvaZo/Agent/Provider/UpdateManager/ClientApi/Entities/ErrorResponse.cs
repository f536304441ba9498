/*
 * Error payload whose JsonProperty orders fix serialization as Code, Message, DetailedMessage.
 */
namespace ValvaZo.Agent.Provider.UpdateManager.ClientApi.Entities;

using Newtonsoft.Json;

public class ErrorResponse
{
    [JsonProperty(Order = 1)]
    public string? Code { get; set; }

    [JsonProperty(Order = 2)]
    public string? Message { get; set; }

    [JsonProperty(Order = 3)]
    public string? DetailedMessage { get; set; }
}
