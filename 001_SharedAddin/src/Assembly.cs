using System.IO;

namespace SharedAddin
{
    /// <summary>
    /// Utilities class containing helper methods pertaining to the assembly
    /// </summary>
    internal static class Assembly
    {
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
            // The code base is a file URI; its local path is a plain folder path on any system.
            AssemblyPath = Path.GetDirectoryName(new System.Uri(GetExecutingAssembly().GetName().CodeBase).LocalPath);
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
