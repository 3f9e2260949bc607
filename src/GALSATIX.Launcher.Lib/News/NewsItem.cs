/*
 * News entry: a date, a title and its Markdown body, with title and body required.
 */
namespace GALSATIX.Launcher.Lib.News;

public class NewsItem
{
    public DateTime Date { get; set; }
    public required string Title { get; set; }
    public required string Markdown { get; set; }
}
