/*
 * Runs a table migration in ordered stages over one shared list of TableData. The list is ordered
 * by Position. CheckTables marks tables the plugin lacks as Unavailable. LoadTables or
 * LoadTableStatusesToMemory then builds the displayed item list, which must stay index-aligned
 * with _tables. ExecuteImportStep, ExecuteVerificationStep and ExecuteExportStep are meant to be
 * called in that order, followed by PostExportCleanup. Each of the three steps walks both lists by
 * the same index and skips Unavailable and Disabled tables. Each step resumes from what
 * TableStatus says was done before, keeps rows in table.Rows only while one table is handled, and
 * reports progress through bound properties.
 */
using CSharpFunctionalExtensions;
using Shared.DataStructures;
using Shared.Enums;
using Shared.Helpers;
using Shared.Services.Validators;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using SyvaNix.Context;
using SyvaNix.Enums;
using SyvaNix.Helpers;
using SyvaNix.Views.TablePreview;
using SyvaNix.ViewModels.Base;
using SyvaNix.ViewModels.TablePreview;
using SyvaNix.ViewModels.WizardSteps.Models;
using SyvaNix.Services;
using SyvaNix.Services.Wizard;

namespace SyvaNix.ViewModels.WizardSteps
{
    public class ProcessingViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared with the import, save and validator services created in the constructor and with
        /// each export service, so all of them work against the same logging and sqlite services.
        /// </summary>
        private readonly IntegrationContext _integrationContext;
        private WizardStep _currentStep;
        /// <summary>
        /// Holds one item per entry of _tables, in the same order; the steps read _tableItems[i]
        /// next to _tables[i] to refresh the row being processed.
        /// </summary>
        private ObservableCollection<TableDisplayItemViewModel> _tableItems;
        private ICollectionView _tableItemsView;
        private bool _isBusy;
        private bool _hideDisabled;
        private string _progressCaption = string.Empty;
        private string _currentTableName = string.Empty;
        private int _tableProgressCurrent;
        private int _tableProgressTotal;
        private int _rowProgressPercent;
        private int _rowProgressCurrent;
        private int _rowProgressTotal;
        private bool _showExportSpinner;
        /// <summary>
        /// Five-second timer that is started once row progress reaches 100 percent; if it ticks
        /// before the table's export returns, the spinner is shown for the finalizing phase.
        /// </summary>
        private DispatcherTimer _finalizationExportTimer;
        /// <summary>
        /// Sorted by Position once at construction, so every step and every status summary sees
        /// tables in that order.
        /// </summary>
        private List<TableData> _tables;
        private TableDataService _tableDataService;

        private WizardImportService _importService;
        private WizardSaveService _saveService;
        private WizardValidatorService _validatorsService;

        public ICommand ActiveCommand {get;}
        public ICommand PreviewCommand { get;}

        public WizardStep CurrentStep
        {
            get => _currentStep;
            set => SetProperty(ref _currentStep, value);
        }
        public ObservableCollection<TableDisplayItemViewModel> TableItems
        {
            get => _tableItems;
            set
            {
                // A new collection needs a fresh default view with the filter re-attached;
                // otherwise the bound view would keep showing the old collection.
                if (SetProperty(ref _tableItems, value))
                {
                    TableItemsView = CollectionViewSource.GetDefaultView(_tableItems);
                    TableItemsView.Filter = FilterTableItems;
                }
            }
        }
        public ICollectionView TableItemsView
        {
            get => _tableItemsView;
            private set => SetProperty(ref _tableItemsView, value);
        }
        /// <summary>
        /// Despite the name, the filter hides only tables with status Unavailable; tables with
        /// status Disabled stay visible.
        /// </summary>
        public bool HideDisabled
        {
            get => _hideDisabled;
            set
            {
                if (SetProperty(ref _hideDisabled, value))
                {
                    // Wyzwól ponowną filtrację w widoku listy
                    TableItemsView.Refresh();
                }
            }
        }
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }
        public string ProgressCaption
        {
            get => _progressCaption;
            set => SetProperty(ref _progressCaption, value);
        }
        public string CurrentTableName
        {
            get => _currentTableName;
            set => SetProperty(ref _currentTableName, value);
        }
        public int TableProgressCurrent
        {
            get => _tableProgressCurrent;
            set => SetProperty(ref _tableProgressCurrent, value);
        }
        public int TableProgressTotal
        {
            get => _tableProgressTotal;
            set => SetProperty(ref _tableProgressTotal, value);
        }
        public bool ShowExportSpinner
        {
            get => _showExportSpinner;
            private set => SetProperty(ref _showExportSpinner, value);
        }
        public int RowProgressPercent
        {
            get => _rowProgressPercent;
            set => SetProperty(ref _rowProgressPercent, value);
        }
        public int RowProgressCurrent
        {
            get => _rowProgressCurrent;
            set => SetProperty(ref _rowProgressCurrent, value);
        }
        public int RowProgressTotal
        {
            get => _rowProgressTotal;
            set => SetProperty(ref _rowProgressTotal, value);
        }

        public ProcessingViewModel(IntegrationContext integrationContext, TableDataService tableDataService)
        {
            _integrationContext = integrationContext;
            _tableDataService = tableDataService;

            _importService = new WizardImportService(_integrationContext);
            _saveService = new WizardSaveService(_integrationContext);
            _validatorsService = new WizardValidatorService(_integrationContext);

            _tableItems = new ObservableCollection<TableDisplayItemViewModel>();
            // Tables are ordered by Position here and never resorted, so later index lookups in
            // _tableItems rely on this order.
            _tables = new List<TableData>(_integrationContext.Tables.OrderBy(t => t.Position));
            _finalizationExportTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(5)
            };
            // The tick handler stops the timer again, so each start shows the spinner at most
            // once.
            _finalizationExportTimer.Tick += OnShowExportSpinner;

            CurrentTableName = string.Empty;
            TableProgressCurrent = 0;
            RowProgressPercent = 0;
            RowProgressCurrent = 0;
            RowProgressTotal = 0;

            // Tworzenie widoku filtrowanego
            TableItemsView = CollectionViewSource.GetDefaultView(_tableItems);
            TableItemsView.Filter = FilterTableItems;

            // Both commands share one guard that rejects anything but a table item and refuses
            // while a step is running.
            ActiveCommand = new RelayCommand(ExecuteActive, CanExecuteItemCommand);
            PreviewCommand = new RelayCommand(ExecutePreview, CanExecuteItemCommand);
        }
        /// <summary>
        /// Counts only tables that will take part in the steps. Tables with status Unavailable or
        /// Disabled are skipped everywhere else as well.
        /// </summary>
        public int GetActiveTablesCount()
        {
            // Example: five tables, one Unavailable and one Disabled, gives 3, which matches the
            // largest value TableProgressCurrent reaches in a step.
            return _tables.Count(t => t.TableStatus != TableStatus.Unavailable && t.TableStatus != TableStatus.Disabled);
        }
        private bool FilterTableItems(object item)
        {
            // Items that are not table view models are always hidden, even with the checkbox off.
            if (item is not TableDisplayItemViewModel ti) return false;

            // Jeżeli checkbox nie jest włączony – pokaż wszystko
            if (!HideDisabled) return true;

            // Jeżeli checkbox jest włączony – ukryj te, których TableStatus == Unavailable
            return ti.TableStatus != TableStatus.Unavailable;
        }
        /// <summary>
        /// Only marks missing tables as Unavailable; it never sets a table that exists back to
        /// another status.
        /// </summary>
        public void CheckTables()
        {
            for (int i = 0; i < _tables.Count; i++)
            {
                var table = _tables[i];

                // Every table is checked, whatever its current status, including ones already
                // marked Unavailable.
                bool exists =_importService.CheckExsistTable(table);

                if (!exists)
                {
                    _integrationContext.LogService.AddTableLog(LogLevel.Warning, "Tabela nie istnieje w pluginie i nie będzie brała udziału w migracji.", table);
                    // The warning is logged before the status changes so the log entry carries the
                    // table as it was when found missing.
                    table.TableStatus = TableStatus.Unavailable;
                }
            }
        }
        /// <summary>
        /// This and LoadTableStatusesToMemory each rebuild _tableItems from _tables, so the index
        /// alignment holds whichever runs last, however often.
        /// </summary>
        public bool LoadTables()
        {
            // Sprawdzenie czy sa tabele do migracji
            if (_tables.Count == 0)
            {
                _integrationContext.LogService.AddImportLog(LogLevel.Info, "Brak tabel do migracji");
                return false;
            }
            // Clearing first keeps repeated calls from duplicating entries.
            _tableItems.Clear();
            // Zapisujemy tabele do migracji do sqlite
            foreach (var table in _tables)
            {
                var itemVM = new TableDisplayItemViewModel(table);

                // dodajemy tabelę do kolekcji wyświetlanej na liście
                _tableItems.Add(itemVM);

                // Each table is written to sqlite right after its item is added, so on failure the
                // list holds items only up to and including the failing table.
                var saveResult = _saveService.SaveTable(table);
                // Rows are dropped whether or not the save worked; from here on they live only in
                // sqlite.
                table.Rows.Clear();
                if (saveResult.IsFailure)
                {
                    LoadTableError(table);
                    return false;
                }
            }
            _integrationContext.LogService.AddImportLog(LogLevel.Info, "Wczytano tabele");
            return true;
        }
        private void LoadTableError(TableData table)
        {
            ProgressCaption = "Wczytanie tabel zakończone niepowodzeniem";
            _integrationContext.LogService.AddTableLog(LogLevel.Error, "Błąd wczytywania - operacja przerwana", table);
        }
        public bool LoadTableStatusesToMemory()
        {
            // Pobranie ze sqlite statusow tabel
            Result resultLoadStatuses = _integrationContext.SqliteService.LoadTableStatuses(_tables);
            if (resultLoadStatuses.IsSuccess)
            {
                _integrationContext.LogService.AddImportLog(LogLevel.Info, "Wczytano tabele");
            }
            else
            {
                _integrationContext.LogService.AddImportLog(LogLevel.Warning, resultLoadStatuses.Error, true);
                // On failure the displayed list is left as it was and no items are rebuilt.
                return false;
            }

            // The list is rebuilt only after statuses are loaded, so each new item is created from
            // the loaded status.
            _tableItems.Clear();
            // dodajemy do kolekcji wyświetlanej na liście
            foreach (var table in _tables)
            {
                var itemVM = new TableDisplayItemViewModel(table);
                _tableItems.Add(itemVM);
            }
            return true;
        }
        /// <summary>
        /// Stops at the first failing table. Tables already imported keep the Loaded status, so
        /// running the step again continues from where it stopped.
        /// </summary>
        public Result ExecuteImportStep()
        {
            IsBusy = true;
            RowProgressPercent = 0;
            ProgressCaption = "Wczytywanie danych";
            TableProgressCurrent = 0;

            // An index loop is used because the matching display item is fetched by the same
            // index.
            for (int i = 0; i < _tables.Count; i++)
            {
                var table = _tables[i];
                var item = _tableItems[i];
                // Nie migruj tabel nieistniejących i wyłączonych
                if (table.TableStatus == TableStatus.Unavailable || table.TableStatus == TableStatus.Disabled) continue;

                // Counts only tables actually handled; for example, with tables A (Disabled), B
                // and C this reaches 1 at B and 2 at C.
                TableProgressCurrent += 1;
                CurrentTableName = TableDataHelper.FormatName(table);

                // Import danych (wiersze załadowane do pamięci w TableData.Rows)
                if (table.TableStatus != TableStatus.Loaded)
                {
                    // Import fills table.Rows; the two saves below must follow in this order, rows
                    // first, then the table record.
                    var result = _importService.Import(table);
                    if (result.IsFailure)
                    {
                        return ImportError(table);
                    }
                    // Save imported data into Sqlite <tableName>_data
                    var replaceData = _saveService.SaveImportedRows(table);
                    if (replaceData.IsFailure)
                    {
                        return ImportError(table);
                    }

                    // Save Table main (TableStatus.Loaded)
                    var resultUpdateMain = _saveService.SaveTable(table);
                    // Rows are cleared once the table record save has run, even if that save
                    // failed; after an earlier failure the method returns before this line.
                    table.Rows.Clear();
                    // Refreshing the item makes the list show whatever status the services left on
                    // the table.
                    item.Refresh();

                    if (resultUpdateMain.IsFailure)
                    {
                        return ImportError(table);
                    }

                }
                else
                {
                    _integrationContext.LogService.AddTableLog(LogLevel.Info, "Tabela była już wcześniej wczytana", table);
                }
            }
            CurrentTableName = string.Empty;
            ProgressCaption = "Wczytywanie danych zakończone";
            IsBusy = false;
            _integrationContext.LogService.AddImportLog(LogLevel.Info, "Wczytywanie danych zakończone");
            return Result.Success();
        }
        private Result ImportError(TableData table)
        {
            // Resets the progress display so the UI leaves the busy state even though the loop
            // stopped early.
            CurrentTableName = string.Empty;
            IsBusy = false;
            ProgressCaption = "Wczytywanie danych zakończone niepowodzeniem";
            _integrationContext.LogService.AddTableLog(LogLevel.Critical, "Błąd wczytywania danych - operacja przerwana", table);
            // The caller receives only the fixed text "Error"; the table that failed is named in
            // the Critical log entry.
            return Result.Failure("Error");
        }
        /// <summary>
        /// Returns Error on the first failing table. Otherwise it returns WithWarnings if
        /// any table ended with that status, and Verified in every other case.
        /// </summary>
        public (TableStatus Status, string Content) ExecuteVerificationStep()
        {
            IsBusy = true;
            ProgressCaption = "Weryfikacja danych";
            StringBuilder combinedOutput = new StringBuilder();
            TableProgressCurrent = 0;

            for (int i = 0; i < _tables.Count; i++)
            {
                var table = _tables[i];
                var item = _tableItems[i];

                // Nie waliduj tabel nieistniejących i wyłączonych
                if (table.TableStatus == TableStatus.Unavailable || table.TableStatus == TableStatus.Disabled) continue;

                TableProgressCurrent += 1;
                CurrentTableName = TableDataHelper.FormatName(table);

                // Load rows to validate from Sqlite
                var loadResult = _tableDataService.LoadTableRows(table);

                if (loadResult.IsSuccess)
                {
                    table.Rows = loadResult.Value;          
                }
                else
                {
                    // The leading space joins the detail onto the log text, so an error "x" is
                    // logged as "Błąd weryfikacji danych x".
                    return VerificationtError(table,' '+ loadResult.Error);
                }
                // Manual validation

                if (table.Rows.Count > 0)
                {
                    // Save current rows status in snapshot
                    var snapshot = _tableDataService.CreateRowsStatusSnapshot(table);
                    // Validation
                    Result<string> resultManualValidation = _validatorsService.Validate(table);
                    if (resultManualValidation.IsFailure)
                    {
                        return VerificationtError(table);
                    }
                    // Append manual validation results to displayed info about table verification
                    if (!string.IsNullOrEmpty(resultManualValidation.Value))
                    {
                        // Each table's validator text is added on its own line; tables that return
                        // an empty string add nothing.
                        combinedOutput.AppendLine(resultManualValidation.Value);
                    }
                    // Save rows statuses to sqlite
                    _tableDataService.SaveRowsStatus(table, snapshot);

                    // Count rows with warnings
                    table.WarningRows = table.Rows.Count(r => r.RowStatus == RowStatus.Warning);
                }
                else
                {
                    _integrationContext.LogService.AddTableLog(LogLevel.Warning, $"Tabela nie zawiera żadnych wierszy do weryfikacji", table);
                    // A table with no rows skips validation and is marked NoRowsExported, which
                    // the export step treats as already migrated.
                    table.TableStatus = TableStatus.NoRowsExported;
                    table.WarningRows = 0;
                }

                // Save table status
                var resultUpdateMain = _saveService.SaveTable(table);
                if (resultUpdateMain.IsFailure)
                {
                    return VerificationtError(table);
                }
                // Rows are cleared only after the table record saved successfully; on failure the
                // method has already returned.
                table.Rows.Clear();
                item.Refresh();
            }


            CurrentTableName = string.Empty;
            ProgressCaption = "Weryfikacja danych zakończona";
            IsBusy = false;

            _integrationContext.LogService.AddImportLog(LogLevel.Info, "Weryfikacja danych zakończona");
            // Only WithWarnings can raise the result. Other statuses, such as
            // NoRowsExported, leave it at Verified.
            var groupStatus = TableStatus.Verified; // default
            // Scans all of _tables, not only those handled in this run; one WithWarnings table,
            // say B among A, B and C, makes the whole result WithWarnings.
            foreach (var t in _tables)
            {
                if (t.TableStatus == TableStatus.WithWarnings)
                    groupStatus = TableStatus.WithWarnings;
            }

            // Trimming removes the newline left by the last AppendLine; outputs "A" and "B" become
            // "A" and "B" separated by one line break.
            return (Status: groupStatus, Content: combinedOutput.ToString().TrimEnd('\r', '\n'));
        }
        private (TableStatus Status, string Content) VerificationtError(TableData table, string error ="")
        {
            CurrentTableName = string.Empty;
            IsBusy = false;
            ProgressCaption = "Weryfikacja danych zakończona niepowodzeniem";
            _integrationContext.LogService.AddTableLog(LogLevel.Critical, "Błąd weryfikacji danych" + error, table);
            // The output gathered for earlier tables is discarded; an Error result always comes
            // with empty content.
            return (Status: TableStatus.Error, Content: string.Empty);
        }
        public async Task<TableStatus> ExecuteExportStep()
        {
            IsBusy = true;
            RowProgressPercent = 0;
            ProgressCaption = "Migracja danych";
            TableProgressCurrent = 0;

            for (int i = 0; i < _tables.Count; i++)
            {
                var table = _tables[i];
                var item = _tableItems[i];

                // Nie migruj tabel nieistniejących i wyłączonych
                if (table.TableStatus == TableStatus.Unavailable || table.TableStatus == TableStatus.Disabled) continue;

                TableProgressCurrent += 1;
                CurrentTableName = TableDataHelper.FormatName(table);

                // Besides verified tables, the three error-related statuses are also eligible, so
                // tables that failed, were partial or were blocked are exported again on the next
                // run.
                if (table.TableStatus == TableStatus.Verified || table.TableStatus == TableStatus.WithWarnings
                    || table.TableStatus == TableStatus.PrerequisitesWithErrors || table.TableStatus == TableStatus.ExportedWithErrors
                    || table.TableStatus == TableStatus.ExportedPartially)
                {
                    // Stops a countdown left over from the previous table so its spinner cannot
                    // appear during this table.
                    _finalizationExportTimer.Stop();
                    // Creating a WizardExportService instance for a table
                    var exportService = new WizardExportService(_integrationContext);

                    // Tables with a data generator show the spinner from the start; others show it
                    // only after the finalization timer fires.
                    ShowExportSpinner = !string.IsNullOrEmpty(table.DataGeneratorClassName);

                    // Called by the export service as rows are written. Example: current 250 of
                    // total 1000 gives 25; 999 of 1000 truncates to 99. With total 0 the percent
                    // keeps its last value, which can be the previous table's.
                    exportService._progressReporter = (current, total) =>
                    {
                        RowProgressTotal = total;
                        RowProgressCurrent = current;
                        if (total > 0)
                        {
                            RowProgressPercent = (int)((double)current / total * 100);
                        }

                        // Only a percent of 100 or more starts the timer; any lower report stops
                        // it, so the spinner appears only if progress stays at 100 for five
                        // seconds.
                        if (RowProgressPercent >= 100)
                        {
                            if (!_finalizationExportTimer.IsEnabled)
                                _finalizationExportTimer.Start();
                        }
                        else
                        {
                            if (_finalizationExportTimer.IsEnabled)
                                _finalizationExportTimer.Stop();
                        }
                    };
                    // Only prerequisites with status PrerequisitesWithErrors block the export.
                    // Prerequisites exported with errors or partially do not block it.
                    List<TableData> prereqTablesToExport = _tableDataService.GetPrerequisiteTables(_tables, table)
                                                           .Where(p => p != null && p.TableStatus == TableStatus.PrerequisitesWithErrors)
                                                            .OrderBy(p => p.Position)
                                                            .ToList();

                    // The export is awaited, so tables are exported one at a time in Position
                    // order.
                    if (prereqTablesToExport.Count == 0)
                    {
                        await exportService.Export(table);
                    }
                    else
                    {
                        // A blocked table is saved as PrerequisitesWithErrors and stays eligible, so it is
                        // retried on the next run once its prerequisites are fixed.
                        table.TableStatus = TableStatus.PrerequisitesWithErrors;
                        _integrationContext.LogService.AddTableLog(LogLevel.Error, "Eksport nie został wykonany. Wymagane tabele zostały zmigrowane z błędami. Należy najpierw rozwiązać błędy w: "
                        + string.Join(", ", prereqTablesToExport.Select(TableDataHelper.FormatName)), table);
                    }

                    // Save table status
                    var resultUpdateMain = _saveService.SaveTable(table);
                    table.Rows.Clear();
                    item.Refresh();

                    // A table that ends in Error, or whose record cannot be saved, stops the whole
                    // step; remaining tables are not attempted.
                    if (resultUpdateMain.IsFailure || table.TableStatus == TableStatus.Error)
                    {
                        return ExportError(table);
                    }
                }
                  // already migrated earlier
                else if (table.TableStatus == TableStatus.Exported
                    || table.TableStatus == TableStatus.NoRowsExported)
                {
                    _integrationContext.LogService.AddTableLog(LogLevel.Info, "Tabela była już wcześniej zmigrowana", table);
                }
            }
            CurrentTableName = string.Empty;
            // Setting the percent directly does not go through the progress reporter, so it does
            // not start the timer.
            RowProgressPercent = 100;
            // The step ends with the spinner hidden and the last table's timer stopped, whether a
            // cleanup follows or not.
            _finalizationExportTimer.Stop();
            ShowExportSpinner = false;
            IsBusy = false;

            _integrationContext.LogService.AddImportLog(LogLevel.Info, "Migracja danych zakończona");

            // PrerequisitesWithErrors outranks the partial and error statuses, which outrank
            // Exported; within a rank the first table in Position order decides.
            foreach (var t in _tables)
            {
                if (t.TableStatus == TableStatus.PrerequisitesWithErrors)
                    return t.TableStatus;
            }

            // Example: B ExportedPartially and C ExportedWithErrors, with none blocked, returns
            // ExportedPartially because B comes first.
            foreach (var t in _tables)
            {
                if (t.TableStatus == TableStatus.ExportedWithErrors || t.TableStatus == TableStatus.ExportedPartially)
                    return t.TableStatus;
            }

            return TableStatus.Exported; // default
        }
        private TableStatus ExportError(TableData table)
        {
            CurrentTableName = string.Empty;
            // Stops the timer and hides the spinner so neither outlives the failed step.
            _finalizationExportTimer.Stop();
            ShowExportSpinner = false;
            IsBusy = false;
            ProgressCaption = "Migracja danych zakończona niepowodzeniem";
            _integrationContext.LogService.AddTableLog(LogLevel.Critical, "Błąd migracji danych - operacja przerwana", table);

            return TableStatus.Error;
        }
        private void OnShowExportSpinner(object sender, EventArgs e)
        {
            // Stopping here makes the timer fire once; the progress reporter restarts it only
            // after progress drops below 100 and reaches it again.
            _finalizationExportTimer.Stop();
            ShowExportSpinner = true;
        }
        public bool PostExportCleanup()
        {
            IsBusy = true;
            ProgressCaption = "Czyszczenie bazy po migracji";
            // The spinner stays on for the whole cleanup because no row progress is reported
            // during it.
            ShowExportSpinner = true;

            var exportService = new WizardExportService(_integrationContext);
            Result resultClean = exportService.PostExportCleanup();
            if (resultClean.IsSuccess)
            {
                _integrationContext.LogService.AddImportLog(LogLevel.Info, "Czyszczenie bazy po migracji zakończone");
            }
            else
            {
                _integrationContext.LogService.AddImportLog(LogLevel.Warning, "Czyszczenie bazy po migracji zakończone niepowodzeniem, błąd w zapytaniu czyszczącym: " + resultClean.Error);
            }
            // Export info is saved even when the cleanup query failed; each failure is logged only
            // as a warning.
            Result resultSaveExportInfo = exportService.SaveExportInfo();
            if (resultSaveExportInfo.IsSuccess)
            {
                _integrationContext.LogService.AddImportLog(LogLevel.Info, "Informacje o eksporcie zostały zapisane");
            }
            else
            {
                _integrationContext.LogService.AddImportLog(LogLevel.Warning, "Nie udało się zapisać informacji o eksporcie: " + resultSaveExportInfo.Error);
            }
            if (resultClean.IsSuccess && resultSaveExportInfo.IsSuccess)
            {
                ProgressCaption = "Migracja danych zakończona";
            }
            else
            {
                ProgressCaption = "Migracja danych zakończona, niepowodzenie w finalizacji";
            }
            ShowExportSpinner = false;
            IsBusy = false;
            // True only when both the cleanup and the export-info save succeeded; the caption set
            // above reflects the same test.
            return resultClean.IsSuccess && resultSaveExportInfo.IsSuccess;
        }
        private bool CanExecuteItemCommand(object parameter)
        {
            // Because of the busy check, items cannot be toggled or previewed while a step is
            // running.
            return !IsBusy && parameter is TableDisplayItemViewModel;
        }
        private void ExecuteActive(object parameter)
        {
            if (parameter is not TableDisplayItemViewModel itemVM) return;

            var table = itemVM.Table;

            // Unavailable tables cannot be switched on or off; the user is told why and nothing is
            // saved.
            if (table.TableStatus == TableStatus.Unavailable)
            {
                MessageHelper.ShowInfo("Tabela jest niedostępna i nie można zmienić jej statusu", "Operacja niedozwolona");
                return;
            }

            // Tables with status Unavailable were excluded above, so any status other than
            // Disabled means the table is currently on.
            bool isNotDisabled = table.TableStatus != TableStatus.Disabled;

            List<TableData> dependentTables = new();
            List<TableData> prerequisiteTables = new();
            // Disabling cascades to dependent tables that are currently on; enabling cascades to
            // prerequisites that are currently Disabled. Both lists are in Position order.
            if (isNotDisabled)
                dependentTables = _tableDataService.GetDependentTables(_tables, table)
                                                    .Where(d => d is not null && d.TableStatus != TableStatus.Disabled && d.TableStatus != TableStatus.Unavailable)
                                                    .OrderBy(d => d.Position)
                                                    .ToList();
            else
                prerequisiteTables = _tableDataService.GetPrerequisiteTables(_tables, table)
                                                    .Where(p => p is not null && p.TableStatus == TableStatus.Disabled && p.TableStatus != TableStatus.Unavailable)
                                                    .OrderBy(p => p.Position)
                                                    .ToList();

            var content = BuildActiveMessage(isNotDisabled, table, dependentTables, prerequisiteTables);
            var title = isNotDisabled ? "Wyłączanie tabeli" : "Włączanie tabeli";

            // The full question and the yes or no answer are logged against the table whether or
            // not the change goes ahead.
            bool answer = MessageHelper.ShowQuestion(content, title);
            string AnswerLog = answer ? "TAK" : "NIE";
            _integrationContext.LogService.AddTableLog(LogLevel.Info,
                $"Pytanie: {content} | Odpowiedź: {AnswerLog}", table);
            if (!answer)
                return;

            // Toggle the Disabled flag only for this table
            table.TableStatus = isNotDisabled ? TableStatus.Disabled : TableStatus.Empty;

            // Save this specific table
            var saveResult = _saveService.SaveTable(table);
            if (saveResult.IsFailure)
            {
                // A failed save puts back Empty when disabling and Disabled when enabling; the
                // status the table had before is not restored.
                table.TableStatus = isNotDisabled ? TableStatus.Empty : TableStatus.Disabled;
                _integrationContext.LogService.AddTableLog(LogLevel.Error,
                    $"Błąd podczas {(isNotDisabled ? "wyłączania" : "włączania")} tabeli {table.Name}. Szczegóły: {saveResult.Error}",
                    table, showMessageBox: true);
                return;
            }

            // Refresh only this table's UI
            itemVM.Refresh();

            // Additionally update dependent or prerequisite tables if needed
            if (isNotDisabled)
            {
                // Cascading happens only after this table's own save succeeded.
                ChangeTablesStatus(dependentTables, TableStatus.Disabled);
            }
            else
            {
                ChangeTablesStatus(prerequisiteTables, TableStatus.Empty);
            }
        }
        private string BuildActiveMessage(bool isNotDisabled, TableData table, List<TableData> dependentTables, List<TableData> prerequisiteTables)
        {
            // The question names the table and, when the change cascades, lists the affected
            // tables separated by commas.
            string tableName = TableDataHelper.FormatName(table);
            if (isNotDisabled)
            {
                if (dependentTables.Count > 0)
                {
                    return $"Czy na pewno chcesz wyłączyć tabelę {tableName}?\n" +
                           $"Wyłączenie tej tabeli spowoduje również wyłączenie powiązanych tabel:\n" +
                           string.Join(", ", dependentTables.Select(TableDataHelper.FormatName));
                }
                else
                {
                    return $"Czy na pewno chcesz wyłączyć tabelę {tableName}?";
                }
            }
            else
            {
                if (prerequisiteTables.Count > 0)
                {
                    return $"Czy na pewno chcesz włączyć tabelę {tableName}?\n" +
                           $"Włączenie tej tabeli spowoduje również włączenie wymaganych tabel:\n" +
                           string.Join(", ", prerequisiteTables.Select(TableDataHelper.FormatName));
                }
                else
                {
                    return $"Czy na pewno chcesz włączyć tabelę {tableName}?";
                }
            }
        }
        private void ChangeTablesStatus(List<TableData> tables, TableStatus targetStatus)
        {
            foreach (var table in tables)
            {
                // The new status is kept in memory even when the save fails; the error is shown
                // and the loop continues with the next table.
                table.TableStatus = targetStatus;
                var saveResult = _saveService.SaveTable(table);
                if (saveResult.IsFailure)
                {
                    _integrationContext.LogService.AddTableLog(LogLevel.Error, saveResult.Error, table, showMessageBox:true);
                }

                // The display item is found by reference to the same TableData object, so only an
                // item built from this object is refreshed.
                var tableVM = TableItems.FirstOrDefault(vm => vm.Table == table);
                if (tableVM != null)
                {
                    tableVM.Refresh();
                }
            }
        }
        private void ExecutePreview(object parameter)
        {
            if (parameter is not TableDisplayItemViewModel itemVM) return;

            var table = itemVM.Table;

            // Rows are read from sqlite for the preview only; a failed load is shown to the user
            // and no window opens.
            var loadResult = _tableDataService.LoadTableRows(table);
            if (loadResult.IsFailure)
            {
                _integrationContext.LogService.AddTableLog(LogLevel.Error,
                    $"Błąd podczas podglądu danych tabeli \"{TableDataHelper.FormatName(table)}\".\n\nSzczegóły: {loadResult.Error}",
                    table, showMessageBox: true);
                return;
            }
            table.Rows = loadResult.Value;

            // The current step is handed to the preview model together with the sqlite and log
            // services.
            var viewModel = new TablePreviewViewModel(table, _integrationContext.SqliteService, _integrationContext.LogService, _currentStep);
            var window = new TablePreviewWindow(viewModel);

            // Without a running Application the window opens with no owner.
            if (Application.Current != null)
                window.Owner = Application.Current.MainWindow;

            // Closing the window drops the loaded rows; ShowDialog blocks until then.
            window.Closed += (_, __) => table.Rows.Clear();
            window.ShowDialog();
        }
    }
}
