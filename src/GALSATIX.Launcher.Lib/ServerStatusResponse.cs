/*
 * Wraps the status endpoint's JSON, whose 'data' array holds the server entries.
 */
using System.Text.Json.Serialization;

namespace GALSATIX.Launcher.Lib;

public class ServerStatusResponse
{
    [JsonPropertyName("data")]
    public List<ServerStatus> Data { get; set; } = default!;
}
