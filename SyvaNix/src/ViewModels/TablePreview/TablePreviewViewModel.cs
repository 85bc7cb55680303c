/*
 * Backs the preview of one table: each raw row becomes a TablePreviewItemViewModel, shown through
 * a status-filterable collection view, with per-status counts for the filter list. Row edits reach
 * this class through EditedChanged to enable saving and refresh the edited count. Saving sends
 * every edited row to the SQLite service in one call, and only on success logs each changed cell
 * and moves each row's baseline to its current values. The view is read-only at the wizard's
 * finish step.
 */
using SyvaNix.Helpers;
using SyvaNix.ViewModels.Base;
using SyvaNix.Services.Sqlite;
using Shared.DataStructures;
using Shared.Enums;
using Shared.Services.Logging;
using Shared.Services.Validators;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace SyvaNix.ViewModels.TablePreview
{
    public class TablePreviewViewModel : ViewModelBase
    {
        private readonly SqliteService _sqliteService;
        private readonly TableData _table;
        private readonly ILogService _logger;
        private readonly Enums.WizardStep _wizardStep;

        private ObservableCollection<TablePreviewItemViewModel> _rows;
        private ICollectionView _rowsView;
        private StatusFilterOption _selectedStatusFilter;

        public string Title { get; }

        public IReadOnlyList<string> ColumnNames { get; }

        public bool IsReadOnly => _wizardStep == Enums.WizardStep.Finish;

        public RelayCommand SaveCommand { get; }

        public ICollectionView RowsView => _rowsView;

        public ObservableCollection<TablePreviewItemViewModel> Rows
        {
            get => _rows;
            set => SetProperty(ref _rows, value);
        }

        public StatusFilterOption SelectedStatusFilter
        {
            get => _selectedStatusFilter;
            set
            {
                if (SetProperty(ref _selectedStatusFilter, value))
                {
                    // The view's filter reads SelectedStatusFilter, so it must be re-run whenever
                    // the choice changes.
                    _rowsView?.Refresh();
                }
            }
        }

        /// <summary>
        /// Recounted on each read; OnRowEdited raises its change notice.
        /// </summary>
        public string EditedRowsCountText =>
            $"Zmodyfikowane wiersze: {Rows.Count(r => r.IsEdited)}";

        public ObservableCollection<StatusFilterOption> StatusFilterOptions { get; }
            = new ObservableCollection<StatusFilterOption>();

        public TablePreviewViewModel(
            TableData table,
            SqliteService sqliteService,
            ILogService logger,
            Enums.WizardStep wizardStep)
        {
            _table = table;
            _sqliteService = sqliteService;
            _logger = logger;
            _wizardStep = wizardStep;

            Title = $"Podgląd – {TableDataHelper.FormatName(table)}";
            ColumnNames = BuildColumnNames(table);

            _rows = new ObservableCollection<TablePreviewItemViewModel>();
            // The view is attached before rows are added; SelectedStatusFilter is still null then,
            // so RowFilter lets every row through.
            _rowsView = CollectionViewSource.GetDefaultView(_rows);
            _rowsView.Filter = RowFilter;

            SaveCommand = new RelayCommand(
                _ => Save(),
                _ => Rows.Any(r => r.IsEdited));

            // Rows must be loaded before the filters are built, since the counts come from _rows;
            // building the filters also selects the "all" entry and refreshes the view.
            LoadRows(table);
            BuildStatusFilters();
        }

        private IReadOnlyList<string> BuildColumnNames(TableData table)
        {
            return table.StructureColumns
                .Select(c => c.Key)
                .ToList();
        }

        /// <summary>
        /// Cells are matched to columns by position: the i-th StructureColumns entry takes the
        /// row's i-th value, so both must share one order. Row numbers start at 1.
        /// </summary>
        private void LoadRows(TableData table)
        {
            int rowNumber = 1;
            foreach (var row in table.Rows)
            {
                var dict = new Dictionary<string, object>();

                int i = 0;
                foreach (var column in table.StructureColumns)
                {
                    dict[column.Key] = row[i];
                    i++;
                }

                var reasonsText = BuildReasonsText(row.RowStatusReasons);

                var viewModel = new TablePreviewItemViewModel(
                    dict,
                    table.StructureColumns.ToDictionary(c => c.Key, c => c.Value),
                    row.RowStatus,
                    reasonsText,
                    row.ExportError,
                    rowNumber++
                );

                viewModel.EditedChanged += OnRowEdited;
                _rows.Add(viewModel);
            }
        }

        /// <summary>
        /// Joins the non-blank warning texts of the row's validators with ", "; null or empty input
        /// gives an empty string. For example warnings "too long" and "" give "too long".
        /// </summary>
        private string BuildReasonsText(List<IValidator> reasons)
        {
            if (reasons == null || reasons.Count == 0)
                return string.Empty;

            return string.Join(", ", reasons
                .Where(r => r != null && !string.IsNullOrWhiteSpace(r.WarningInfo))
                .Select(r => r.WarningInfo));
        }

        private void OnRowEdited(object sender, EventArgs e)
        {
            SaveCommand.RaiseCanExecuteChanged();
            OnPropertyChanged(nameof(EditedRowsCountText));
        }

        private void Save()
        {
            var editedRows = Rows.Where(r => r.IsEdited).ToList();
            if (editedRows.Count == 0) return;

            try
            {
                // All edited rows go to UpdateRows in a single call, as their full current value
                // dictionaries.
                var resultUpdate = _sqliteService.UpdateRows(
                    _table,
                    editedRows.Select(r => r.Values).ToList()
                );

                // On failure the rows stay edited and OriginalValues stay unchanged, so Save
                // remains enabled and sends the same rows next time.
                if (resultUpdate.IsFailure)
                {
                    _logger.AddTableLog(Shared.Enums.LogLevel.Error, $"Błąd podczas zapisu zmian w tabeli {_table.Name}: {resultUpdate.Error}", _table, true);

                    return;
                }

                // Logging must run before CommitRowChanges, because the change list compares
                // OriginalValues with Values, which the commit makes equal.
                LogChanges(editedRows);

                CommitRowChanges(editedRows);

                _logger.AddTableLog(Shared.Enums.LogLevel.Info, $"Zapisano zmiany - {_table.Name}", _table, true);
            }
            catch (Exception ex)
            {
                _logger.AddTableLog(Shared.Enums.LogLevel.Error, $"Błąd podczas zapisu zmian w tabeli {_table.Name}: {ex}", _table, true);
            }
        }

        private void LogChanges(List<TablePreviewItemViewModel> editedRows)
        {
            foreach (var row in editedRows)
            {
                var changes = BuildChangeLog(row);
                // Each row must hold an "idLocal" value; a missing key throws here, outside the
                // inner try, and ends in Save's catch.
                var rowId = row.Values["idLocal"];

                foreach (var change in changes)
                {
                    // A failure while logging one change is itself logged, and the loop goes on to
                    // the next change.
                    try
                    {
                        _logger.AddTableLog(
                            Shared.Enums.LogLevel.Info,
                            $"idLocal: {rowId} | " +
                            $"Kolumna: {change.column} | " +
                            $"Poprzednia wartość: {change.oldValue} | " +
                            $"Nowa wartość: {change.newValue}",
                            _table,
                            false
                        );
                    } catch (Exception ex)
                    {
                        _logger.AddTableLog(Shared.Enums.LogLevel.Error, $"Błąd podczas zapisu loga zmiany: {ex.Message}", _table, false);
                    }
                }
            }
        }

        private List<(string column, object oldValue, object newValue)> BuildChangeLog(TablePreviewItemViewModel row)
        {
            var changes = new List<(string, object, object)>();

            foreach (var column in ColumnNames)
            {
                // Compares each table column's baseline with its current value by object Equals;
                // both dictionaries must hold every column name or indexing throws.
                var oldValue = row.OriginalValues[column];
                var newValue = row.Values[column];

                if (!Equals(oldValue, newValue))
                {
                    changes.Add((column, oldValue, newValue));
                }
            }

            return changes;
        }

        private void CommitRowChanges(List<TablePreviewItemViewModel> editedRows)
        {
            foreach (var row in editedRows)
            {
                // Clearing IsEdited raises EditedChanged, which re-checks SaveCommand and the
                // edited count.
                row.ResetEdited();

                foreach (var column in ColumnNames)
                {
                    // The current values become the new baseline, so the next save logs only later
                    // changes.
                    row.OriginalValues[column] = row.Values[column];
                }
            }
        }

        private bool RowFilter(object obj)
        {
            // Non-row items are hidden; a null selection or the "all" entry with null Status shows
            // every row.
            if (!(obj is TablePreviewItemViewModel row))
                return false;

            if (SelectedStatusFilter?.Status == null)
                return true;

            return row.RowStatus == SelectedStatusFilter.Status.Value;
        }

        private void BuildStatusFilters()
        {
            StatusFilterOptions.Clear();

            StatusFilterOptions.Add(new StatusFilterOption
            {
                Status = null,
                DisplayText = "Wszystkie",
                Count = _rows.Count
            });

            // One entry for every RowStatus value, including statuses with zero rows; counts are
            // taken only here, when the view model is built.
            foreach (var status in Enum.GetValues(typeof(RowStatus)).Cast<RowStatus>())
            {
                var count = _rows.Count(r => r.RowStatus == status);

                StatusFilterOptions.Add(new StatusFilterOption
                {
                    Status = status,
                    DisplayText = LocalizationHelper.GetRowStatusDisplayText(status),
                    Count = count
                });
            }

            // Selecting the first entry, the null-status "all" option, triggers the view refresh
            // in SelectedStatusFilter's setter.
            SelectedStatusFilter = StatusFilterOptions.First();
        }
    }
}
