using Shared.Helpers;
using Shared.PluginCore;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Application = System.Windows.Application;

namespace SyvaNix.Plugins
{
    /// <summary>
    /// Any load failure shows an error and shuts the application down; a file that is not a .NET
    /// assembly, such as a native dependency, is skipped.
    /// </summary>
    public static class PluginLoader
    {
        /// <summary>
        /// Returns an instance of the first concrete IPlugin type, or null. An assembly without one
        /// yields null with no error or shutdown.
        /// </summary>
        public static IPlugin? LoadPlugin(string pluginsDirectory, string pluginName)
        {
            try
            {
                var pluginPath = Path.Combine(pluginsDirectory, pluginName);

                if (!File.Exists(pluginPath))
                {
                    LoggerHelper.ErrorWithShow(string.Format(SyvaNix.Properties.Resources.PluginLoader_LoadPlugin_ErrorFileNotFound, pluginPath));
                    // Shutdown is called, yet this method still returns null, so callers must
                    // handle null.
                    Application.Current.Shutdown();
                    return null;
                }
                var assembly = Assembly.LoadFrom(pluginPath);
                var pluginTypes = assembly.GetTypes()
                    .Where(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null);

                foreach (var type in pluginTypes)
                {
                    if (Activator.CreateInstance(type) is IPlugin plugin)
                        return plugin;
                }
            }
            catch (BadImageFormatException)
            {
                // Not a .NET assembly, so it holds no plug-in.
            }
            catch (Exception ex)
            {
                LoggerHelper.ErrorWithShow(string.Format(SyvaNix.Properties.Resources.PluginLoader_LoadPlugin_ErrorLoading, pluginName, ex.Message));
                Application.Current.Shutdown();
            }
            return null;
        }
    }
}
