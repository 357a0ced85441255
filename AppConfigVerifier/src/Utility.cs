/*
 * Splits a type string into a type name and an optional assembly name, and checks whether one
 * assembly name fits another. GetTypeDefinition keeps the text before the first comma as the type
 * name and parses the rest with StrToAssemblyName. IsSubsetOf passes property selectors to Match,
 * which ignores any property that either name leaves undefined.
 */
using System;
using System.Reflection;

namespace AppConfigVerifier
{
    public static class Utility
    {
        public static TypeDefinition GetTypeDefinition(string type)
        {
            var typeAssembly = type.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return new TypeDefinition(typeAssembly[0],
                typeAssembly.Length > 1 ? StrToAssemblyName(string.Join(",", typeAssembly, 1, typeAssembly.Length - 1).Trim()) : null);
        }

        public static AssemblyName StrToAssemblyName(string strName)
        {
            // An empty string or one starting with a NUL character gives null rather than an
            // AssemblyName.
            if (string.IsNullOrEmpty(strName) || strName[0] == '\0') return null;
            return new AssemblyName(strName);
        }

        /// <summary>
        /// Compares name, version, culture, architecture and public key token. Every property that
        /// both names define must be equal.
        /// </summary>
        public static bool IsSubsetOf(this AssemblyName assembly, AssemblyName otherAssembly)
        {
            // A null Version or CultureInfo throws NullReferenceException here, which Match treats
            // as undefined. ProcessorArchitecture.None maps to null for the same reason.
            return Match(assembly, otherAssembly,
                a => a.Name,
                a => a.Version.ToString(),
                a => a.CultureInfo.ThreeLetterISOLanguageName,
                a => a.ProcessorArchitecture == ProcessorArchitecture.None ? null : a.ProcessorArchitecture.ToString(),
                a => a.GetPublicKeyToken() == null ? null : BitConverter.ToString(a.GetPublicKeyToken()));
        }

        private static bool Match(AssemblyName assemblyName, AssemblyName knownName,
            params Func<AssemblyName, object>[] properties)
        {
            object assemblyProperty, knownProperty;
            // A property that is null or throws NullReferenceException counts as undefined. If
            // either name is null, the result is false.
            foreach (var property in properties)
            {
                assemblyProperty = null;
                knownProperty = null;
                try
                {
                    assemblyProperty = property(assemblyName);
                }
                catch (NullReferenceException) { }
                if (assemblyName != null)
                {
                    try
                    {
                        knownProperty = property(knownName);
                    }
                    catch (NullReferenceException) { }
                    if (knownProperty != null && assemblyProperty != null && !assemblyProperty.Equals(knownProperty)) return false;
                }
            }
            return assemblyName != null && knownName != null;
        }
    }
}
