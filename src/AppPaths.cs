using System;

namespace AppSettings
{
    /// <summary>
    /// Where FileStorage keeps its files.
    /// </summary>
    public static class AppPaths
    {
        // The running program's own folder: AppDomain's base directory, which is neither a
        // test runner's folder nor a shadow copy, as Application.StartupPath may be.
        public static string StorageFolder()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}
