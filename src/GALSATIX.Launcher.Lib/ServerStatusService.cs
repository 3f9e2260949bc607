using System.Text.Json;

namespace GALSATIX.Launcher.Lib;

/// <summary>
/// Merges servers from the local file with those from the status service.
/// </summary>
public class ServerStatusService
{
    /// <summary>
    /// Gets server statuses from a custom server configuration as well as the GALSATIX API status endpoint.
    /// Server configuration is stored as servers.json in the current working directory.
    /// Defaults to the main launcher's working directory.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<List<ServerStatus>> GetServerStatuses(CancellationToken cancellationToken = default)
    {
        var serverStatuses = new List<ServerStatus>();

        var localServers = Path.Combine(Environment.CurrentDirectory, "servers.json");
        var currentApiServer = Path.Combine(Environment.CurrentDirectory, "apiServer.txt");
        // apiServer.txt, if present, replaces this default, without surrounding whitespace or a
        // trailing slash.
        var apiServer = "https://portal.skyhold.example";
        
        if (File.Exists(currentApiServer))
        {
            apiServer = (await File.ReadAllTextAsync(currentApiServer, cancellationToken)).Trim().TrimEnd('/');
        }

        if (File.Exists(localServers))
        {
            try
            {
                var json = await File.ReadAllTextAsync(localServers, cancellationToken);
                var response = JsonSerializer.Deserialize<ServerStatus[]>(json);
                // A file holding the literal null deserializes to null, and AddRange then throws,
                // which the catch logs.
                serverStatuses.AddRange(response!);
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Failed to parse local server configuration");
            }
        }

        try
        {
            using var client = new HttpClient();
            // Kept as a string because if the API is offline it tends to serialize to nearly an empty object rather than erroring
            var response = await client.GetStringAsync(apiServer + "/api/status", cancellationToken);
            var serverStatusResponse = JsonSerializer.Deserialize<ServerStatusResponse>(response);
            // An empty or missing list is skipped, which covers the near-empty reply the service
            // gives when offline.
            if (serverStatusResponse?.Data != null && serverStatusResponse.Data.Any())
            {
                serverStatuses.AddRange(serverStatusResponse.Data);
            }
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, $"Unable to get server status from GALSATIX API endpoint");
        }

        // Local entries come first, so on a case-insensitive name clash the local entry wins over
        // the live one; entries without a ServerName count as one name.
        return serverStatuses.DistinctBy(x => x.ServerName?.ToLower()).ToList();
    }
}
