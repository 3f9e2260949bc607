namespace GALSATIX.Launcher.Lib;

public static class HttpClientExtensions
{
    /// <summary>
    /// Copies the body of url into destination, reporting the share of the Content-Length copied
    /// so far in percent (0 to 100); without a Content-Length nothing is reported.
    /// </summary>
    /// <exception cref="HttpRequestException">The server answered with a non-success status.</exception>
    public static async Task DownloadAsync(this HttpClient client, string url, Stream destination, IProgress<double>? progress = null, CancellationToken cancellationToken = default)
    {
        using var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        response.EnsureSuccessStatusCode();

        var contentLength = response.Content.Headers.ContentLength;
        await using var download = await response.Content.ReadAsStreamAsync(cancellationToken);

        var percentProgress = progress == null || contentLength is not > 0
            ? null
            : new PercentProgress(progress, contentLength.Value);
        await download.CopyToAsync(destination, 81920, percentProgress, cancellationToken);
    }

    private sealed class PercentProgress(IProgress<double> progress, long contentLength) : IProgress<long>
    {
        public void Report(long totalBytes) => progress.Report(100d * totalBytes / contentLength);
    }
}
