/*
 * Keeps one row per table of a CSV or DBF file import, for the plugin given to SetPlugin, which
 * must run before anything that reads the plugin. SetPlugin fills the rows through LoadFiles. The
 * user then ticks rows, sets the folder and separator, and may add numbered files to multi-file
 * rows. Validate checks the folder, the CSV separator and the files of ticked rows, and
 * ValidateAndGetConfig builds a connection config only when that passes. ExecuteIsToImport spreads
 * a tick change to dependent or prerequisite tables after asking the user.
 */
using CSharpFunctionalExtensions;
using Shared.Connections;
using Shared.Connections.Csv;
using Shared.DataStructures;
using Shared.Enums;
using Shared.Helpers;
using Shared.Services.Logging;
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using SyvaNix.Helpers;
using SyvaNix.Services;
using SyvaNix.ViewModels.Base;
using SyvaNix.ViewModels.WizardSteps.Models;

namespace SyvaNix.ViewModels.WizardSteps
{
    public class FileConfigViewModel : ViewModelBase
    {
        #region Private
        private ILogService _logService;
        /// <summary>
        /// Table metadata matched to rows by name, case-insensitively, to read saved statuses and
        /// to look up dependencies.
        /// </summary>
        private List<TableData> _tables;
        private TableDataService _tableDataService;
        private ObservableCollection<FileConfigItemViewModel> _files;
        private string _baseFolder;
        private string _separatorText;
        private bool _isBusy;
        /// <summary>
        /// Null until SetPlugin runs; the computed labels, LoadFiles, Validate and GetConfig all
        /// read it.
        /// </summary>
        private IFilePlugin _filePlugin;
        
        #endregion

        #region Commands

        public ICommand TestFileCommand { get; }
        public ICommand AddFileCommand { get; }
        public ICommand RemoveFileCommand { get; }
        #endregion

        #region Constructor
        public FileConfigViewModel(ILogService logService, List<TableData> tables, TableDataService tableDataService)
        {
            _logService = logService;
            _tables = tables;
            _tableDataService = tableDataService;
            _files = new ObservableCollection<FileConfigItemViewModel>();
            _baseFolder = string.Empty;
            _separatorText = ";";

            // The IsBusy guard and the finally block keep the command disabled while validation
            // runs and re-enable it even if validation throws.
            TestFileCommand = new RelayCommand(_ =>
            {
                if (IsBusy) return;
                IsBusy = true;

                try
                {
                    if (Validate(showMessageBox: true))
                    {
                        _logService.AddImportLog(LogLevel.Info, $"Konfiguracja {FileTypeLabel} jest poprawna", showMessageBox: true);
                    }
                }
                finally
                {
                    IsBusy = false;
                }
            }, _ => !IsBusy);
            
            // Both multi-file commands are enabled only when the parameter is a row marked
            // IsMultiFile.
            AddFileCommand = new RelayCommand(param =>
            {
                if (param is FileConfigItemViewModel item)
                    AddMultiFile(item);
            }, param => param is FileConfigItemViewModel item && item.IsMultiFile);

            RemoveFileCommand = new RelayCommand(param =>
            {
                if (param is FileConfigItemViewModel item)
                    RemoveMultiFile(item);
            }, param => param is FileConfigItemViewModel item && item.IsMultiFile);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Rebuilds the rows for the new plugin, then notifies the three computed properties, which
        /// have no backing fields and would otherwise keep showing the previous plugin's values.
        /// </summary>
        public void SetPlugin(IFilePlugin csvPlugin)
        {
            _filePlugin = csvPlugin;
            LoadFiles();
            OnPropertyChanged(nameof(IsCsv));
            OnPropertyChanged(nameof(FileTypeLabel));
            OnPropertyChanged(nameof(FolderLabel));
        }

        /// <summary>
        /// On resume the rows come back ticked as the user left them: a table saved Disabled was
        /// un-ticked.
        /// </summary>
        public void ApplyTableStatuses()
        {
            // A row whose table is missing from _tables gets a null status, which differs from
            // Disabled, so it stays ticked; only a table found Disabled unticks its row.
            foreach (var file in Files)
                file.IsToImport = _tables.FirstOrDefault(t => string.Equals(t.Name, file.TableName, StringComparison.OrdinalIgnoreCase))?.TableStatus != TableStatus.Disabled;
        }
        #endregion

        #region Properties
        public ObservableCollection<FileConfigItemViewModel> Files
        {
            get { return _files; }
            set { SetProperty(ref _files, value); }
        }
        public string BaseFolder
        {
            get => _baseFolder;
            set => SetProperty(ref _baseFolder, value);
        }

        public string SeparatorText
        {
            get => _separatorText;
            set => SetProperty(ref _separatorText, value);
        }
        
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // SetProperty returns true only on a real change; the test command then re-queries
                // its can-execute predicate, which reads IsBusy.
                if (SetProperty(ref _isBusy, value))
                {
                    ((RelayCommand)TestFileCommand).RaiseCanExecuteChanged();
                }
            }
        }

        public bool IsCsv => _filePlugin.ConnectionType == ConnectionType.FileCsv;
        public string FileTypeLabel => _filePlugin.ConnectionType == ConnectionType.FileCsv ? "CSV" : "DBF";
        public string FolderLabel => _filePlugin.ConnectionType == ConnectionType.FileCsv ? "Folder z plikami CSV:" : "Folder z plikami DBF:";
        #endregion

        #region Validate
        /// <summary>
        /// Returns null on failure; the failing check has already shown its warning in a message
        /// box.
        /// </summary>
        public BaseFileConnectionConfig? ValidateAndGetConfig()
        {
            if (Validate(showMessageBox: true))
                return GetConfig();
            return null;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so one warning is logged per
        /// call. Unticked rows are not checked, so their files may be absent.
        /// </summary>
        public bool Validate(bool showMessageBox)
        {
            if (string.IsNullOrWhiteSpace(BaseFolder) || !Directory.Exists(BaseFolder))
            {
                _logService.AddImportLog(LogLevel.Warning, $"Wskaż istniejący folder z plikami {FileTypeLabel}", showMessageBox: showMessageBox);
                return false;
            }

            if (_filePlugin.ConnectionType == ConnectionType.FileCsv && !ValidateSeparator(showMessageBox))
                return false;

            foreach (FileConfigItemViewModel item in Files)
            {
                if (item.IsToImport)
                {
                    // Each comma-separated name of a multi-file row must exist in BaseFolder; for
                    // example, "X.dbf, X_02.dbf" needs both X.dbf and X_02.dbf.
                    foreach (string fileName in GetFileNames(item))
                    {
                        string filePath = Path.Combine(BaseFolder, fileName);
                        if (!File.Exists(filePath))
                        {
                            _logService.AddImportLog(LogLevel.Warning, $"Plik {FileTypeLabel} dla tabeli {item.TableName} nie istnieje: {filePath}", showMessageBox: showMessageBox);
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        private bool ValidateSeparator(bool showMessageBox)
        {
            // IsNullOrEmpty runs first, so Length is never read on null; text of two or more
            // characters, such as ";;", is rejected.
            if (string.IsNullOrEmpty(SeparatorText) || SeparatorText.Length != 1)
            {
                _logService.AddImportLog(LogLevel.Warning, "Separator musi być pojedynczym znakiem", showMessageBox: showMessageBox);
                return false;
            }
            return true;
        }
        #endregion

        #region CreateCSV
        /// <summary>
        /// Writes sample CSVs with the plugin's columns into folderPath, one for each file name of
        /// each selected row. Under a DBF plugin only the FIRMA row is used, the one that LoadFiles
        /// names .csv there. A failure is logged with a message box, and the loop continues with
        /// the next file.
        /// </summary>
        public void CreateCSVFiles(string folderPath)
        {
            if (!ValidateSeparator(showMessageBox: true)) return;
            char separator = SeparatorText[0];
            var csvFiles = GetFilteredFiles(_filePlugin.ConnectionType);

            foreach (var fileItem in csvFiles)
            {
                var columns = _filePlugin.GetColumns(fileItem.TableName);

                foreach (var fileName in GetFileNames(fileItem))
                {
                    string fullPath = Path.Combine(folderPath, fileName);
                    try
                    {
                        // ARTYKUL_BLOB also gets a Zdjęcia subfolder. CreateDirectory does nothing
                        // if the folder exists, and if it throws, the sample file for this name is
                        // skipped.
                        if (fileItem.TableName.Equals("ARTYKUL_BLOB", StringComparison.OrdinalIgnoreCase))
                        {
                            Directory.CreateDirectory(Path.Combine(folderPath, "Zdjęcia"));
                        }

                        CsvConnectionService.CreateSampleCsv(fullPath, columns, separator);
                        _logService.AddImportLog(LogLevel.Info, $"Utworzono przykładowy plik CSV: {fullPath}" +
                            (fileItem.TableName.Equals("ARTYKUL_BLOB", StringComparison.OrdinalIgnoreCase)
                                ? $"\nUtworzono folder na zdjęcia: {Path.Combine(folderPath, "Zdjęcia")}"
                                : string.Empty),
                            showMessageBox: false);
                    }
                    catch (Exception ex)
                    {
                        _logService.AddImportLog(LogLevel.Error, $"Nie udało się utworzyć przykładowego pliku CSV dla tabeli {fileItem.TableName}: {ex.Message}", showMessageBox: true);
                    }
                }
            }
        }

        /// <summary>
        /// For DBF, keeps the rows whose table matches tableName (FIRMA by default),
        /// case-insensitively. For any other type it keeps every row, returned as a new list.
        /// </summary>
        private List<FileConfigItemViewModel> GetFilteredFiles(ConnectionType connectionType, string tableName = "FIRMA")
        {
            if (connectionType == ConnectionType.FileDbf)
            {
                return [.. _files.Where(f => string.Equals(f.TableName, tableName, StringComparison.OrdinalIgnoreCase))];
            }
            return [.. _files];
        }
        #endregion

        #region GetConfig
        private BaseFileConnectionConfig GetConfig()
        {
            // Keys are case-insensitive, so rows whose table names differ only by case share one
            // entry and the later row wins. A multi-file row's comma-separated list is stored
            // unchanged.
            var tableFiles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Every row is stored, ticked or not, so a table switched on at the load step finds its
            // file. A resumed run un-ticks the rows of the tables saved Disabled (ApplyTableStatuses).
            foreach (var csvFile in Files)
            {
                tableFiles[csvFile.TableName] = csvFile.FileName;
            }

            // Both branches use the first character of SeparatorText; for CSV, Validate has
            // checked its length before ValidateAndGetConfig calls this.
            if (_filePlugin.ConnectionType == ConnectionType.FileCsv)
            {
                return new CsvConnectionConfig
                {
                    BaseFolder = BaseFolder,
                    TableFiles = tableFiles,
                    Separator = SeparatorText[0]
                };
            }
            else
            {
                return new Shared.Connections.Dbf.DbfConnectionConfig()
                {
                    BaseFolder = BaseFolder,
                    TableFiles = tableFiles,
                    Separator = SeparatorText[0]
                };                
            }
        }
        #endregion

        #region LoadFiles
        /// <summary>
        /// Replaces every row, so earlier ticks and added file names are lost; ApplyTableStatuses
        /// can restore the ticks afterwards.
        /// </summary>
        public void LoadFiles()
        {
            Files.Clear();
            var definitions = _filePlugin.GetDefinitions();
            foreach (var fileTableDefinition in definitions)
            {
                var tableName = fileTableDefinition.Name;
                var fileName = tableName;
                bool isMultiFile = false;
                // FIRMA under a DBF plugin takes .csv, and every other row takes the lowered type
                // label. For example, a DBF definition with NameFile KONTR gives KONTR.dbf, and a
                // CSV table ARTYKUL gives ARTYKUL.csv.
                string dataType = (_filePlugin.ConnectionType == ConnectionType.FileDbf && string.Equals(tableName, "FIRMA", StringComparison.OrdinalIgnoreCase))
                    ? ".csv"
                    : $".{FileTypeLabel.ToLower()}";
                // Only DBF definitions may change the base name or set the multi-file flag, so CSV
                // rows use the table name and are never multi-file.
                if (!IsCsv)
                {
                    if (fileTableDefinition is IDbfTableDefinition dbfTableDefinition)
                    {
                        fileName = dbfTableDefinition.NameFile;
                        isMultiFile = dbfTableDefinition.IsMultiFile;
                    }
                }

                var fileViewModel = new FileConfigItemViewModel
                {
                    TableName = tableName,
                    FileName = fileName + dataType,
                    IsMultiFile = isMultiFile
                };
                Files.Add(fileViewModel);
            }
        }
        #endregion  
       
        /// <summary>
        /// Expects the row's IsToImport to hold the new state already, so isNotDisabled is true
        /// right after an untick. Unticking gathers dependent tables whose rows are still ticked,
        /// and ticking gathers prerequisite tables whose rows are still unticked, both sorted by
        /// Position. If any are found, the user must confirm, and declining flips the tick back;
        /// otherwise the change is only logged. Throws when the row's table is absent from _tables.
        /// </summary>
        public void ExecuteIsToImport(FileConfigItemViewModel item)
        {
            TableData table = _tables.FirstOrDefault(t => string.Equals(t.Name, item.TableName, StringComparison.OrdinalIgnoreCase)) ?? throw new InvalidOperationException("Nie znaleziono tabeli o nazwie: " + item.TableName);
            bool isNotDisabled = !item.IsToImport;

            List<TableData> dependentTables = new List<TableData>(), prerequisiteTables = new List<TableData>();
            if (isNotDisabled)
            {
                // Only dependents that have a row and are still ticked are kept, so tables already
                // off are not named in the question.
                dependentTables = _tableDataService.GetDependentTables(_tables, table)
                    .Where(d => d != null && _files.Any(f => string.Equals(f.TableName, d.Name, StringComparison.OrdinalIgnoreCase) && f.IsToImport))
                    .OrderBy(d => d.Position)
                    .ToList();
            }
            else
            {
                prerequisiteTables = _tableDataService.GetPrerequisiteTables(_tables, table)
                    .Where(d => d != null && _files.Any(f => string.Equals(f.TableName, d.Name, StringComparison.OrdinalIgnoreCase) && !f.IsToImport))
                    .OrderBy(p => p.Position) 
                    .ToList();
            }

            string activeMessage = BuildActiveMessage(isNotDisabled, table, dependentTables, prerequisiteTables);

            if ((isNotDisabled && dependentTables.Count > 0) || (!isNotDisabled && prerequisiteTables.Count > 0))
            {
                string title = isNotDisabled
                    ? "Wyłączanie importu tabeli"
                    : "Włączanie importu tabeli";

                bool confirm = MessageHelper.ShowQuestion(activeMessage, title);

                // The question and the answer are logged without a message box, whichever way the
                // user chooses.
                _logService.AddImportLog(LogLevel.Info, $"Pytanie: {activeMessage} | Odpowiedź: {(confirm ? "TAK" : "NIE")}", showMessageBox: false);

                if (!confirm)
                {
                    item.IsToImport = !item.IsToImport; 
                    return;
                }
            }
            else
            {
                _logService.AddImportLog(LogLevel.Info, activeMessage, showMessageBox: false);
            }

            // Reached after confirmation or with an empty list. Unticking switches the dependents
            // off, and ticking switches the prerequisites on.
            if (isNotDisabled)
            {
                ChangeTablesStatus(dependentTables, false);
            }
            else
            {
                ChangeTablesStatus(prerequisiteTables, true);
            }
        }

        /// <summary>
        /// Returns a question listing the affected tables, comma-joined, when the list for this
        /// direction is non-empty. Otherwise it returns a statement that the table was switched off
        /// or on.
        /// </summary>
        private string BuildActiveMessage(bool isNotDisabled, TableData table, List<TableData> dependentTables, List<TableData> prerequisiteTables)
        {
            string formattedName = TableDataHelper.FormatName(table);

            if (isNotDisabled)
            {
                if (dependentTables.Count > 0)
                {
                    return $"Czy na pewno chcesz wyłączyć import tabeli {formattedName}?\nWyłączenie importu tej tabeli spowoduje również wyłączenie importu powiązanych tabel:\n{string.Join(", ", dependentTables.Select(TableDataHelper.FormatName))}";
                }
                return $"Wyłączono import tabeli {formattedName}";
            }
            else
            {
                if (prerequisiteTables.Count > 0)
                {
                    return $"Czy na pewno chcesz włączyć import tabeli {formattedName}?\nWłączenie importu tej tabeli spowoduje również włączenie importu wymaganych tabel:\n{string.Join(", ", prerequisiteTables.Select(TableDataHelper.FormatName))}";
                }
                return $"Włączono import tabeli {formattedName}";
            }
        }

        /// <summary>
        /// Rows are matched by name case-insensitively; tables without a row are skipped.
        /// </summary>
        private void ChangeTablesStatus(List<TableData> tables, bool isToImport)
        {
            foreach (var table in tables)
            {
                var fileItem = Files.FirstOrDefault(f => string.Equals(f.TableName, table.Name, StringComparison.OrdinalIgnoreCase));
                if (fileItem != null)
                {
                    fileItem.IsToImport = isToImport;
                }
            }
        }

        /// <summary>
        /// "A.dbf, A_02.dbf" gives A.dbf and A_02.dbf; a single name gives a single element.
        /// </summary>
        private static IEnumerable<string> GetFileNames(FileConfigItemViewModel item)
        {
            return item.FileName.Split(',', StringSplitOptions.TrimEntries);
        }

        private void AddMultiFile(FileConfigItemViewModel item)
        {
            UpdateMultiFileCount(item, increment: true);
        }

        private void RemoveMultiFile(FileConfigItemViewModel item)
        {
            // Only the clicked row's count is checked; rows that share its base file name change
            // together with it.
            if (item.MultiFileCount <= 0) return;
            UpdateMultiFileCount(item, increment: false);
        }

        /// <summary>
        /// Every multi-file row with the same base file name, compared case-insensitively, gets the
        /// same count change and a rebuilt FileName, so their file lists stay identical.
        /// </summary>
        private void UpdateMultiFileCount(FileConfigItemViewModel item, bool increment)
        {
            string nameFile = GetFileName(item);
            foreach (var g in Files.Where(gi => gi.IsMultiFile && string.Equals(GetFileName(gi), nameFile, StringComparison.OrdinalIgnoreCase)))
            {
                g.MultiFileCount += increment ? 1 : -1;
                g.FileName = BuildFileName(g, nameFile);
            }
        }

        /// <summary>
        /// Returns the base name without extension: the table name for CSV, or NameFile for a DBF
        /// definition that implements IDbfTableDefinition.
        /// </summary>
        private string GetFileName(FileConfigItemViewModel item)
        {
            var definition = _filePlugin.GetDefinitions().FirstOrDefault(d => string.Equals(d.Name, item.TableName, StringComparison.OrdinalIgnoreCase));
            string fileName = item.TableName;
            if (!IsCsv)
            {
                if (definition is IDbfTableDefinition dbfTableDefinition)
                {
                    fileName = dbfTableDefinition.NameFile;
                }
            }
            return fileName;
        }

        /// <summary>
        /// Uses the same extension rule as LoadFiles and appends MultiFileCount numbered files
        /// after the main one. With base X, a DBF plugin and a count of 2, the loop runs i = 2 and
        /// 3 and gives "X.dbf, X_02.dbf, X_03.dbf"; a count of 0 gives "X.dbf".
        /// </summary>
        private string BuildFileName(FileConfigItemViewModel item, string nameFile)
        {
            string dataType = (_filePlugin.ConnectionType == ConnectionType.FileDbf && string.Equals(item.TableName, "FIRMA", StringComparison.OrdinalIgnoreCase))
                    ? ".csv"
                    : $".{FileTypeLabel.ToLower()}";
            string mainFile = nameFile + dataType;

            if (item.MultiFileCount == 0)
                return mainFile;

            var parts = new List<string> { mainFile };
            for (int i = 2; i <= item.MultiFileCount + 1; i++)
                parts.Add($"{nameFile}_{i:D2}{dataType}");

            return string.Join(", ", parts);
        }
    }
}
