using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using SyvaNix.ViewModels.WizardSteps;
using SyvaNix.ViewModels.WizardSteps.Models;

namespace SyvaNix.Views.WizardSteps
{
    /// <summary>
    /// CSV/DBF source step: the folder, the CSV separator and the file of each table.
    /// </summary>
    public partial class FileConfigView : UserControl
    {
        public FileConfigView()
        {
            InitializeComponent();
        }

        private FileConfigViewModel? ViewModel => DataContext as FileConfigViewModel;

        /// <summary>
        /// Click comes after the binding has written IsToImport, which is what ExecuteIsToImport
        /// expects; tables it switches in turn change only through their binding, not this event.
        /// </summary>
        private void IsToImportCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel is { } viewModel && (sender as FrameworkElement)?.DataContext is FileConfigItemViewModel item)
                viewModel.ExecuteIsToImport(item);
        }

        private void BrowseFolder_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel is not { } viewModel)
                return;

            var folder = PickFolder("Wybierz folder z plikami", viewModel.BaseFolder);
            if (folder != null)
                viewModel.BaseFolder = folder;
        }

        /// <summary>
        /// Writes into the chosen folder a CSV file holding only the column header of each table (in
        /// DBF mode, of FIRMA alone).
        /// </summary>
        private void CreateSampleFiles_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel is not { } viewModel)
                return;

            var folder = PickFolder("Wybierz folder na przykładowe pliki CSV", viewModel.BaseFolder);
            if (folder != null)
                viewModel.CreateCSVFiles(folder);
        }

        /// <summary>
        /// Returns null when the user cancels.
        /// </summary>
        private string? PickFolder(string title, string initialFolder)
        {
            var dialog = new OpenFolderDialog { Title = title };
            if (!string.IsNullOrWhiteSpace(initialFolder) && System.IO.Directory.Exists(initialFolder))
                dialog.InitialDirectory = initialFolder;

            return dialog.ShowDialog(Window.GetWindow(this)) == true ? dialog.FolderName : null;
        }
    }
}
