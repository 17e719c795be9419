/*
 * Holds plugin-wide names; PluginPath is computed once from the executing assembly's name, giving
 * /Plugins/ followed by that name.
 */
using System.Reflection;

namespace Fendalia.Plugin.Misc.MinIO.Infrastructure
{
    public class MinIODefaults
    {
        public static string PluginPath = "/Plugins/" + PluginSystemName;
        public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;
        public static string MinIOAdminMenuItemSystemName => "MinIO";
    }
}
