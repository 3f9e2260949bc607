/*
 * Reads files from one public shared folder through MegaApiClient, logging in anonymously when the
 * client is not yet logged in. A path such as '/patches/a.zip' is resolved by walking the folder's
 * node list from its root, matching each segment by name under the previous node. Login failures
 * are only logged, and the calls after them still run.
 */
using System.Globalization;
using CG.Web.MegaApiClient;

namespace GALSATIX.Launcher.Lib;

public class MegaService
{
    private const string PublicFilesUrl = "https://mega.nz/folder/FOLDER_ID#FOLDER_KEY";

    private void LoginIfNeeded()
    {
        try
        {
            if (!_client.IsLoggedIn)
            {
                _client.LoginAnonymous();
            }
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to log in to Skyhold public file site.");
        }
    }

    private async Task LoginIfNeededAsync()
    {
        try
        {
            if (!_client.IsLoggedIn)
            {
                await _client.LoginAnonymousAsync();
            }
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Unable to log in to Skyhold public file site.");
        }
    }

    public async Task<string> GetStringAsync(string path)
    {
        await LoginIfNeededAsync();

        await using var stream = await DownloadAsync(path);
        using var reader = new StreamReader(stream);
        return await reader.ReadToEndAsync();
    }

    private async Task<Stream> DownloadAsync(string path)
    {
        await LoginIfNeededAsync();

        var file = await GetFileAsync(path);

        return await _client.DownloadAsync(file);
    }

    /// <exception cref="FileNotFoundException"></exception>
    private Task<INode> GetSpecificNodeAsync(IEnumerable<INode> nodes, string path)
    {
        // '/patches/a.zip' and 'patches/a.zip' both split into 'patches' and then 'a.zip', looked
        // up in that order.
        var pathParts = path.Trim('/').Split('/');
        // Single throws unless the list holds exactly one root node; below it, a segment with no
        // match throws FileNotFoundException and two same-named siblings make SingleOrDefault
        // throw.
        var lastNode = nodes.Single(n => n.Type == NodeType.Root);
        foreach (var part in pathParts)
        {
            var matchingNodes = nodes.Where(p => p.Name == part);
            var currentNode = matchingNodes.SingleOrDefault(p => p.ParentId == lastNode.Id);
            if (currentNode == null)
            {
                throw new FileNotFoundException($"Unable to find the specified file {path}.", path);
            }

            lastNode = currentNode;
        }

        // All work here is synchronous; the result is only wrapped in a completed task.
        return Task.FromResult(lastNode);
    }

    private async Task<INode> GetFileAsync(string path)
    {
        LoginIfNeeded();

        var folderLink = new Uri(PublicFilesUrl);

        // Fetches the whole folder's node list again on each call.
        var nodes = _client.GetNodesFromLink(folderLink).ToList();

        return await GetSpecificNodeAsync(nodes, path);
    }

    public async Task<string> LatestVersionInFolder(string folderPath)
    {
        LoginIfNeeded();

        var folderLink = new Uri(PublicFilesUrl);

        var nodeList = _client.GetNodesFromLink(folderLink).ToList();
        var contentDir = await GetSpecificNodeAsync(nodeList, folderPath);
        // Picks the name that sorts last with runs of digits ordered by value, so "v10" sorts after
        // "v9"; First throws on an empty folder.
        var latestFile = nodeList.Where(n => n.ParentId == contentDir.Id)
            .OrderByDescending(n => n.Name, StringComparer.Create(CultureInfo.InvariantCulture, CompareOptions.NumericOrdering)).First();

        // For '/content/' with newest child 'v10.zip' this returns '/content/v10.zip'; that child
        // may be a file or a subfolder.
        return folderPath.TrimEnd('/') + '/' + latestFile.Name;
    }

    public async Task DownloadFileAsync(string path, string? outputPath = null, Progress<double>? progress = null)
    {
        await LoginIfNeededAsync();

        // Without outputPath, the remote path string is reused as the local path.
        var output = outputPath ?? path;
        var node = await GetFileAsync(path);

        await _client.DownloadFileAsync(node, output, progress);
    }

    /// <summary>
    /// One client per instance, so its login state carries across calls.
    /// </summary>
    private readonly MegaApiClient _client = new MegaApiClient();
}
