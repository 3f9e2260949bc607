// Stand-in for the MegaApiClient package, which the registry does not serve and whose servers
// can't be reached. The folder named by the environment variable MEGA_PUBLIC_FOLDER takes the
// place of the public shared folder behind any link; only the members MegaService calls are here.
namespace CG.Web.MegaApiClient;

public enum NodeType
{
    File,
    Directory,
    Root
}

public interface INode
{
    string Id { get; }
    string? ParentId { get; }
    string Name { get; }
    NodeType Type { get; }
}

public class MegaApiClient
{
    public bool IsLoggedIn { get; private set; }

    public void LoginAnonymous() => IsLoggedIn = true;

    public Task LoginAnonymousAsync()
    {
        LoginAnonymous();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Lists the shared folder's whole tree: the folder itself is the one Root node, and every
    /// node's Id is its path relative to that folder.
    /// </summary>
    public IEnumerable<INode> GetNodesFromLink(Uri uri)
    {
        if (!IsLoggedIn)
        {
            throw new InvalidOperationException("Not logged in");
        }

        var root = new DirectoryInfo(Environment.GetEnvironmentVariable("MEGA_PUBLIC_FOLDER")
            ?? throw new InvalidOperationException("MEGA_PUBLIC_FOLDER is not set"));
        yield return new Node(".", null, root.Name, NodeType.Root, root.FullName);
        foreach (var entry in root.EnumerateFileSystemInfos("*", SearchOption.AllDirectories))
        {
            var id = Path.GetRelativePath(root.FullName, entry.FullName);
            var parentId = Path.GetDirectoryName(id) is { Length: > 0 } parent ? parent : ".";
            var type = entry is DirectoryInfo ? NodeType.Directory : NodeType.File;
            yield return new Node(id, parentId, entry.Name, type, entry.FullName);
        }
    }

    public Task<Stream> DownloadAsync(INode node)
    {
        return Task.FromResult<Stream>(File.OpenRead(FilePath(node)));
    }

    public async Task DownloadFileAsync(INode node, string outputFile, IProgress<double>? progress = null)
    {
        await using var source = File.OpenRead(FilePath(node));
        await using var destination = File.Create(outputFile);
        var buffer = new byte[81920];
        long copied = 0;
        int read;
        while ((read = await source.ReadAsync(buffer)) > 0)
        {
            await destination.WriteAsync(buffer.AsMemory(0, read));
            copied += read;
            progress?.Report(100d * copied / source.Length);
        }
    }

    private static string FilePath(INode node)
    {
        if (node is not Node { Type: NodeType.File } file)
        {
            throw new ArgumentException("Only a file node can be downloaded", nameof(node));
        }

        return file.FullPath;
    }

    private sealed record Node(string Id, string? ParentId, string Name, NodeType Type, string FullPath) : INode;
}
