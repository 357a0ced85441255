using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace AppConfigVerifier
{
    /// <summary>
    /// Reads assembly files as metadata only: nothing is run or loaded into the process, and the
    /// files are let go on Dispose.
    /// </summary>
    public class AssemblyLoader : IDisposable
    {
        private readonly List<MetadataLoadContext> _Contexts = new List<MetadataLoadContext>();

        /// <summary>
        /// Throws FileNotFoundException when there is no file at assemblyPath.
        /// </summary>
        public bool HasType(string assemblyPath, string typeName)
        {
            if (!File.Exists(assemblyPath)) throw new FileNotFoundException("Assembly file not found", assemblyPath);
            // The assembly that defines object (System.Private.CoreLib on .NET, mscorlib on .NET
            // Framework) serves as the core assembly.
            var coreAssembly = typeof(object).Assembly;
            var context = new MetadataLoadContext(new PathAssemblyResolver(new[] { assemblyPath, coreAssembly.Location }),
                coreAssembly.GetName().Name);
            _Contexts.Add(context);
            return context.LoadFromAssemblyPath(assemblyPath).GetType(typeName) != null;
        }

        public void Dispose()
        {
            foreach (var context in _Contexts) context.Dispose();
            _Contexts.Clear();
        }
    }
}
