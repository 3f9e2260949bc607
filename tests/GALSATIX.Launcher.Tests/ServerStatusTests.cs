/*
 * Checks that server statuses merge the servers.json and apiServer.txt found in the current
 * directory with the status service's reply.
 */
using GALSATIX.Launcher.Lib;

namespace GALSATIX.Launcher.Tests;

public class ServerStatusTests
{
    [Fact]
    public async Task GetServerStatuses_MergesLocalServersWithTheServiceReply()
    {
        var workingDirectory = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(workingDirectory, "servers.json"),
            """[{"serverName":"LIVE","loginIp":"127.0.0.1","loginPort":7000,"count":1}]""");
        // Saved as an editor saves it: with a trailing slash and newline.
        File.WriteAllText(Path.Combine(workingDirectory, "apiServer.txt"), PatchServer.Url + "/\n");
        // PatchServer matches paths exactly, so this entry is found only if the slash and newline
        // in apiServer.txt still yield /api/status.
        PatchServer.Files["/api/status"] =
            """{"data":[{"serverName":"Live","loginIp":"127.0.0.2","loginPort":7501,"count":42},{"serverName":"Test","loginIp":"127.0.0.3","loginPort":7502,"count":3}]}"""u8.ToArray();
        var previousDirectory = Environment.CurrentDirectory;
        // The current directory is process-wide, so finally restores it even when an assertion
        // fails.
        Environment.CurrentDirectory = workingDirectory;
        try
        {
            var servers = await new ServerStatusService().GetServerStatuses();

            // The reply's "Live" counts as the local "LIVE" and yields to its address, port and
            // count; "Test", unknown locally, comes from the reply.
            Assert.Equal(new[] { ("LIVE", "127.0.0.1", 7000, 1), ("Test", "127.0.0.3", 7502, 3) },
                servers.Select(s => (s.ServerName, s.LoginIp, s.LoginPort, s.Count)));
        }
        finally
        {
            Environment.CurrentDirectory = previousDirectory;
        }
    }
}
