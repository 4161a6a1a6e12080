using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace SampleExplorer
{
    /// <summary>
    /// Reads an assembly's references in a separate AppDomain, so that the program's own domain
    /// loads nothing. The domain is unloaded on Dispose.
    /// </summary>
    public class AssemblyByProxy : IDisposable
    {
        private AppDomain _domain;
        private readonly ReferenceReader _reader;

        public AssemblyByProxy()
        {
            _domain = AppDomain.CreateDomain("AssemblyByProxy");
            _reader = (ReferenceReader)_domain.CreateInstanceAndUnwrap(typeof(ReferenceReader).Assembly.FullName, typeof(ReferenceReader).FullName);
        }

        /// <summary>
        /// Returns the names of the references that start with prefix (ignoring case), joined with
        /// ';': full names when fullNames is true. Null when there is no file at path.
        /// </summary>
        public string GetAssemblyReferenceNames(string path, string prefix, bool fullNames)
        {
            if (String.IsNullOrEmpty(path) || File.Exists(path) == false)
            {
                return null;
            }
            return _reader.GetAssemblyReferenceNames(path, prefix, fullNames);
        }

        public void Dispose()
        {
            if (_domain != null)
            {
                AppDomain.Unload(_domain);
                _domain = null;
            }
        }

        private class ReferenceReader : MarshalByRefObject
        {
            public string GetAssemblyReferenceNames(string path, string prefix, bool fullNames)
            {
                // The bytes are read, so the file is not locked while the domain lives.
                Assembly asm = Assembly.ReflectionOnlyLoad(File.ReadAllBytes(path));
                StringBuilder sb = new StringBuilder();
                foreach (AssemblyName asmName in asm.GetReferencedAssemblies())
                {
                    if (asmName.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(";");
                        }
                        sb.Append(fullNames ? asmName.FullName : asmName.Name);
                    }
                }
                return sb.ToString();
            }
        }
    }
}
