/*
 * Sets or clears the inclusion flag of a token's InclusionExclusionExtension, which starts out
 * true. A rule only acts on tokens at or after its own location. Without a regex it targets just
 * the token on the next line; with one, it targets any later token whose type name matches.
 */
using System.Text.RegularExpressions;

namespace AppConfigVerifier
{
    public class IncludeExcludeRule : Rule
    {
        private readonly bool _Include;
        private readonly Regex _Regex;
        private readonly Location _RuleLocation;

        public IncludeExcludeRule(Regex regex, Location ruleLocation, bool include)
        {
            _Regex = regex;
            _RuleLocation = ruleLocation;
            _Include = include;
        }

        public override void Apply(LocalContext context)
        {           
            if (context.Token.Location < _RuleLocation)
            {
                //            <!-- Include/Exclude -->
                //             <type
                //---------------------------------------------->
                // No match
            }
            else if (_Regex == null)
            {
                if (context.Token.Location.Line == _RuleLocation.Line + 1) OnMatched(context.GetExtension<InclusionExclusionExtension>());
            }
            else if (_Regex.IsMatch(context.TypeName)) OnMatched(context.GetExtension<InclusionExclusionExtension>());
        }

        private void OnMatched(InclusionExclusionExtension extension)
        {
            extension.IsIncluded = _Include;
        }
    }

    public class InclusionExclusionExtension
    {
        public InclusionExclusionExtension()
        {
            IsIncluded = true;
        }

        public bool IsIncluded { get; set; }
    }
}
