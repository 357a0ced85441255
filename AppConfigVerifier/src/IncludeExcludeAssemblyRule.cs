/*
 * Rule that sets a token's inclusion flag when the assembly in its type name matches the
 * configured assembly name. Unlike IncludeExcludeRule, it applies wherever the comment appears in
 * the document.
 */
using System;
using System.Reflection;
using System.IO;

namespace AppConfigVerifier
{
    public class IncludeExcludeAssemblyRule : Rule
    {
        private readonly bool _Include;
        private readonly AssemblyName _AssemblyName;

        public IncludeExcludeAssemblyRule(AssemblyName assembly, bool include)
        {
            if (assembly == null) throw new ArgumentNullException("assembly");

            _AssemblyName = assembly;
            _Include = include;
        }

        public override void Apply(LocalContext context)
        {
            TypeDefinition type;
            try
            {
                type = Utility.GetTypeDefinition(context.TypeName);
            }
            catch (FileLoadException)
            {
                // Logged through the local context, so the error points at the start of the type
                // name.
                context.Log.Send("Cannot parse assembly name in " + context.TypeName, LogType.Error);
                return;
            }
            // Type names without an assembly part are left untouched by assembly rules.
            if (type.AssemblyName == null) return;
            if (Utility.IsSubsetOf(type.AssemblyName, _AssemblyName))
            {
                context.GetExtension<InclusionExclusionExtension>().IsIncluded = _Include;
            }
        }
    }
}
