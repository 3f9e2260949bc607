/*
 * Contract for fetching the newest news item, which may be null, with cancellation.
 */
using GALSATIX.Launcher.Lib.News;

namespace GALSATIX.Launcher.Lib;

public interface INewsService
{
    Task<NewsItem?> GetLatestNews(CancellationToken cancellationToken);
}
