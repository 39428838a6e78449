/*
 * Splits incoming text, which may arrive in chunks of any size, into CRLF-terminated lines and
 * raises a scanned event for each line that parses or a failure event with the raw line; the lines
 * "p" and "*p" are dropped.
 */
using DORVIREN.MINDAMobile.Core.Events;

namespace DORVIREN.MINDAMobile.Core.Services;

public class EidDecoderService
{
    public event EventHandler<EidScannedEventArgs> EidScannedEvent;
    public event EventHandler<string> EidScanFailedEvent;

    private HashSet<string> _expectedResponses = new HashSet<string> { "p", "*p" };
    private string _buffer = string.Empty;

    public void ParseBytes(byte[] bytes)
    {
        var chars = System.Text.Encoding.UTF8.GetString(bytes).ToCharArray();
        ParseBytes(chars);
    }

    public void ParseBytes(char[] bytes)
    {
        _buffer += new string(bytes);

        int i = -1;
        // Drains every complete line; with buffer "p\r\nAB", "p" is consumed and ignored while
        // "AB" waits for more input.
        while ((i = _buffer.IndexOf("\r\n", StringComparison.InvariantCulture)) >= 0)
        {
            var res = _buffer.Substring(0, i);
            _buffer = _buffer.Substring(i + 2);
            if (!_expectedResponses.Contains(res))
            {
                if (EidScannedEventArgs.TryParse(res, out EidScannedEventArgs eidArgs))
                {
                    EidScannedEvent?.Invoke(this, eidArgs);
                }
                else
                {
                    EidScanFailedEvent?.Invoke(this, res);
                }
            }
        }
    }
}
