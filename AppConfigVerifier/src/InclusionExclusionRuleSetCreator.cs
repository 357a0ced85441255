/*
 * Turns Include, Exclude, IncludeAssembly and ExcludeAssembly comments in the content into rules,
 * and checks that each still-included type exists in a referenced assembly. Reference paths given
 * to the constructor are mapped to assembly names once, and the comments are scanned once per
 * RuleTokensExtension and cached. For every token, CreateRules returns the comment rules sorted by
 * document position, followed by a validation rule. The inclusion flag left by the last applicable
 * comment therefore decides whether the type is checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace AppConfigVerifier
{
    public class InclusionExclusionRuleSetCreator : RuleSetCreator
    {
        /// <summary>
        /// Maps every reference and default reference to its path. Used to resolve an assembly
        /// named in a type to a file.
        /// </summary>
        private readonly Dictionary<AssemblyName, string> _AssembliesDictionary = new Dictionary<AssemblyName, string>();
        /// <summary>
        /// Holds only the default references, which are searched when a type name carries no
        /// assembly part.
        /// </summary>
        private readonly Dictionary<AssemblyName, string> _DefaultAssembliesDictionary = new Dictionary<AssemblyName, string>();

        private class RuleTokenComparer : IComparer<RuleToken>
        {
            /// <summary>
            /// Orders rule tokens by line, then column, so that rules apply in document order.
            /// </summary>
            public int Compare(RuleToken x, RuleToken y)
            {
                return new LocationComparer().Compare(x.Location, y.Location);
            }
        }

        private class RuleToken
        {
            public Location Location { get; set; }

            public Rule Rule { get; set; }
        }

        private class RuleTokensExtension
        {
            private readonly GlobalInfo _Context;
            private List<RuleToken> _Tokens;

            /// <summary>
            /// Matches comments such as &lt;!-- Exclude: Foo\..* --&gt; or &lt;!-- IncludeAssembly:
            /// Foo --&gt;. TypeRegex is present only when a colon follows the keyword, and it may
            /// carry trailing spaces, which GetRule trims.
            /// </summary>
            private readonly Regex includeExclude = new Regex(@"<!--\s*(?<ExclusionType>Include|Exclude|IncludeAssembly|ExcludeAssembly)\s*(:\s*(?<TypeRegex>.*))?-->",
                RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

            public RuleTokensExtension(GlobalInfo context)
            {
                _Context = context;
            }

            /// <summary>
            /// When the pattern is not a valid regex, this logs a warning over the pattern's span
            /// and returns null, so the caller drops that rule.
            /// </summary>
            private Regex ToRegex(string pattern, int index)
            {
                Regex regex = null;
                try
                {
                    regex = new Regex(pattern);
                }
                catch (ArgumentException e)
                {
                    _Context.Log.Send("Cannot parse the regex " + pattern + ", the corresponding rule will be ignored : " + e.Message,
                        index, index + pattern.Length - 1, LogType.Warning);
                }
                return regex;
            }

            public IEnumerable<RuleToken> Tokens
            {
                get
                {
                    // Scans on first access and reuses the list afterwards.
                    if (_Tokens == null) _Tokens = ScanContent();
                    return _Tokens;
                }
            }

            private List<RuleToken> ScanContent()
            {
                string content = _Context.Content;
                var tokens = (from Match m in includeExclude.Matches(content)
                              select CreateToken(content, m)).ToList();
                // Comments whose rule could not be built have a null Rule and are dropped here;
                // their warnings or errors have already been logged.
                var result = tokens.Where(token => token.Rule != null).ToList();
                result.Sort(new RuleTokenComparer());
                return result;
            }

            private RuleToken CreateToken(string content, Match m)
            {
                var token = new RuleToken();
                // This is the location of the comment's opening "<!--", which IncludeExcludeRule
                // compares against token locations.
                token.Location = Location.GetLocation(m.Index, content);
                token.Rule = GetRule(m, m.Groups["ExclusionType"], m.Groups["TypeRegex"], token.Location);
                return token;
            }

            private Rule GetRule(Match ruleMatch, Group type, Group value, Location ruleLocation)
            {
                var strValue = value.Value.Trim();
                // hasValue is false for a bare keyword such as <!-- Include -->; a plain Include
                // or Exclude then gets a null regex.
                var hasValue = value.Success;
                Regex regex = null;
                if (hasValue)
                {
                    regex = ToRegex(strValue, value.Index);
                    // An invalid regex discards the rule for every keyword, including the assembly
                    // ones.
                    if (regex == null) return null;
                }
                if (type.Value.Equals("Include", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new IncludeExcludeRule(regex, ruleLocation, true);
                }
                else if (type.Value.Equals("Exclude", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new IncludeExcludeRule(regex, ruleLocation, false);
                }
                else if (type.Value.Equals("ExcludeAssembly", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!hasValue)
                    {
                        // The error spans from the comment to the end of the content, because this
                        // Send overload ends at the last character.
                        _Context.Log.Send("ExcludeAssembly should have an assembly specified", ruleMatch.Index, LogType.Error);
                        return null;
                    }
                    else
                    {
                        // A null result from Utility.StrToAssemblyName is treated as an
                        // unparseable name.
                        var asmName = Utility.StrToAssemblyName(strValue);
                        if (asmName == null)
                        {
                            _Context.Log.Send(strValue + " is not an assemblyName", value.Index, LogType.Error);
                            return null;
                        }
                        else return new IncludeExcludeAssemblyRule(asmName, false);
                    }
                }
                else if (type.Value.Equals("IncludeAssembly", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!hasValue)
                    {
                        _Context.Log.Send("IncludeAssembly should have an assembly specified", ruleMatch.Index, LogType.Error);
                        return null;
                    }
                    else
                    {
                        var asmName = Utility.StrToAssemblyName(strValue);
                        if (asmName == null)
                        {
                            _Context.Log.Send(strValue + " is not an assemblyName", value.Index, LogType.Error);
                            return null;
                        }
                        else return new IncludeExcludeAssemblyRule(asmName, true);
                    }
                }
                else throw new NotSupportedException(type.Value);
            }
        }

        private class InclusionValidationRule : Rule
        {
            /// <summary>
            /// Gives this rule access to the creator's known names, default references and path
            /// lookup.
            /// </summary>
            private InclusionExclusionRuleSetCreator _creator;
            public InclusionValidationRule(InclusionExclusionRuleSetCreator creator)
            {
                _creator = creator;
            }

            public override void Apply(LocalContext context)
            {
                // Excluded tokens are not validated at all.
                if (context.GetExtension<InclusionExclusionExtension>().IsIncluded)
                {
                    Validate(context);
                }
            }

            private void Validate(LocalContext context)
            {
                // The loader is disposed when validation of this token ends, on every return path.
                using (var loader = new AssemblyLoader())
                {
                    TypeDefinition type;
                    try
                    {
                        // A FileLoadException here stands for an assembly part that cannot be
                        // parsed; it is logged and the token is skipped.
                        type = Utility.GetTypeDefinition(context.TypeName);
                    }
                    catch (FileLoadException)
                    {
                        context.Log.Send("Cannot parse assembly name in " + context.TypeName, LogType.Error);
                        return;
                    }
                    if (type.AssemblyName == null)
                    {
                        SearchTypeInDefaultAssemblies(type.TypeName, context, loader);
                        return;
                    }
                    // assemblyIndex is the offset of the assembly part inside the type name, past the
                    // comma and any spaces; errors about the assembly point there.
                    var assemblyIndex = context.Token.TypeName.IndexOf(',') + 1;
                    while (context.Token.TypeName[assemblyIndex] == ' ') assemblyIndex++;

                    AssemblyName referencedAssembly = null;
                    var definitionAssembly = type.AssemblyName;
                    // Takes the first known name, in the dictionary's enumeration order, for which
                    // Utility.IsSubsetOf accepts the type's assembly name.
                    foreach (var asmName in _creator.KnownNames)
                    {
                        if (Utility.IsSubsetOf(definitionAssembly, asmName))
                        {
                            referencedAssembly = asmName;
                            break;
                        }
                    }
                    if (referencedAssembly == null)
                    {
                        // Logged from the assembly part of the type name to the end of the name.
                        context.Log.Send("Assembly : " + definitionAssembly.ToString() + " not referenced in the project", assemblyIndex, LogType.Error);
                        return;
                    }
                    
                    var hasType = false;
                    try
                    {
                        // The key came from KnownNames, so the lookup finds it. A
                        // FileNotFoundException means the mapped path does not exist, for example
                        // a name that was built from a missing file's name.
                        var assmPath = _creator._AssembliesDictionary[referencedAssembly];
                        hasType = loader.HasType(assmPath, type.TypeName);
                    }
                    catch (FileNotFoundException)
                    {
                        context.Log.Send(referencedAssembly + " is referenced by the project but not found at " + _creator._AssembliesDictionary[referencedAssembly], assemblyIndex, LogType.Error);
                        return;
                    }
                    if (!hasType)
                    {
                        // Errors logged without an index point at the start of the type name.
                        context.Log.Send(type.TypeName + " was not found inside " + definitionAssembly.ToString(), LogType.Error);
                        return;
                    }
                }
            }

            private void SearchTypeInDefaultAssemblies(string typeName, LocalContext context, AssemblyLoader loader)
            {
                bool hasType = false;
                // Default paths are tried in order until one holds the type. A missing file only
                // raises a warning, and the search moves on.
                foreach (var asmName in _creator.DefaultReferences)
                {
                    try
                    {
                        hasType = loader.HasType(asmName, typeName);
                        if (hasType)
                        {
                            break;
                        }
                    }
                    catch (FileNotFoundException)
                    {
                        context.Log.Send("Default assembly not found : " + asmName, LogType.Warning);
                    }
                }
                // Raises an error only when no default assembly contains the type, which includes
                // the case where there are no defaults.
                if (!hasType)
                    context.Log.Send("No type " + typeName + " found in default assemblies", LogType.Error);
            }
        }

        public InclusionExclusionRuleSetCreator(string[] references, string[] defaultReferences)
        {
            // Both dictionaries are keyed by AssemblyName, which uses reference equality, so
            // duplicate paths do not throw. Files that are not assemblies are skipped; a missing
            // file is kept under its file name, so the lookups report it.
            FillDictionary(references.Union(defaultReferences).ToArray(), _AssembliesDictionary);
            // The default references are read again into their own dictionary, so its AssemblyName
            // keys are separate instances from those in _AssembliesDictionary.
            FillDictionary(defaultReferences, _DefaultAssembliesDictionary);
        }

        private void FillDictionary(string[] references, Dictionary<AssemblyName, string> dictionary)
        {
            foreach (var assmPath in references)
            {
                AssemblyName assmName = null;
                try
                {
                    // Reads the assembly identity from the file. A file that is not a managed
                    // assembly throws BadImageFormatException and is left out.
                    assmName = AssemblyName.GetAssemblyName(assmPath);
                }
                catch (BadImageFormatException) { }
                catch (IOException) when (!File.Exists(assmPath))
                {
                    // Example: a missing path bin\Foo.dll becomes the name Foo, mapped to
                    // bin\Foo.dll. An IOException for a file that exists is not caught.
                    assmName = new AssemblyName(Path.GetFileNameWithoutExtension(assmPath));
                }
                if (assmName != null)
                {
                    dictionary.Add(assmName, assmPath);
                }
            }
        }

        /// <summary>
        /// Each of these properties builds a new array from its dictionary on every call.
        /// </summary>
        public string[] References
        {
            get { return _AssembliesDictionary.Values.ToArray(); }
        }

        public string[] DefaultReferences
        {
            get { return _DefaultAssembliesDictionary.Values.ToArray(); }
        }

        public AssemblyName[] DefaultKnownNames
        {
            get { return _DefaultAssembliesDictionary.Keys.ToArray(); }
        }

        public AssemblyName[] KnownNames
        {
            get { return _AssembliesDictionary.Keys.ToArray(); }
        }

        public override IEnumerable<Rule> CreateRules(LocalContext context)
        {
            // The comment rules come from the scan shared through GlobalInfo. ToList makes a new
            // list, so adding the validation rule does not alter the cached tokens.
            var rules = context.GlobalInfo.GetExtension<RuleTokensExtension>().Tokens.Select(token => token.Rule).ToList();
            // Appended last so that it reads the inclusion flag after every comment rule has run.
            rules.Add(new InclusionValidationRule(this));
            return rules;
        }
    }
}
