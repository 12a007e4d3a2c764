using System.IO;

namespace SharedAddin
{
    /// <summary>
    /// Utilities class containing helper methods pertaining to the assembly
    /// </summary>
    internal static class Assembly
    {
        private const string PATH_FILE_PREFIX = "file:\\";

        /// <summary>
        /// Path where the executing assembly is located
        /// </summary>
        /// <returns>string representation of a folder path to the executing assembly</returns>
        public static string AssemblyPath
        {
            get; private set;
        }

        /// <summary>
        /// A static constructor runs once, before the first use of the class, so AssemblyPath is
        /// fixed for the lifetime of the process.
        /// </summary>
        static Assembly()
        {
            AssemblyPath = Path.GetDirectoryName(GetExecutingAssembly().GetName().CodeBase);
            // Removing the prefix leaves a plain folder path, for example "C:\x".
            AssemblyPath = AssemblyPath.Replace(PATH_FILE_PREFIX, string.Empty);
        }

        /// <summary>
        /// Get the currently executing assembly.  This is a simple wrapper around
        /// Assembly.GetExecutingAssembly() but abstracted for unit testing
        /// </summary>
        /// <returns>
        /// The <see cref="System.Reflection.Assembly"/> currently being executed
        /// </returns>
        public static System.Reflection.Assembly GetExecutingAssembly()
        {
            return System.Reflection.Assembly.GetExecutingAssembly();
        }
    }
}
