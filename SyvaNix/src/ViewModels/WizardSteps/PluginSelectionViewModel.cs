/*
 * Lists the plugins found as DLL files in the plugins folder next to the application, loads them
 * once in the constructor, and holds the user's choice.
 */
using System.Collections.ObjectModel;
using Shared.Helpers;
using Shared.PluginCore;
using SyvaNix.Plugins;
using SyvaNix.ViewModels.Base;

namespace SyvaNix.ViewModels.WizardSteps
{
    public class PluginSelectionViewModel : ViewModelBase
    {
        #region Constructor

        public PluginSelectionViewModel()
        {
            LoadPlugins();
        }

        #endregion

        #region Properties

        public ObservableCollection<IPlugin> Plugins { get; } = [];

        private IPlugin? _selectedPlugin;

        public IPlugin? SelectedPlugin
        {
            get => _selectedPlugin;
            set => SetProperty(ref _selectedPlugin, value);
        }

        #endregion

        #region Private Methods

        private void LoadPlugins()
        {
            Plugins.Clear();
            var pluginsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins");
            // A missing folder returns quietly with an empty list, while a folder with no loadable
            // plugin logs a shown error.
            if (!Directory.Exists(pluginsDir))
                return;

            var pluginFiles = Directory.GetFiles(pluginsDir, "*.dll");

            foreach (var file in pluginFiles)
            {
                // Files for which PluginLoader returns null are skipped.
                var plugin = PluginLoader.LoadPlugin(pluginsDir, Path.GetFileName(file));
                if (plugin != null) 
                    Plugins.Add(plugin);
            }
            
            if (Plugins.Count == 0)
            {
                LoggerHelper.ErrorWithShow("Nie znaleziono żadnych pluginów w folderze plugins.");
                return;
            }
        }

        #endregion
    }
}
