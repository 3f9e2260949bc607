/*
 * Feeds a fixed changelog through an HttpClient whose handler answers every request with it, and
 * checks that only the newest dated section comes back, its heading giving both title and date.
 */
using System.Net;
using GALSATIX.Launcher.Lib.News;

namespace GALSATIX.Launcher.Tests;

public class NewsTests
{
    private sealed class ChangelogHandler(string changelog) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(changelog) });
        }
    }

    [Fact]
    public async Task GetLatestNews_GivesTheNewestSectionOnly()
    {
        // The front matter and the "# Changelog" heading come before the first dated "##" section
        // and appear in no news entry.
        const string changelog = "---\ntitle: Changelog\n---\n# Changelog\n\n## 2026-12-01\n- Launcher 1.4.1\n- Launcher 1.4.1\n\n## 2026-11-02\n- Patch 1.0.1\n";
        var service = new WebpageNewsService(new HttpClient(new ChangelogHandler(changelog)));

        var news = await service.GetLatestNews();

        Assert.NotNull(news);
        Assert.Equal(new DateTime(2026, 12, 1), news.Date);
        Assert.Equal("2026-12-01", news.Title);
        Assert.Equal("- Launcher 1.4.1", news.Markdown.Trim());
    }
}
