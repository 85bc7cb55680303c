/*
 * A dialog that lists database names and binds to itself so the XAML can reach Databases and
 * SelectedDatabase. It sets DialogResult to true only when a name is selected.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace SyvaNix.Views.Dialogs;

public partial class MsSqlDatabasePickerWindow : Window
{
    public ObservableCollection<string> Databases { get; }
    public string? SelectedDatabase { get; set; }

    public MsSqlDatabasePickerWindow(IEnumerable<string> databases, string? selectedDatabase)
    {
        InitializeComponent();
        Databases = new ObservableCollection<string>(databases);
        SelectedDatabase = selectedDatabase;
        DataContext = this;
    }

    private void OnSelectClick(object sender, RoutedEventArgs e)
    {
        // A null, empty or whitespace selection leaves the dialog open.
        if (string.IsNullOrWhiteSpace(SelectedDatabase))
        {
            return;
        }

        DialogResult = true;
    }
}
