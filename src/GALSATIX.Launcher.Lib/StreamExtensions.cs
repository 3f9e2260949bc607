/*
 * Copies one stream into another, reporting the running byte total (not a percentage) about once
 * per buffer's worth of data and once more at the end.
 */
namespace GALSATIX.Launcher.Lib;

public static class StreamExtensions
{
    public static async Task CopyToAsync(this Stream source, Stream destination, int bufferSize, IProgress<long>? progress = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(bufferSize);
        ArgumentNullException.ThrowIfNull(destination);

        if (!source.CanRead)
        {
            throw new ArgumentException("Unable to copy from stream, stream is not readable", nameof(source));
        }

        if (!destination.CanWrite)
        {
            throw new ArgumentException("Unable to copy to stream, stream is not writeable", nameof(destination));
        }

        var buffer = new byte[bufferSize];
        long totalBytesRead = 0;
        long bytesSinceLastUpdate = 0;
        int bytesRead;

        do
        {
            bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false);
            // The last pass writes zero bytes, which leaves the destination unchanged.
            await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
            totalBytesRead += bytesRead;
            bytesSinceLastUpdate += bytesRead;

            // With bufferSize 4096 and reads of 1000 bytes, reports fire at 5000, then 10000 and
            // so on; a final total just reported here is reported again after the loop.
            if (bytesSinceLastUpdate >= bufferSize)
            {
                progress?.Report(totalBytesRead);
                bytesSinceLastUpdate = 0;
            }
        } while (bytesRead > 0);

        // Ensure the final total is always reported
        progress?.Report(totalBytesRead);
    }
}
