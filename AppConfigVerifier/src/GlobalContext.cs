/*
 * Runs one verification pass over a text. Registered scanners extract type tokens, and for each
 * token every registered rule set creator supplies rules that are applied to a fresh LocalContext.
 * Warnings and errors logged during the pass arrive through the GlobalInfo log and are re-raised
 * as this object's ErrorReceived and WarningReceived events, with the content attached. Scanners
 * and creators must be added before Run is called.
 */
using System.Collections.Generic;
using System.Linq;

namespace AppConfigVerifier
{
    public class GlobalContext
    {
        public delegate void LogDelegate(GlobalContext sender, string content, Location startLocation, Location endLocation, string message);

        private readonly string _Content;

        private List<RuleSetCreator> _Creators = new List<RuleSetCreator>();
        private List<Scanner> _Scanners = new List<Scanner>();

        public GlobalContext(string content)
        {
            if (content == null) throw new System.ArgumentNullException("content");
            _Content = content;
        }

        public void Run()
        {
            // Tokens from all scanners are concatenated in registration order. Distinct with
            // TokenComparer keeps only the first token at each location, so two scanners reporting
            // the same position yield one token.
            var tokens = _Scanners.SelectMany(scanner => scanner.Scan(_Content)).Distinct(new TokenComparer());

            var globalInfo = new GlobalInfo(_Content);
            globalInfo.Log.ErrorReceived += globalInfo_ErrorReceived;
            globalInfo.Log.WarningReceived += globalInfo_WarningReceived;
            // The handlers are detached in finally, so the subscription ends with Run even when a
            // rule throws.
            try
            {
                foreach (var token in tokens)
                {
                    var localContext = new LocalContext(token, globalInfo);
                    // Rules are applied in creator order and then in each creator's own order, so
                    // a later rule sees what earlier ones did to the context.
                    var rules = _Creators.SelectMany(creator => creator.CreateRules(localContext));
                    foreach (var rule in rules)
                    {
                        rule.Apply(localContext);
                    }
                }
            }
            finally
            {
                globalInfo.Log.ErrorReceived -= globalInfo_ErrorReceived;
                globalInfo.Log.WarningReceived -= globalInfo_WarningReceived;
            }
        }

        public void globalInfo_ErrorReceived(GlobalInfo sender, Location location, Location endLocation, string message)
        {
            if (ErrorReceived != null) ErrorReceived(this, sender.Content, location, endLocation, message);
        }

        public void globalInfo_WarningReceived(GlobalInfo sender, Location location, Location endLocation, string message)
        {
            if (WarningReceived != null) WarningReceived(this, sender.Content, location, endLocation, message);
        }

        public string Content
        {
            get { return _Content; }
        }

        public void AddRuleSetCreator(RuleSetCreator creator)
        {
            if (creator == null) throw new System.ArgumentNullException("creator");
            _Creators.Add(creator);
        }

        public void AddScanner(Scanner scanner)
        {
            if (scanner == null) throw new System.ArgumentNullException("scanner");
            _Scanners.Add(scanner);
        }

        public event LogDelegate ErrorReceived;
        public event LogDelegate WarningReceived;
    }
}
