/*
 * Shows the rows of a TablePreviewViewModel in a DataGrid whose columns are built in code after
 * the window loads. Four fixed read-only columns come first: row number, status, verification
 * messages and export errors. They are followed by one text column per entry in ColumnNames, bound
 * through the row's indexer. On closing, any edited row triggers a Yes/No/Cancel prompt: Yes runs
 * SaveCommand, Cancel keeps the window open, and No closes without saving. Editing is cancelled
 * for rows whose view model is read-only.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SyvaNix.ViewModels.TablePreview;
using Shared.Helpers;

namespace SyvaNix.Views.TablePreview
{
    public partial class TablePreviewWindow : Window
    {
        private readonly TablePreviewViewModel _viewModel;

        public TablePreviewWindow(TablePreviewViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = _viewModel;

            Loaded += RowsPreviewWindow_Loaded;
            Closing += TablePreviewWindow_Closing;
        }

        private void RowsPreviewWindow_Loaded(object sender, RoutedEventArgs e)
        {
            BuildColumns();
            // The handler detaches itself, so columns are built only on the first Loaded event.
            Loaded -= RowsPreviewWindow_Loaded;
        }


        private void TablePreviewWindow_Closing(object sender, CancelEventArgs e)
        {
            bool hasChanges = _viewModel.Rows.Any(r => r.IsEdited);
            if (hasChanges)
            {
                var result = MessageHelper.ShowYesNoCancel(
                    "Są niezapisane zmiany. Czy chcesz je zapisać przed zamknięciem?",
                    "Czy zapisać zmiany?"
                );

                if (result == MessageBoxResult.Yes)
                {
                    // After the save the window still closes, because e.Cancel is left unset.
                    _viewModel.SaveCommand.Execute(null);
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }


        private void BuildColumns()
        {
            // Clearing first means the grid ends up holding only the columns added below.
            RowsDataGrid.Columns.Clear();

            RowsDataGrid.Columns.Add(new DataGridTextColumn
            {
                Header = "Lp.",
                Binding = new System.Windows.Data.Binding("RowNumber"),
                IsReadOnly = true,
                MinWidth = 60
            });

            RowsDataGrid.Columns.Add(new DataGridTextColumn
            {
                Header = "Status",
                Binding = new System.Windows.Data.Binding("RowStatusText"),
                IsReadOnly = true,
                MinWidth = 120
            });

            RowsDataGrid.Columns.Add(new DataGridTextColumn
            {
                Header = "Komunikaty z weryfikacji",
                Binding = new System.Windows.Data.Binding("Reasons"),
                IsReadOnly = true,
                MinWidth = 160
            });

            RowsDataGrid.Columns.Add(new DataGridTextColumn
            {
                Header = "Błędy z eksportu",
                Binding = new System.Windows.Data.Binding("ExportError"),
                IsReadOnly = true,
                MinWidth = 160
            });

            for (int i = 0; i < _viewModel.ColumnNames.Count; i++)
            {
                var colName = _viewModel.ColumnNames[i];

                var column = new DataGridTextColumn
                {
                    Header = colName,
                    Binding = new System.Windows.Data.Binding($"[{colName}]")
                    {
                        Mode = System.Windows.Data.BindingMode.TwoWay,
                        UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
                    }
                };

                // These are case-sensitive substring checks: "ID_KLIENT" and "KLIENT_ID" become
                // read-only, while "Id_Klient" stays editable.
                if (colName.Contains("ID_") || colName.Contains("_ID") || colName.Contains("idLocal")
             || colName.Contains("idExport"))
                {
                    column.IsReadOnly = true;
                }
                else
                {
                    column.IsReadOnly = false;
                }

                column.MinWidth = 120;
                RowsDataGrid.Columns.Add(column);
            }

        }

        private void RowsDataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Column IsReadOnly locks whole columns, while this handler locks whole rows; items
            // that are not TablePreviewItemViewModel remain editable.
            if (e.Row.DataContext is TablePreviewItemViewModel rowVm)
            {
                if (rowVm.IsReadOnly)
                    e.Cancel = true;
            }
        }
    }
}
