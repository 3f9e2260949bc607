using System.Text;

namespace GALSATIX.Launcher.Lib.News;

public class WebpageNewsService : INewsService
{
    private HttpClient _httpClient;

    public WebpageNewsService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <summary>
    /// The homepage news uses the latest change log published on the website.
    /// The change log is written in markdown format and it always follows the same format.
    /// This function parses the changelog to pull out just the most recent dates and titled items instead of the entire file.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<NewsItem?> GetLatestNews(CancellationToken cancellationToken = default)
    {
        var title = string.Empty;
        var changelog = await _httpClient.GetStringAsync(Environment.GetEnvironmentVariable("GALSATIX_NEWS_URL") ?? "https://skyhold.example/changelog.md", cancellationToken);
        StringBuilder markdownResultBuilder = new();
        var lastLine = string.Empty;
        var date = DateTime.Today;
        using (StringReader reader = new StringReader(changelog))
        {
            var frontMatter = false;
            var monthCount = 0;
            // Stops at the second "## " heading, so only the newest section is gathered.
            while (await reader.ReadLineAsync(cancellationToken) is { } raw)
            {
                var line = raw.Trim();
                if (line.StartsWith("---"))
                {
                    // Lines starting with "---" open and close front matter, and everything
                    // between them is skipped.
                    frontMatter = !frontMatter;
                }
                else
                {
                    if (frontMatter)
                    {
                        continue;
                    }

                    if (line.StartsWith("# "))
                    {
                        title = line[2..];
                    }
                    else if (line.StartsWith("## "))
                    {
                        if (monthCount == 1)
                        {
                            break;
                        }

                        // When the heading is not a date the previous date is kept, which is today
                        // if no date has been parsed.
                        date = DateTime.TryParse(line[3..], out var tmpDate) ? tmpDate : date;
                        title = line[3..];
                        monthCount++;
                    }
                    else if (line != lastLine)
                    {
                        markdownResultBuilder.AppendLine(line);
                        lastLine = line;
                    }
                }
            }
        }

        var markdown = markdownResultBuilder.ToString();
        // No heading or no body gives null instead of a partly filled item.
        if (string.IsNullOrWhiteSpace(title) || string.IsNullOrWhiteSpace(markdown))
        {
            return null;
        }

        return new NewsItem
        {
            Title = title,
            Markdown = markdown,
            Date = date
        };
    }
}
