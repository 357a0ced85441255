/*
 * Supplies the rules that GlobalContext runs against each token's context.
 */
using System.Collections.Generic;

namespace AppConfigVerifier
{
    public abstract class RuleSetCreator
    {
        public abstract IEnumerable<Rule> CreateRules(LocalContext context);
    }
}
