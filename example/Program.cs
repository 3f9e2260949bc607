// Plays the launcher's part: calls each job of the library with the versions and the shared-folder
// path it is given, and prints what comes back. servers.json and apiServer.txt are read from the
// working directory.
using GALSATIX.Launcher.Lib;
using GALSATIX.Launcher.Lib.News;
using Serilog;

// Exactly three arguments are needed; any other count prints the usage line and exits with code 1
// before logging is configured.
if (args.Length != 3)
{
    Console.Error.WriteLine("Usage: GALSATIX.Launcher.Example <client version> <launcher version> <shared folder path>");
    return 1;
}

// Serilog's static logger is set before any library call, so anything written through Log reaches
// the console.
Log.Logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();
var clientVersion = VersionIdentifier.Parse(args[0]);
var launcherVersion = VersionIdentifier.Parse(args[1]);
var sharedFolderPath = args[2];

IPatchServerService patchServer = new HttpPatchServerService();
Console.WriteLine($"Launcher update available: {await patchServer.IsLauncherUpdateAvailable(launcherVersion)}, latest launcher: {await patchServer.GetLatestLauncherVersion()}");

await patchServer.UpdateVersions();
var nextClientVersion = patchServer.GetNextClientVersionNumber(clientVersion);
Console.WriteLine($"Client update available: {await patchServer.IsClientUpdateAvailable(clientVersion)}, next client version: {nextClientVersion?.ToString() ?? "none"}");
// The pattern matches only a non-null version, so when there is no next client version the
// download step is skipped.
if (nextClientVersion is { } patchVersion)
{
    var patch = await patchServer.DownloadPatchAsync(patchVersion, new ConsoleProgress("Patch " + patchVersion));
    Console.WriteLine($"Patch {patchVersion}: {patch.Length} bytes");
    // The patch is deleted once its size is printed, so the example leaves no downloaded patch
    // behind.
    patch.Delete();
}

// The using declaration disposes the client only when the program ends, so it outlives the news
// request.
using var httpClient = new HttpClient();
INewsService newsService = new WebpageNewsService(httpClient);
var news = await newsService.GetLatestNews(CancellationToken.None);
Console.WriteLine(news == null ? "No news" : $"News of {news.Date:yyyy-MM-dd}: {news.Title}{Environment.NewLine}{news.Markdown}");

foreach (var server in await new ServerStatusService().GetServerStatuses())
{
    Console.WriteLine($"Server {server.ServerName}: {server.LoginIp}:{server.LoginPort}, {server.Count} online");
}

var megaService = new MegaService();
var latestFile = await megaService.LatestVersionInFolder(sharedFolderPath);
Console.WriteLine($"Latest file in {sharedFolderPath}: {latestFile}");
Console.WriteLine($"Text of {latestFile}: {await megaService.GetStringAsync(latestFile)}");
// The copy keeps only the file name, so a latest file of sub/v2.zip is written as v2.zip in the
// temp folder.
var copyPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(latestFile));
await megaService.DownloadFileAsync(latestFile, copyPath, new ConsoleProgress("Download of " + latestFile));
Console.WriteLine($"Downloaded {latestFile} to {copyPath}");
return 0;

/// <summary>
/// Prints each report as it comes, rather than later on the thread pool.
/// </summary>
class ConsoleProgress(string name) : Progress<double>
{
    /// <summary>
    /// The 0 format rounds to a whole number, so a report of 49.6 prints as 50%.
    /// </summary>
    protected override void OnReport(double percent) => Console.WriteLine($"{name}: {percent:0}%");
}
