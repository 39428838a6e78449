/*
 * The test splits one EID line across two reads: the first is given as UTF-8 bytes, the rest as
 * characters. The decoder must join the two parts, raise a scanned event for each EID line in the
 * forms shown, and raise a failed event only for the unrecognised text. The short "p" and "*p"
 * lines raise neither event.
 */
using DORVIREN.MINDAMobile.Core.Services;
using Xunit;

namespace MINDAMobile.Tests
{
    public class EidDecoderServiceTests
    {
        [Fact]
        public void WandLinesAreDecodedIntoEidsAcrossReadsAndAcknowledgementsAreSkipped()
        {
            var decoder = new EidDecoderService();
            var scanned = new List<string>();
            var failed = new List<string>();
            decoder.EidScannedEvent += (s, e) => scanned.Add(e.Eid);
            decoder.EidScanFailedEvent += (s, line) => failed.Add(line);

            decoder.ParseBytes(System.Text.Encoding.UTF8.GetBytes("LA 0982 0000123"));
            // The first read has no line end, so it stays buffered and nothing is raised yet.
            Assert.Empty(scanned);
            decoder.ParseBytes("45678\r\np\r\n*p\r\nLA982000012345679\r\n982 000012345680\r\n1000000982000012345681000000000000\r\nnot an eid\r\n".ToCharArray());

            Assert.Equal(new[] { "982000012345678", "982000012345679", "982000012345680", "982000012345681" }, scanned);
            Assert.Equal(new[] { "not an eid" }, failed);
        }
    }
}
