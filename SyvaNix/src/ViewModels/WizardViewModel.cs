/*
 * Runs a step-by-step data migration wizard: it holds the current step, shows a view for it, and
 * when Next is pressed it runs that step's work before moving on. The work covers plugin choice,
 * source and target connection checks, required parameters, import, verification, export and
 * cleanup. Each step view model is created once and kept for the wizard's life. Their busy and
 * progress values are copied into this class through PropertyChanged handlers, so the window binds
 * only here. Every step change is saved through the SQLite service. LoadStepState restores a saved
 * run and, if a restored connection fails, uses a stack of steps to send the user through the
 * failing configuration steps first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CSharpFunctionalExtensions;
using SyvaNix.Context;
using SyvaNix.Enums;
using SyvaNix.Helpers;
using SyvaNix.ViewModels.Base;
using SyvaNix.ViewModels.WizardSteps;
using SyvaNix.Services;
using SyvaNix.Views.WizardSteps;
using SyvaNix.Properties;
using Shared.Connections;
using Shared.DataStructures;
using Shared.Enums;
using Shared.Helpers;
using Shared.Parameters;
using Shared.PluginCore;
using SyvaNix.ViewModels.Parameters;
using Shared.Services.Logging;
using Shared.Connections.MsSql;
using Shared.Connections.Csv;

namespace SyvaNix.ViewModels;

/// <summary>
/// Owns the IntegrationContext shared with the step view models: the plugin, connection configs,
/// tables list, log service and SQLite service.
/// </summary>
public class WizardViewModel : ViewModelBase
{
    private readonly IntegrationContext _integrationContext;
    /// <summary>
    /// Starts at the enum's default value, the zero value that ExecuteBack and CanExecuteBack treat
    /// as the first step; the constructor does not go through the setter, so nothing is saved at
    /// start-up.
    /// </summary>
    private WizardStep _currentStep;
    /// <summary>
    /// A new view object is built on every step change, while the DataContext view models stay the
    /// same, so user input survives going Back and Next.
    /// </summary>
    private object _currentView;
    /// <summary>
    /// While true, Next and Back are disabled; it is set by ExecuteNext and also copied from the
    /// source, target and processing view models.
    /// </summary>
    private bool _isBusy;
    /// <summary>
    /// The table and row progress fields mirror _processingVm, except _showTableProgress, which
    /// this class sets around import and cleanup.
    /// </summary>
    private bool _showTableProgress;
    private int _tableProgressCurrent;
    private int _tableProgressTotal;
    private bool _showExportSpinner;
    private string _exportSpinnerText;
    private int _rowProgressPercent;
    private int _rowProgressCurrent;
    private int _rowProgressTotal;

    /// <summary>
    /// Created once in InitializeViewModels; the views built in UpdateCurrentView only bind to
    /// them.
    /// </summary>
    private WizardWelcomeViewModel _welcomeVm;
    private PluginSelectionViewModel _pluginSelectionVm;
    /// <summary>
    /// The source and target MsSql view models share one class; the boolean passed at creation is
    /// true for the source and false for the target.
    /// </summary>
    private MsSqlConfigViewModel _sourceMsSqlConfigVm;
    private FileConfigViewModel _sourceFileConfigVm;
    private MsSqlConfigViewModel _targetConfigVm;
    private ParametersViewModel _parametersVm;
    private ProcessingViewModel _processingVm;
    /// <summary>
    /// One TableDataService is shared by the file configuration and processing view models, so both
    /// work on the same table data.
    /// </summary>
    private TableDataService _tableDataService;

    /// <summary>
    /// Feeds the step indicator; the IsActive and IsCompleted flags of each entry are recomputed by
    /// UpdateStepsStatus on every step change.
    /// </summary>
    public ObservableCollection<WizardSteps.Models.WizardStepModel> Steps { get; set; }
    public LogsViewModel LogsViewModel { get; private set; }
    /// <summary>
    /// Becomes the close-program label when the Finish view is built.
    /// </summary>
    private string _nextButtonLabel = "Dalej";
    /// <summary>
    /// Used only after restoring a saved run. The saved step sits at the bottom and any
    /// configuration steps whose restored connection failed sit above it. Each Next pops one entry
    /// instead of advancing by one.
    /// </summary>
    private Stack<WizardStep> _stepsAfterLoadSavedError = new();
    private string _progressCaption = string.Empty;
    private string _currentTableName = string.Empty;

    /// <summary>
    /// The order matters. _tableDataService must exist before InitializeViewModels passes it on.
    /// The commands are created after the view models because the IsBusy setter casts them.
    /// UpdateCurrentView comes last, to build the view for the starting step.
    /// </summary>
    public WizardViewModel(IntegrationContext integrationContext)
    {
        _integrationContext = integrationContext;
        _tableDataService = new TableDataService(_integrationContext);

        // The export target is always MsSql here, and the export side gets the same SQLite service
        // as the import side.
        _integrationContext.ExportContext.ExportType = ExportType.MsSql;
        _integrationContext.ExportContext.SqliteService = _integrationContext.SqliteService;
        LogsViewModel = new LogsViewModel(_integrationContext.LogService);

        InitializeViewModels();
        InitializeSteps();

        NextCommand = new RelayCommand(ExecuteNext, CanExecuteNext);
        BackCommand = new RelayCommand(ExecuteBack, CanExecuteBack);
        CloseCommand = new RelayCommand(ExecuteClose);

        UpdateCurrentView();
    }

    /// <summary>
    /// Creates the step view models and wires their PropertyChanged events so this class mirrors
    /// their busy and progress state.
    /// </summary>
    private void InitializeViewModels()
    {
        _welcomeVm = new WizardWelcomeViewModel();
        _pluginSelectionVm = new PluginSelectionViewModel();
        _sourceMsSqlConfigVm = new MsSqlConfigViewModel(_integrationContext.LogService, true);
        _sourceFileConfigVm = new FileConfigViewModel(_integrationContext.LogService, _integrationContext.Tables, _tableDataService);
        _targetConfigVm = new MsSqlConfigViewModel(_integrationContext.LogService, false);
        _parametersVm = new ParametersViewModel(_integrationContext);
        _processingVm = new ProcessingViewModel(_integrationContext, _tableDataService);

        // Whichever of the source, target or processing view models last changed IsBusy sets this
        // class's IsBusy, and with it whether Next and Back can run.
        _sourceMsSqlConfigVm.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(MsSqlConfigViewModel.IsBusy))
            {
                IsBusy = _sourceMsSqlConfigVm.IsBusy;
            }
        };
        _targetConfigVm.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(MsSqlConfigViewModel.IsBusy))
            {
                IsBusy = _targetConfigVm.IsBusy;
            }
        };
        // Forwards processing progress by property name; names not listed are ignored.
        // ShowTableProgress and ExportSpinnerText are not forwarded because this class sets them
        // itself.
        _processingVm.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(ProcessingViewModel.IsBusy))
            {
                IsBusy = _processingVm.IsBusy;
            }
            else if (e.PropertyName == nameof(ProcessingViewModel.ProgressCaption))
            {
                ProgressCaption = _processingVm.ProgressCaption;
            }
            else if (e.PropertyName == nameof(ProcessingViewModel.CurrentTableName))
            {
                CurrentTableName = _processingVm.CurrentTableName;
            }
            else if (e.PropertyName == nameof(ProcessingViewModel.TableProgressCurrent))
            {
                TableProgressCurrent = _processingVm.TableProgressCurrent;
            }
            else if (e.PropertyName == nameof(ProcessingViewModel.TableProgressTotal))
            {
                TableProgressTotal = _processingVm.TableProgressTotal;
            }
            else if (e.PropertyName == nameof(ProcessingViewModel.ShowExportSpinner))
            {
                ShowExportSpinner = _processingVm.ShowExportSpinner;
            }
            else if (e.PropertyName == nameof(ProcessingViewModel.RowProgressPercent))
            {
                RowProgressPercent = _processingVm.RowProgressPercent;
            }
            else if (e.PropertyName == nameof(ProcessingViewModel.RowProgressCurrent))
            {
                RowProgressCurrent = _processingVm.RowProgressCurrent;
            }
            else if (e.PropertyName == nameof(ProcessingViewModel.RowProgressTotal))
            {
                RowProgressTotal = _processingVm.RowProgressTotal;
            }
        };

        // Handlers fire only on later changes, so the current values are copied once here to start
        // the bindings in sync.
        CurrentTableName = _processingVm.CurrentTableName;
        TableProgressCurrent = _processingVm.TableProgressCurrent;
        TableProgressTotal = _processingVm.TableProgressTotal;
        ShowExportSpinner = _processingVm.ShowExportSpinner;
        RowProgressPercent = _processingVm.RowProgressPercent;
        RowProgressCurrent = _processingVm.RowProgressCurrent;
        RowProgressTotal = _processingVm.RowProgressTotal;
    }

    /// <summary>
    /// Setting a new step rebuilds the view, syncs _processingVm, refreshes the step indicator,
    /// re-evaluates both commands and saves the step for a later resume.
    /// </summary>
    public WizardStep CurrentStep
    {
        get => _currentStep;
        set
        {
            // SetProperty returns false when the value is unchanged, so assigning the same step
            // rebuilds nothing and saves nothing.
            if (SetProperty(ref _currentStep, value))
            {
                // This call can re-enter the setter. When the Parameters step fails to load its
                // parameters, FinishCriticalError sets CurrentStep to Finish inside this call. The
                // outer setter then finishes with _currentStep already Finish, so Finish is the
                // step saved.
                UpdateCurrentView();
                // _processingVm gets the wizard's step after the view is built for it.
                _processingVm.CurrentStep = _currentStep;
                UpdateStepsStatus();
                ((RelayCommand)NextCommand).RaiseCanExecuteChanged();
                ((RelayCommand)BackCommand).RaiseCanExecuteChanged();

                // A failed save is only logged as a warning; the step change stays in effect.
                Result result = _integrationContext.SqliteService.SaveStep(CurrentStep);
                if (result.IsFailure)
                {
                    _integrationContext.LogService.AddImportLog(LogLevel.Warning, result.Error, true);
                }
            }
        }
    }

    public object CurrentView
    {
        get => _currentView;
        set => SetProperty(ref _currentView, value);
    }

    /// <summary>
    /// Raising CanExecuteChanged must happen on the UI thread. The setter can be reached from the
    /// step view models' PropertyChanged handlers, so a call from another thread is sent to the
    /// dispatcher with a blocking Invoke.
    /// </summary>
    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            if (SetProperty(ref _isBusy, value))
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    ((RelayCommand)NextCommand).RaiseCanExecuteChanged();
                    ((RelayCommand)BackCommand).RaiseCanExecuteChanged();
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(
                        () =>
                    {
                            ((RelayCommand)NextCommand).RaiseCanExecuteChanged();
                            ((RelayCommand)BackCommand).RaiseCanExecuteChanged();
                        });
                }
            }
        }
    }

    public string NextButtonLabel
    {
        get => _nextButtonLabel;
        set => SetProperty(ref _nextButtonLabel, value);
    }

    /// <summary>
    /// The progress properties below have private setters and are written by the _processingVm
    /// handler or by ExecuteNext.
    /// </summary>
    public string ProgressCaption
    {
        get => _progressCaption;
        private set => SetProperty(ref _progressCaption, value);
    }

    public bool ShowTableProgress
    {
        get => _showTableProgress;
        private set => SetProperty(ref _showTableProgress, value);
    }

    public string CurrentTableName
    {
        get => _currentTableName;
        private set => SetProperty(ref _currentTableName, value);
    }

    public int TableProgressCurrent
    {
        get => _tableProgressCurrent;
        private set => SetProperty(ref _tableProgressCurrent, value);
    }

    public int TableProgressTotal
    {
        get => _tableProgressTotal;
        private set => SetProperty(ref _tableProgressTotal, value);
    }

    public bool ShowExportSpinner
    {
        get => _showExportSpinner;
        private set => SetProperty(ref _showExportSpinner, value);
    }

    public string ExportSpinnerText
    {
        get => _exportSpinnerText;
        private set => SetProperty(ref _exportSpinnerText, value);
    }

    public int RowProgressPercent
    {
        get => _rowProgressPercent;
        private set => SetProperty(ref _rowProgressPercent, value);
    }

    public int RowProgressCurrent
    {
        get => _rowProgressCurrent;
        private set => SetProperty(ref _rowProgressCurrent, value);
    }

    public int RowProgressTotal
    {
        get => _rowProgressTotal;
        private set => SetProperty(ref _rowProgressTotal, value);
    }

    public ICommand NextCommand { get; }
    public ICommand BackCommand { get; }
    public ICommand CloseCommand { get; }

    /// <summary>
    /// A plain field, not a bindable property. It is always changed just before a CurrentStep
    /// change, so the setter's RaiseCanExecuteChanged makes Back pick up the new value.
    /// </summary>
    private bool _isNextEnabled = true;
    private bool _isBackEnabled = true;

    /// <summary>
    /// Set after the Parameters step from the result of _processingVm.LoadTables().
    /// </summary>
    public bool IsNextEnabled
    {
        get => _isNextEnabled;
        set => SetProperty(ref _isNextEnabled, value);
    }

    /// <summary>
    /// Titles come from resources. The SourceConfig title is swapped later by
    /// UpdateSourceConfigStepName once the plugin type is known.
    /// </summary>
    private void InitializeSteps()
    {
        Steps =
        [
            new() {
                Step = WizardStep.Welcome,
                Name = Resources.WizardStep_Welcome,
            },
            new() {
                Step = WizardStep.PluginSelection,
                Name = Resources.WizardStep_PluginSelection
            },
            new() {
                Step = WizardStep.SourceConfig,
                Name = Resources.WizardStep_SourceConfig
            },
            new() {
                Step = WizardStep.TargetConfig,
                Name = Resources.WizardStep_TargetConfig
            },
            new() {
                Step = WizardStep.Parameters,
                Name = Resources.WizardStep_Parameters
            },
            new() {
                Step = WizardStep.DataLoad,
                Name = Resources.WizardStep_DataLoad
            },
            new() {
                Step = WizardStep.DataVerification,
                Name = Resources.WizardStep_DataVerification
            },
            new() {
                Step = WizardStep.DataMigration,
                Name = Resources.WizardStep_DataMigration
            },
            new() {
                Step = WizardStep.Finish,
                Name = Resources.WizardStep_Finish
            }
        ];
        UpdateStepsStatus();
    }

    /// <summary>
    /// Compares enum values, not list positions. For example, with CurrentStep at TargetConfig,
    /// Welcome, PluginSelection and SourceConfig are completed, TargetConfig is active, and the
    /// later steps are neither.
    /// </summary>
    private void UpdateStepsStatus()
    {
        foreach (var step in Steps)
        {
            step.IsActive = step.Step == CurrentStep;
            step.IsCompleted = (int)step.Step < (int)CurrentStep;
        }
    }

    /// <summary>
    /// The SourceConfig title shows the MsSql wording for MsSql plugins and the file wording for
    /// any other connection type. The step must be in Steps, since the result of FirstOrDefault is
    /// used without a null check.
    /// </summary>
    private void UpdateSourceConfigStepName()
    {
        var sourceConfigStep = Steps.FirstOrDefault(s => s.Step == WizardStep.SourceConfig);
        if (_integrationContext.ImportContext.Plugin.ConnectionType == ConnectionType.MsSql)
        {
            sourceConfigStep.Name = Resources.WizardStep_SourceConfig;
        }
        else
        {
            sourceConfigStep.Name = Resources.WizardStep_SourceConfig_File;
        }
    }

    /// <summary>
    /// Picks the view and DataContext for CurrentStep; Finish also changes the Next button label.
    /// </summary>
    private void UpdateCurrentView()
    {
        switch (CurrentStep)
        {
            case WizardStep.Welcome:
                CurrentView = new WizardWelcomeView { DataContext = _welcomeVm };
                break;
            case WizardStep.PluginSelection:
                CurrentView = new PluginSelectionView { DataContext = _pluginSelectionVm };
                break;
            case WizardStep.SourceConfig:
                {
                    if (_integrationContext.ImportContext.Plugin.ConnectionType == ConnectionType.MsSql)
                    {
                        CurrentView = new MsSqlConfigView { DataContext = _sourceMsSqlConfigVm };
                    }
                    else
                    {
                        // A non-MsSql plugin is cast to IFilePlugin, given the shared tables list
                        // and passed to the file view model each time this step is entered.
                        IFilePlugin plugin = _integrationContext.ImportContext.Plugin as IFilePlugin;
                        plugin.SetTables(_integrationContext.Tables);
                        _sourceFileConfigVm.SetPlugin(plugin);
                        CurrentView = new FileConfigView { DataContext = _sourceFileConfigVm };
                    }
                    break;
                }
            case WizardStep.TargetConfig:
                CurrentView = new MsSqlConfigView { DataContext = _targetConfigVm };
                break;
            case WizardStep.Parameters:
                // A failure jumps to Finish via FinishCriticalError, which shows the Finish view, so
                // the parameters view is not assigned then.
                Result result = _parametersVm.LoadParameters(null);
                if (result.IsFailure)
                    FinishCriticalError($"Ładowanie parametrów zakończyło się błędem. Prawdodpobnie wybrano złą bazę.");
                else
                    CurrentView = new ParametersView { DataContext = _parametersVm };
                break;
            // DataLoad, DataVerification, DataMigration and Finish all share one ProcessingView
            // type and the single _processingVm.
            case WizardStep.DataLoad:
                CurrentView = new ProcessingView { DataContext = _processingVm };
                break;
            case WizardStep.DataVerification:
                CurrentView = new ProcessingView { DataContext = _processingVm };
                break;
            case WizardStep.DataMigration:
                CurrentView = new ProcessingView { DataContext = _processingVm };
                break;
            case WizardStep.Finish:
                CurrentView = new ProcessingView { DataContext = _processingVm };
                NextButtonLabel = "Zamknij program";
                break;
        }
    }

    /// <summary>
    /// Next is blocked while any step work or connection check is running.
    /// </summary>
    private bool CanExecuteNext(object parameter)
    {
        return !IsBusy;
    }

    /// <summary>
    /// ExecuteNext sets IsBusy first so both buttons stay disabled across the awaits. In each case,
    /// a return with IsBusy cleared keeps the user on the step, and a break falls through to
    /// NextStep. Critical failures call FinishCriticalError, which jumps to Finish and clears busy,
    /// and then return so NextStep is skipped.
    /// </summary>
    private async void ExecuteNext(object parameter)
    {
        IsBusy = true;
        switch (CurrentStep)
        {
            case WizardStep.PluginSelection:
                // The previous plugin is kept to tell whether the user picked a different one.
                var previousPlugin = _integrationContext.ImportContext.Plugin;
                _integrationContext.ImportContext.Plugin = _pluginSelectionVm.SelectedPlugin;
                if (_integrationContext.ImportContext.Plugin != null)
                {
                    // The chosen plugin is initialised with the log service every time Next is
                    // pressed here, even if it is unchanged.
                    _integrationContext.ImportContext.Plugin.Initialize(_integrationContext.LogService);
                    _integrationContext.ImportContext.ConnectionType = _integrationContext.ImportContext.Plugin.ConnectionType;
                    _integrationContext.LogService.AddImportLog(LogLevel.Info, $"Wybrano wtyczkę: {_integrationContext.ImportContext.Plugin.Name}");
                    // Only a changed plugin is saved. Parameters are reset only when a previous
                    // plugin existed, because the first choice has nothing to reset.
                    if (previousPlugin == null || previousPlugin != _integrationContext.ImportContext.Plugin)
                    {
                        _integrationContext.SqliteService.SavePlugin(_integrationContext.ImportContext.Plugin);
                        if (previousPlugin != null)
                        {
                            _parametersVm.ResetParameters();
                        }
                    }
                    UpdateSourceConfigStepName();
                }
                else
                {
                    // With no plugin selected the user stays on this step.
                    _integrationContext.LogService.AddImportLog(LogLevel.Info, "Wybierz wtyczkę", true);
                    IsBusy = false;
                    return;
                }
                break;
            case WizardStep.SourceConfig:
                if (_integrationContext.ImportContext.Plugin.ConnectionType == ConnectionType.MsSql)
                {
                    // A null result means validation failed or the save failed; the reason was
                    // already logged.
                    MsSqlConnectionConfig importConfig = await ValidateAndSaveMsSqlConfig(_sourceMsSqlConfigVm, true);
                    if (importConfig == null)
                    {
                        IsBusy = false;
                        return;
                    }
                    // Another server or database offers other parameter choices (Optima: another
                    // company), so the parameters are built again for it.
                    if (_integrationContext.ImportContext.ConnectionConfig is MsSqlConnectionConfig previousConfig
                        && (previousConfig.Server != importConfig.Server || previousConfig.Database != importConfig.Database))
                        _parametersVm.ResetParameters();
                    // This is assigned only after the comparison above, which needs the previous
                    // config.
                    _integrationContext.ImportContext.ConnectionConfig = importConfig;
                }
                else
                {
                    BaseFileConnectionConfig fileConfig = ValidateAndSaveFileConfig();
                    if (fileConfig == null)
                    {
                        IsBusy = false;
                        return;
                    }
                    _integrationContext.ImportContext.ConnectionConfig = fileConfig;
                    // The file list decides which tables take part. Unchecked files mark their
                    // table Disabled, so later steps can tell those tables apart
                    // from Empty ones, and a resumed run finds them saved. Files whose table name
                    // matches no known table are ignored.
                    UpdateTableDataStatusFromSourceFileConfig();
                }
                break;
            case WizardStep.TargetConfig:
                // The target config is validated and saved the same way as the source, with import
                // set to false.
                MsSqlConnectionConfig exportConfig = await ValidateAndSaveMsSqlConfig(_targetConfigVm, false);
                if (exportConfig == null)
                {
                    IsBusy = false;
                    return;
                }
                _integrationContext.ExportContext.MsSqlConnectionConfig = exportConfig;
                break;
            case WizardStep.Parameters:
                // Every required parameter must be filled before anything is saved.
                if (!ValidateRequiredParameters())
                {
                    IsBusy = false;
                    return;
                }
                // Parameters are saved first. Then the tables are checked and loaded for the
                // processing steps, and the result of LoadTables sets IsNextEnabled.
                _parametersVm.SaveParameters();
                _processingVm.CheckTables();
                IsNextEnabled = _processingVm.LoadTables();
                break;
            case WizardStep.DataLoad:
                // The table total is set before the import starts, so the progress bar already has
                // its total when the first table completes.
                TableProgressTotal = _processingVm.GetActiveTablesCount();
                ShowTableProgress = true;
                // The import runs on a worker thread so the UI stays responsive; progress arrives
                // through the _processingVm handler.
                Result importResult = await Task.Run(() => _processingVm.ExecuteImportStep());

                if (importResult.IsFailure)
                {
                    FinishCriticalError($"Import danych zakończył się błędem.");
                    return;
                }
                break;
            case WizardStep.DataVerification:
                // Verification returns an overall status and a text of details used in the dialog
                // and the log.
                var (verificationStatus, verificationDetails) = await Task.Run(() => _processingVm.ExecuteVerificationStep());

                // Here a "yes" answer means staying on verification to correct rows, and "no"
                // continues to migration; both choices are logged.
                if (verificationStatus == TableStatus.WithWarnings)
                {
                    bool proceed = MessageHelper.ShowQuestion($"Weryfikacja zwróciła następujące ostrzeżenia:\n{verificationDetails}\nCzy chcesz pozostać na obecnym kroku, aby poprawić zgłoszone wiersze?", "Ostrzeżenia z weryfikacji");
                    _integrationContext.LogService.AddImportLog(LogLevel.Info, proceed ? $"Użytkownik zdecydował się pozostać na weryfikacji i poprawić zgłoszone ostrzeżenia:\n{verificationDetails}" : $"Użytkownik zaakceptował przejście do migracji mimo ostrzeżeń:\n{verificationDetails}");
                    if (proceed)
                    {
                        IsBusy = false;
                        return;
                    }
                }
                else if (verificationStatus == TableStatus.Error)
                {
                    FinishCriticalError($"Weryfikacja danych zakończyła się błędem.");
                    return;
                }
                break;
            case WizardStep.DataMigration:
                // Export is awaited directly because ExecuteExportStep already returns a Task.
                ExportSpinnerText = "Trwa generowanie danych";
                TableStatus exportStatus = await _processingVm.ExecuteExportStep();

                // An export blocked by prerequisites with errors keeps the user on the migration
                // step and does not run cleanup.
                if (exportStatus == TableStatus.PrerequisitesWithErrors)
                {
                    IsBusy = false;
                    return;
                }
                else if (exportStatus == TableStatus.ExportedWithErrors || exportStatus == TableStatus.ExportedPartially)
                {
                    // With rows exported with errors or filtered out, the user must confirm
                    // explicitly before cleanup runs and the wizard moves on.
                    bool proceed = MessageHelper.ShowQuestion("Eksport zakończył się problemami związanymi z mapowaniem.\r\nZaleca się zweryfikować stan migracji i ponowny eksport.\r\nCzy mimo to chcesz przejść dalej?", "Problem z mapowaniem");
                    _integrationContext.LogService.AddImportLog(LogLevel.Info, proceed ? "Użytkownik zaakceptował przejście dalej mimo problemów z mapowaniem." : "Użytkownik pozostał na migracji po problemach z mapowaniem.");
                    if (!proceed)
                    {
                        IsBusy = false;
                        return;
                    }
                }
                else if (exportStatus == TableStatus.Error)
                {
                    FinishCriticalError($"Eksport danych zakończył się błędem.");
                    return;
                }

                // Cleanup runs only after an export that was accepted. A false result keeps the
                // user on migration with busy cleared.
                ShowTableProgress = false;
                ExportSpinnerText = "Trwa czyszczenie bazy danych";
                bool cleanupResult = await Task.Run(() => _processingVm.PostExportCleanup());

                if (!cleanupResult)
                {
                    IsBusy = false;
                    return;
                }

                break;
            // Shutdown is requested; NextStep below does not advance past Finish.
            case WizardStep.Finish:
                ExecuteClose(null);
                break;
        }

        // Busy is cleared before NextStep, so the new step's commands are evaluated as not busy.
        IsBusy = false;
        NextStep();
    }

    /// <summary>
    /// Each file item is matched to a table by name. A failed status save is logged as a warning
    /// and the loop goes on, so the in-memory status can differ from the saved one.
    /// </summary>
    private void UpdateTableDataStatusFromSourceFileConfig()
    {
        foreach (var fileItem in _sourceFileConfigVm.Files)
        {
            var table = _integrationContext.Tables.FirstOrDefault(t => t.Name == fileItem.TableName);
            if (table != null)
            {
                table.TableStatus = fileItem.IsToImport ? TableStatus.Empty : TableStatus.Disabled;
                Result saveResult = _integrationContext.SqliteService.SaveTableStatus(table.Name, table.TableStatus);
                if (saveResult.IsFailure)
                    _integrationContext.LogService.AddImportLog(LogLevel.Warning, saveResult.Error, true);
            }
        }
    }

    /// <summary>
    /// A pending restore stack takes priority: while it holds entries, Next pops the next step
    /// instead of advancing by one.
    /// </summary>
    private void NextStep()
    {
        bool onLoadSavedConnectionsError = LoadSavedConnectionError();

        // Finish is the last step; Next there never moves further.
        if (!onLoadSavedConnectionsError && CurrentStep != WizardStep.Finish)
        {
            _isBackEnabled = true;
            CurrentStep += 1;
        }
    }

    /// <summary>
    /// Logs a critical message shown to the user, jumps to Finish and clears busy. Callers return
    /// right after, so NextStep is not reached.
    /// </summary>
    private void FinishCriticalError(string message)
    {
        _integrationContext.LogService.AddImportLog(LogLevel.Critical, $"{message} Sprawdź logi, usuń przyczynę problemu i rozpocznij od nowa.", true);
        CurrentStep = WizardStep.Finish;
        IsBusy = false;
    }

    /// <summary>
    /// Returns true when it moved the user from the restore stack. Example: saved step DataLoad
    /// with both connections failing gives the stack DataLoad, TargetConfig, SourceConfig, and
    /// LoadStepState pops SourceConfig. Next on SourceConfig sees a count of 2, keeps Back disabled
    /// and shows TargetConfig. Next there sees a count of 1, enables Back and shows DataLoad.
    /// </summary>
    private bool LoadSavedConnectionError()
    {
        if (_stepsAfterLoadSavedError.Count > 0)
        {
            _isBackEnabled = _stepsAfterLoadSavedError.Count == 1;
            CurrentStep = _stepsAfterLoadSavedError.Pop();
            return true;
        }
        return false;
    }

    /// <summary>
    /// The import flag picks the source or the target slot in SQLite, and PersistPassword is passed
    /// through. The method returns null on validation or save failure and returns the config only
    /// when both succeed.
    /// </summary>
    private async Task<MsSqlConnectionConfig> ValidateAndSaveMsSqlConfig(MsSqlConfigViewModel configVm, bool import)
    {
        var config = await configVm.ValidateAndGetConfigAsync();
        if (config == null) return null; // Validation failed.
        var saveResult = _integrationContext.SqliteService.SaveMsSqlConnectionConfig(import, config, configVm.PersistPassword);
        if (saveResult.IsFailure)
        {
            _integrationContext.LogService.AddImportLog(LogLevel.Error, saveResult.Error, true);
            return null;
        }
        return config;
    }

    /// <summary>
    /// This is the synchronous file counterpart of ValidateAndSaveMsSqlConfig; it returns null on
    /// either failure.
    /// </summary>
    private BaseFileConnectionConfig ValidateAndSaveFileConfig()
    {
        var config = _sourceFileConfigVm.ValidateAndGetConfig();
        if (config == null) return null; // Validation failed.
        var saveResult = _integrationContext.SqliteService.SaveFileConnectionConfig(config);
        if (saveResult.IsFailure)
        {
            _integrationContext.LogService.AddImportLog(LogLevel.Error, saveResult.Error, true);
            return null;
        }
        return config;
    }

    /// <summary>
    /// The step goes back by one, and the CurrentStep setter saves it like any other change.
    /// </summary>
    private void ExecuteBack(object parameter)
    {
        if (CurrentStep > 0)
        {
            CurrentStep -= 1;
        }
    }

    /// <summary>
    /// Back is unavailable on the first step, while busy, and while a restored run still has
    /// failing configuration steps to fix.
    /// </summary>
    private bool CanExecuteBack(object parameter)
    {
        return CurrentStep > 0 && !IsBusy && _isBackEnabled;
    }

    private void ExecuteClose(object parameter)
    {
        Application.Current.Shutdown();
    }

    /// <summary>
    /// Flags are cleared in a first pass so earlier errors disappear, then every missing required
    /// parameter is flagged, not just the first. A string counts as empty when null or whitespace;
    /// any other value only when null, so 0 or false counts as filled. One warning is logged for
    /// all of them.
    /// </summary>
    private bool ValidateRequiredParameters()
    {
        bool hasErrors = false;

        foreach (var parameter in _parametersVm.Parameters)
        {
            parameter.HasValidationError = false;
        }

        foreach (var parameter in _parametersVm.Parameters)
        {
            var value = parameter.Value;
            bool isEmpty;
            if (value is string str)
                isEmpty = string.IsNullOrWhiteSpace(str);
            else
                isEmpty = value is null;

            if (parameter.Required && isEmpty)
            {
                parameter.HasValidationError = true;
                hasErrors = true;
            }
        }

        if (hasErrors)
        {
            _integrationContext.LogService.AddImportLog(LogLevel.Warning, "Uzupełnij wymagane parametry", true);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Restores a saved run up to the given step, which must have a value because step.Value is
    /// read at the end. Each threshold adds more state, so a saved Parameters step reloads plugin,
    /// source, target and parameters. The result is the saved step, or the first configuration step
    /// whose restored connection failed.
    /// </summary>
    public Result<WizardStep> LoadStepState(WizardStep? step)
    {
        _integrationContext.LogService.AddImportLog(LogLevel.Info, "Poprzednie logi są dostępne w folderze aplikacji");
        _integrationContext.LogService.AddImportLog(LogLevel.Info, $"Wczytano etap: {LocalizationHelper.GetWizardStepDisplayText(step)}");

        // A missing or unreadable plugin stops the restore, because every later load depends on
        // its connection type.
        if (step >= WizardStep.PluginSelection)
        {
            var loadPluginResult = LoadSavedPlugin();
            if (loadPluginResult.IsFailure)
            {
                return Result.Failure<WizardStep>(loadPluginResult.Error);
            }

            UpdateSourceConfigStepName();
        }

        // The source config is read from the MsSql slot or from the file slot for the plugin's
        // file type.
        if (step >= WizardStep.SourceConfig)
        {
            if (_integrationContext.ImportContext.Plugin.ConnectionType == ConnectionType.MsSql)
                LoadSavedMsSqlConfig(true);
            else
                LoadSavedFileConfig(_integrationContext.ImportContext.Plugin.ConnectionType);
        }

        if (step >= WizardStep.TargetConfig)
        {
            LoadSavedMsSqlConfig(false);
        }

        if (step >= WizardStep.Parameters)
        {
            LoadSavedParameters();
        }

        // A file migration saved its tables' statuses at the file step, so from the next step on
        // its un-ticked rows come back un-ticked.
        if (step >= WizardStep.DataLoad || step > WizardStep.SourceConfig && _integrationContext.ImportContext.Plugin.ConnectionType != ConnectionType.MsSql)
        {
            LoadSavedTablesState();
        }

        // When nothing failed, the stack has been cleared and the saved step is returned.
        // Otherwise the top entry, the first step to fix, is popped and returned.
        return ValidateStepConnections(step.Value) ? (Result<WizardStep>)step.Value : (Result<WizardStep>)_stepsAfterLoadSavedError.Pop();
    }

    /// <summary>
    /// Pushes the saved step first, then one entry per failing connection, disabling Back. The
    /// target is tested before the source, so a failing source ends on top and is shown first. A
    /// count of 1 at the end means nothing failed.
    /// </summary>
    private bool ValidateStepConnections(WizardStep step)
    {
        _stepsAfterLoadSavedError.Push(step);

        if (step >= WizardStep.SourceConfig)
        {
            // The target connection is tested only when the saved step is TargetConfig or later.
            if (step >= WizardStep.TargetConfig && !TestMsSqlConnection(_integrationContext.ExportContext.MsSqlConnectionConfig, false))
            {
                _isBackEnabled = false;
                _stepsAfterLoadSavedError.Push(WizardStep.TargetConfig);
            }

            if (_integrationContext.ImportContext.Plugin.ConnectionType == ConnectionType.MsSql)
            {
                // For MsSql plugins the restored source config is cast to MsSqlConnectionConfig
                // and opened as a test.
                if (!TestMsSqlConnection((MsSqlConnectionConfig)_integrationContext.ImportContext.ConnectionConfig, true))
                {
                    _isBackEnabled = false;
                    _stepsAfterLoadSavedError.Push(WizardStep.SourceConfig);
                }
            }
            else if (!_sourceFileConfigVm.Validate(false))
            {
                _isBackEnabled = false;
                _stepsAfterLoadSavedError.Push(WizardStep.SourceConfig);
                _integrationContext.LogService.AddImportLog(LogLevel.Warning, $"Wczytana konfiguracja plików {(_integrationContext.ImportContext.Plugin.ConnectionType == ConnectionType.FileCsv ? "CSV" : "DBF")} jest nieprawidłowa – sprawdź szczegóły w logach", true);
            }
        }

        if (_stepsAfterLoadSavedError.Count == 1)
        {
            _stepsAfterLoadSavedError.Clear();
            return true;
        }
        return false;
    }

    /// <summary>
    /// A null plugin counts as failure, as does a failed load. For CSV or DBF plugins the shared
    /// tables list is attached and the plugin is passed to the file view model, as
    /// UpdateCurrentView does for the source step.
    /// </summary>
    private Result LoadSavedPlugin()
    {
        var loadPluginResult = _integrationContext.SqliteService.LoadPlugin();
        if (loadPluginResult.IsFailure || loadPluginResult.Value == null)
        {
            return Result.Failure(loadPluginResult.Error);
        }
        _integrationContext.ImportContext.Plugin = loadPluginResult.Value;
        _integrationContext.ImportContext.ConnectionType = loadPluginResult.Value.ConnectionType;
        _integrationContext.ImportContext.Plugin.Initialize(_integrationContext.LogService);

        // The restored plugin is selected in the plugin list, so going back shows the user's
        // choice.
        _pluginSelectionVm.SelectedPlugin = loadPluginResult.Value;

        if (_integrationContext.ImportContext.Plugin.ConnectionType == ConnectionType.FileCsv || _integrationContext.ImportContext.Plugin.ConnectionType == ConnectionType.FileDbf)
        {
            IFilePlugin plugin = _integrationContext.ImportContext.Plugin as IFilePlugin;
            plugin.SetTables(_integrationContext.Tables);
            _sourceFileConfigVm.SetPlugin(plugin);
        }

        return Result.Success();
    }

    /// <summary>
    /// A failed load or missing config is skipped silently, leaving the context unchanged;
    /// otherwise the config goes into the context and view model chosen by the import flag.
    /// </summary>
    private void LoadSavedMsSqlConfig(bool import)
    {
        var loadResult = _integrationContext.SqliteService.LoadMsSqlConnectionConfig(import);
        if (loadResult.IsFailure || loadResult.Value == null) return;

        var config = loadResult.Value;
        if (import)
        {
            _integrationContext.ImportContext.ConnectionConfig = config;
            ApplyMsSqlConfigToViewModel(_sourceMsSqlConfigVm, config);
        }
        else
        {
            _integrationContext.ExportContext.MsSqlConnectionConfig = config;
            ApplyMsSqlConfigToViewModel(_targetConfigVm, config);
        }

        string connectionName = import ? "źródłowa" : "docelowa";
        _integrationContext.LogService.AddImportLog(LogLevel.Info, $"Wczytano konfigurację połączenia ({connectionName}): serwer='{config.Server}', baza='{config.Database}'.");
    }

    /// <summary>
    /// Null strings become empty for the bindings. PersistPassword is inferred from whether a
    /// password was saved: a non-empty saved password means it was persisted.
    /// </summary>
    private void ApplyMsSqlConfigToViewModel(MsSqlConfigViewModel viewModel, MsSqlConnectionConfig config)
    {
        viewModel.Server = config.Server ?? string.Empty;
        viewModel.Database = config.Database ?? string.Empty;
        viewModel.IsWindowsAuth = config.AuthenticationMode == MsSqlAuthenticationMode.Windows;
        viewModel.Username = config.Login ?? string.Empty;
        viewModel.Password = config.Password ?? string.Empty;
        viewModel.EncryptionMode = config.EncryptionMode;
        viewModel.TrustServerCertificate = config.TrustServerCertificate;
        viewModel.HostNameInCertificate = config.HostNameInCertificate ?? string.Empty;
        viewModel.PersistPassword = !string.IsNullOrEmpty(config.Password);
    }

    /// <summary>
    /// A failed load or missing config is skipped silently; otherwise the file config goes into the
    /// import context and the file view model.
    /// </summary>
    private void LoadSavedFileConfig(ConnectionType connectionType)
    {
        var loadResult = _integrationContext.SqliteService.LoadFileConnectionConfig(connectionType);
        if (loadResult.IsFailure || loadResult.Value == null) return;

        var config = loadResult.Value;
        _integrationContext.ImportContext.ConnectionConfig = config;
        ApplyFileConfigToViewModel(config);

        _integrationContext.LogService.AddImportLog(LogLevel.Info, $"Wczytano konfigurację dla plików {(_integrationContext.ImportContext.Plugin.ConnectionType == ConnectionType.FileCsv ? "CSV" : "DBF")}: folder='{config.BaseFolder}'.");
    }

    /// <summary>
    /// For CSV configs the separator char is shown as text. The file list is replaced only when the
    /// saved config has a table-to-file map: each key is a table name and each value a file name.
    /// </summary>
    private void ApplyFileConfigToViewModel(BaseFileConnectionConfig config)
    {
        _sourceFileConfigVm.BaseFolder = config.BaseFolder;
        if (config is CsvConnectionConfig csv)
            _sourceFileConfigVm.SeparatorText = csv.Separator.ToString();
        if (config.TableFiles != null)
        {
            _sourceFileConfigVm.Files.Clear();
            foreach (var tf in config.TableFiles)
            {
                var vm = new WizardSteps.Models.FileConfigItemViewModel
                {
                    TableName = tf.Key,
                    FileName = tf.Value
                };
                _sourceFileConfigVm.Files.Add(vm);
            }
        }
    }

    /// <summary>
    /// Definitions are loaded and handed to the parameters view model before the saved values are
    /// applied to them; a load failure is logged as a warning.
    /// </summary>
    private void LoadSavedParameters()
    {
        var loadResult = _integrationContext.SqliteService.LoadAllParameterDefinitions();
        if (loadResult.IsSuccess)
        {
            if (_parametersVm.LoadParameters(loadResult.Value).IsFailure)
                FinishCriticalError($"Ładowanie parametrów zakończyło się błędem. Prawdodpobnie wybrano złą bazę.");
           _integrationContext.LogService.AddImportLog(LogLevel.Info, "Wczytano definicje parametrów.");
            _parametersVm.LoadParameterValues();
        }
        else _integrationContext.LogService.AddImportLog(LogLevel.Warning, loadResult.Error, true);
    }

    /// <summary>
    /// Opens a connection and disposes of it at once, only to prove it can be reached. Any
    /// exception becomes a warning shown to the user with its message, and the method returns
    /// false. The call is synchronous.
    /// </summary>
    private bool TestMsSqlConnection(MsSqlConnectionConfig config, bool import)
    {
        try
        {
            using var connection = MsSqlConnectionService.OpenConnection(config);
            return true;
        }
        catch (Exception ex)
        {
            var connectionName = import ? "źródłowej" : "docelowej";
            _integrationContext.LogService.AddImportLog(LogLevel.Warning,
                $"Nie udało się nawiązać połączenia do bazy {connectionName}. Wprowadź poprawne dane. Szczegóły: {ex.Message}", true);
            return false;
        }
    }

    private void LoadSavedTablesState()
    {
        // Table statuses are loaded into memory first, so the file rows below can take them from
        // there.
        _processingVm.LoadTableStatusesToMemory();
        // The file rows come back ticked as the user left them, before ValidateStepConnections
        // checks their files.
        _sourceFileConfigVm.ApplyTableStatuses();
    }

}
