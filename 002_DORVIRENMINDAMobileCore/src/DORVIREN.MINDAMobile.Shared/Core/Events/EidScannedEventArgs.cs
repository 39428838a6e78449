using System.Text.RegularExpressions;

namespace DORVIREN.MINDAMobile.Core.Events
{
    public class EidScannedEventArgs
    {
        public string Eid { get; private set; }

        public EidScannedEventArgs(string eid)
        {
            Eid = eid;
        }

        // For standard chip responses
        private static readonly Regex DorvirenStandardResponseRegex = new Regex("LA 0?(?<country>\\d{3}) (?<id>\\d{12})$", RegexOptions.Compiled);
        
        // For RS420 default responses
        private static readonly Regex RS420DefaultResponseRegex = new Regex("(\\u0002)1000000(?<country>\\d{3})(?<id>\\d{12})\\d{12}$", RegexOptions.Compiled);

        // For Gallagher default responses
        private static readonly Regex GallagherDefaultResponseRegex = new Regex("LA(?<country>\\d{3})(?<id>\\d{12})$", RegexOptions.Compiled);
        
        // For Trutest decimal responses
        private static readonly Regex TrutestDecimalResponseRegex = new Regex("(?<country>\\d{3}) (?<id>\\d{12})$", RegexOptions.Compiled);

        // For Trutest decimal 2 responses (does not have a space)
        private static readonly Regex TrutestDecimal2ResponseRegex = new Regex("(?<!\\d)(?<country>\\d{3})(?<id>\\d{12})$", RegexOptions.Compiled);

        // For Trutest ISO responses
        private static readonly Regex TrutestISOResponseRegex = new Regex("1000000(?<country>\\d{3})(?<id>\\d{12})\\d{12}$", RegexOptions.Compiled);
        
        public static bool TryParse(string input, out EidScannedEventArgs eventArgs)
        {
            // Try to parse response as standard
            var match = DorvirenStandardResponseRegex.Match(input);
            
            // Try to parse response as RS420
            if (!match.Success)
                match = RS420DefaultResponseRegex.Match(input);

            // Try to parse response as Gallagher
            if (!match.Success)
                match = GallagherDefaultResponseRegex.Match(input);

            // Try to parse response as Trutest
            if (!match.Success)
                match = TrutestDecimalResponseRegex.Match(input);

            // Try to parse response as Trutest 2
            if (!match.Success)
                match = TrutestDecimal2ResponseRegex.Match(input);

            // Try to parse response as Trutest ISO
            if (!match.Success)
                match = TrutestISOResponseRegex.Match(input);

            // Parse successful
            if (match.Success)
            {
                eventArgs = new EidScannedEventArgs(match.Groups["country"].Value + match.Groups["id"].Value);
                return true;
            }

            // Parse failed
            eventArgs = null;
            return false;
        }
    }
}
