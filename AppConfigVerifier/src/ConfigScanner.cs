/*
 * Yields each nonempty type="..." attribute value in the content as a trimmed type name, tagged
 * with the line and column where the value starts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace AppConfigVerifier
{
    public class ConfigScanner : Scanner
    {
        public override IEnumerable<TypeToken> Scan(string content)
        {
            return
                (from m in Regex.Matches(content, "type=\"([^\"]+)\"").OfType<Match>()
                 select new TypeToken(Location.GetLocation(m.Groups[1].Index, content), m.Groups[1].Value.Trim()));
        }
    }
}
