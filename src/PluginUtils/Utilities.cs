using System.IO;

namespace PluginUtils
{
    public static class Utilities
    {
        /// <summary>
        /// The Assets folder beside the plug-in's assembly.
        /// </summary>
        public static string GetAssetsPath()
        {
            return Path.Combine(Path.GetDirectoryName(typeof(Utilities).Assembly.Location), "Assets");
        }
    }
}
