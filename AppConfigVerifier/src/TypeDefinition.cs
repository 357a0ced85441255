/*
 * A type name split from its optional assembly name. Validation searches the default assemblies
 * when AssemblyName is null.
 */
using System;
using System.Reflection;

namespace AppConfigVerifier
{
    public class TypeDefinition
    {
        private readonly AssemblyName _Assembly;
        private readonly String _TypeName;

        public TypeDefinition(string typeName, AssemblyName assemblyName)
        {
            _TypeName = typeName;
            _Assembly = assemblyName;
        }

        public AssemblyName AssemblyName
        {
            get { return _Assembly; }
        }

        public String TypeName
        {
            get { return _TypeName; }
        }
    }
}
